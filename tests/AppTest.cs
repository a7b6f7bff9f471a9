/*
 * Base for the app's tests. Commands go to the device one at a time, and Login starts the app and
 * enters the password. Picture writes barcode images that a later camera command passes to the
 * scanner. Dispose closes any server a test started.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using AndroidStub;
using talleto.Droid;
using talleto.Droid.Database;
using ZXing;
using ZXing.Common;

namespace talleto.Tests
{
    /// <summary>
    /// Each test starts on a new device with an empty database; server tests start the server
    /// replacement on a free local port and point SERVICE_URL at it.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly Device Device;
        protected readonly StringWriter ServerOutput = new StringWriter();
        protected string ServiceUrl;
        ServiceHost server;

        protected AppTest()
        {
            // The folder is created first because File.Delete throws when the directory is
            // missing. Deleting a file that does not exist is no error, so a first run passes.
            var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Directory.CreateDirectory(home);
            File.Delete(Path.Combine(home, "talleto.db3"));
            Device = new Device(typeof(MainActivity).Assembly);
        }

        protected static TALLETODatabase Db => new TALLETODatabase();

        /// <summary>
        /// Screens after earlier commands are discarded, so checking a middle step needs its own
        /// Run call. With no commands the result is null.
        /// </summary>
        protected string Run(params string[] commands)
        {
            string screen = null;
            foreach (var command in commands)
            {
                screen = Device.Execute(command);
            }
            return screen;
        }

        /// <summary>
        /// Returns the screen after the login click, which is the run list when the password is
        /// accepted.
        /// </summary>
        protected string Login()
        {
            Device.Start();
            return Run("type txtPassword <password>", "click btnLogin");
        }

        /// <summary>Starts the server with data.xml, or with the given data.</summary>
        protected void StartServer(string data = null)
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped at once
            // so that the service can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ServiceUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/DataService";
            listener.Stop();
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.xml");
            if (data != null)
            {
                // The given XML goes to a temporary file so the server loads it the same way as
                // data.xml.
                file = Path.GetTempFileName();
                File.WriteAllText(file, data);
            }
            server = TalletoServer.Server.Start(ServiceUrl, file, ServerOutput);
            // Stored with the ?wsdl suffix, the same form the options test saves.
            Db.SetXvalueParameterDB("SERVICE_URL", ServiceUrl + "?wsdl");
        }

        protected void StopServer() => server.Close();

        /// <summary>A picture of the barcode for the device's camera.</summary>
        protected static string Picture(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            var writer = new BarcodeWriter { Format = format, Options = new EncodingOptions { Width = 400, Height = 200, Margin = 10 } };
            using (var bitmap = writer.Write(text))
            {
                bitmap.Save(file);
            }
            return file;
        }

        /// <summary>
        /// server stays null unless StartServer ran, hence the null check.
        /// </summary>
        public void Dispose() => server?.Close();
    }
}
