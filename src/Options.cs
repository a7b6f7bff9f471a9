/*
 * Fills the two text fields from the stored station parameters SCANNERNAME and SERVICE_URL when
 * the screen is created, and writes both back only when Save is tapped. Leaving the screen any
 * other way drops the edits, and the log button opens the Log activity on top without saving.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using talleto.Droid.Database;

namespace talleto.Droid
{
    /// <summary>
    /// Settings: the parameters nothing else sets, scanner name and service URL, and the log.
    /// </summary>
    [Activity(Label = "Einstellungen")]
    public class Options : Activity
    {
        TALLETODatabase database;
        EditText mTxtScannerName;
        EditText mTxtServiceUrl;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Options);

            mTxtScannerName = FindViewById<EditText>(Resource.Id.txtOptionsScannerName);
            mTxtServiceUrl = FindViewById<EditText>(Resource.Id.txtOptionsServiceUrl);
            Button btnSave = FindViewById<Button>(Resource.Id.btnOptionsSave);
            Button btnLog = FindViewById<Button>(Resource.Id.btnOptionsLog);

            database = new TALLETODatabase();
            mTxtScannerName.Text = database.GetXvalueParameterDB("SCANNERNAME");
            mTxtServiceUrl.Text = database.GetXvalueParameterDB("SERVICE_URL");

            btnSave.Click += delegate
            {
                // Both values are stored exactly as typed, an empty field included; the toast
                // appears only if both calls return without throwing.
                database.SetXvalueParameterDB("SCANNERNAME", mTxtScannerName.Text);
                database.SetXvalueParameterDB("SERVICE_URL", mTxtServiceUrl.Text);
                Toast.MakeText(this, "Einstellungen gespeichert.", ToastLength.Short).Show();
            };

            btnLog.Click += delegate
            {
                StartActivity(new Intent(this, typeof(Log)));
            };
        }
    }
}
