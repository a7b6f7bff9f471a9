// Stand-in of ZXing.Net.Mobile's camera scanner. The camera is the device stand-in's: a scan takes
// the picture handed to it with `camera FILE` and decodes it with ZXing.Net's BarcodeReader.
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using AndroidStub;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        /// <summary>An empty list reads every format.</summary>
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
        public bool? TryHarder { get; set; }
        public bool? AutoRotate { get; set; }
        public int DelayBetweenContinuousScans { get; set; }
    }

    public class MobileBarcodeScanner
    {
        public static void Initialize(Android.App.Application app) { }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        public void AutoFocus() { }

        /// <summary>Decodes the camera's picture; null when there is none or nothing is read, as for a cancelled scan.</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            var picture = Device.Current.TakePicture();
            if (picture == null)
            {
                return Task.FromResult<Result>(null);
            }
            var reader = new BarcodeReader { AutoRotate = options.AutoRotate ?? false };
            reader.Options.TryHarder = options.TryHarder ?? false;
            if (options.PossibleFormats != null && options.PossibleFormats.Count > 0)
            {
                reader.Options.PossibleFormats = options.PossibleFormats;
            }
            using (var bitmap = new Bitmap(picture))
            {
                return Task.FromResult(reader.Decode(bitmap));
            }
        }
    }
}
