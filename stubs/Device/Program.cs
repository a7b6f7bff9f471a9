// The start: hands the app's assembly to the device stand-in and types standard input into it.
// `barcode FILE TEXT [FORMAT]` instead makes a barcode picture for the device's camera.
using System;
using AndroidStub;
using ZXing;
using ZXing.Common;

static class Program
{
    static void Main(string[] args)
    {
        if (args.Length >= 3 && args[0] == "barcode")
        {
            var format = args.Length > 3 ? (BarcodeFormat)Enum.Parse(typeof(BarcodeFormat), args[3]) : BarcodeFormat.QR_CODE;
            var writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = 400, Height = 200, Margin = 10 } };
            writer.Write(args[2]).Save(args[1]);
            return;
        }
        new Device(typeof(talleto.Droid.MainActivity).Assembly).Run(Console.In, Console.Out);
    }
}
