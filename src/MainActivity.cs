/*
 * Login screen that starts first: it creates or updates the local tables, shows the stored scanner
 * name and the app's version code, and opens the Inventory activity only when the typed or scanned
 * password equals the locally stored PASSWORD parameter. A scanned barcode's text is used as the
 * password itself. The login button, the Enter key and a scan all go through the same Login
 * method.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using talleto.Droid.Database;
using ZXing.Mobile;
using Android.Graphics;

namespace talleto.Droid
{
    [Activity(Label = "AIS.O", MainLauncher = true, Icon = "@drawable/icon")]
    public class MainActivity : Activity
    {
        TALLETODatabase database;
        TextView txtScanner;
        TextView txtPassword;
        TextView txtScannerVersion;
        MobileBarcodeScanner scanner;
        /// <summary>
        /// Runs after OnCreate and on every return to this screen, so a changed SCANNERNAME is
        /// shown and an earlier password entry is always cleared.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            txtScanner.Text = database.GetXvalueParameterDB("SCANNERNAME");
            txtPassword.Text = "";
        }
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Login);

            database = new TALLETODatabase();
            int version = 32;//aktuelle Versions-Nr.
            // Table setup must come before the first parameter read below, which relies on the
            // local tables being there.
            database.AtFirstStartCreateTables(version);

            txtScanner = FindViewById<TextView>(Resource.Id.txtScanner);
            txtPassword = FindViewById<TextView>(Resource.Id.txtPassword);
            txtScannerVersion = FindViewById<TextView>(Resource.Id.txtScannerVersion);

            Button btnCancel = FindViewById<Button>(Resource.Id.btnCancel);
            Button btnScan = FindViewById<Button>(Resource.Id.btnScan);
            Button btnLogin = FindViewById<Button>(Resource.Id.btnLogin);

            txtScanner.Text = database.GetXvalueParameterDB("SCANNERNAME");
            txtPassword.Text = "";

            // The shown version is the package's VersionCode, not the number passed to the table
            // setup above.
            var v = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
            txtScannerVersion.Text = "AIS.O Version: " + v.VersionCode.ToString();
            //Cancel-Butten
            btnCancel.Click += delegate {
                Finish();
            };
            //Scan-Butten, Passwort per Barcode scannen
            btnScan.Click += async delegate
            {
                // The scanner is initialized and built anew on each tap, with formats taken from
                // the stored BARCODE_FORMAT.
                MobileBarcodeScanner.Initialize(Application);
                scanner = new MobileBarcodeScanner();

                var options = new MobileBarcodeScanningOptions();
                options = Main.SetScannerOptions(options);
                scanner = Main.SetScanner(scanner);
                var result = await scanner.Scan(options);

                // A null result or empty text shows the same message as a wrong password and
                // clears the field.
                if (result != null && !String.IsNullOrEmpty(result.Text))
                {
                    Login(result.Text);
                }
                else
                {
                    txtPassword.Text = "";
                    Toast.MakeText(this, "Kein gültiges Passwort. Versuchen Sie es noch einmal.", ToastLength.Long).Show();
                }
            };
            btnLogin.Click += delegate
            {
                Login(txtPassword.Text);
            };

            // Only the Enter key's down event submits; other keys are passed on with Handled false
            // so ordinary typing still reaches the field.
            txtPassword.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
                {
                    Login(txtPassword.Text);
                }
                else
                {
                    e.Handled = false;
                }
            };
        }
        /// <summary>
        /// Compares the given text exactly, case included, with the stored PASSWORD. On a match it
        /// starts Inventory and finishes this activity, so Back does not return to the login
        /// screen; otherwise it clears the field and shows a toast.
        /// </summary>
        private void Login(string pPassword)
        {
            if (database.GetXvalueParameterDB("PASSWORD") == pPassword)
            {
                Intent intent = new Intent(this, typeof(Inventory));
                StartActivity(intent);
                Finish();
            }
            else
            {
                txtPassword.Text = "";
                Toast.MakeText(this, "Kein gültiges Passwort. Versuchen Sie es noch einmal.", ToastLength.Long).Show();
            }
        }

    }
}
