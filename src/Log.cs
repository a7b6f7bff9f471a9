/*
 * Shows all stored log entries, newest first, with a button to delete them all and one to close
 * the screen. RefreshLogTable reads the entries sorted by A_ID descending, sets the title to the
 * count, and binds a new LogAdapter; it runs at creation and after deleting. The delete button
 * opens its confirm dialog only when the loaded list has entries, and does nothing otherwise. The
 * list is not reloaded on resume, so it shows what was stored when the screen opened or was last
 * cleared.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using databaseTALLETO = talleto.Droid.Database;

namespace talleto.Droid
{
    [Activity(Label = "Log")]
    public class Log : Activity
    {
        #region Variablen
        databaseTALLETO.TALLETODatabase database;
        System.Collections.Generic.List<databaseTALLETO.LogDB> mListLogDB;
        ListView mListView;
        LinearLayout mContainer;
        LogAdapter mAdapter;
        TextView mTxtHeaderTime;
        TextView mTxtHeaderEvent;
        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            #region Bundle
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Log);

            mListView = FindViewById<ListView>(Resource.Id.lstView);
            mContainer = FindViewById<LinearLayout>(Resource.Id.tableInventory);
            mTxtHeaderTime = FindViewById<TextView>(Resource.Id.txtHeaderTime);
            mTxtHeaderEvent = FindViewById<TextView>(Resource.Id.txtHeaderEvent);

            Button btnDeleteAllLog = FindViewById<Button>(Resource.Id.btnDelInventory);
            Button btnReturnLog = FindViewById<Button>(Resource.Id.btnReturnLog);

            database = new databaseTALLETO.TALLETODatabase();
            RefreshLogTable();
            #endregion

            #region Events

            // Alle Log-Einträge löschen
            btnDeleteAllLog.Click += delegate
            {
                // An empty list shows no dialog and no message.
                if (mListLogDB.Count() > 0)
                {
                    Android.App.AlertDialog.Builder dlgAlert = new Android.App.AlertDialog.Builder(this);
                    dlgAlert.SetIcon(Resource.Drawable.alert);
                    dlgAlert.SetTitle("AIS.O Anfrage");
                    dlgAlert.SetMessage("Wollen Sie alle Log-Einträge löschen?");
                    dlgAlert.SetCancelable(false);
                    dlgAlert.SetPositiveButton("Ja",
                        delegate
                        {
                            // Removes every LogDB row, then reloads so the list and title show
                            // zero entries.
                            database.DeleteItems<databaseTALLETO.LogDB>();
                            RefreshLogTable();
                        });


                    dlgAlert.SetNegativeButton("Nein", delegate { });
                    dlgAlert.Show();
                }
            };

            // Log beenden/schliessen
            btnReturnLog.Click += delegate
            {
                Finish();
            };
            #endregion
        }
        private void RefreshLogTable()
        {
            // Sorting by A_ID descending puts the highest id first.
            mListLogDB = database.GetItems<databaseTALLETO.LogDB>().OrderByDescending(i => i.A_ID).ToList();

            // One entry gives "Log: 1 Eintrag.", three give "Log: 3 Einträge.", and zero gives
            // "Log: 0 Einträge.".
            var entryString = mListLogDB.Count == 1 ? " Eintrag." : " Einträge.";
            Title = "Log: " + mListLogDB.Count + entryString;

            mAdapter = new LogAdapter(this, Resource.Layout.LogTable, mListLogDB);

            mListView.Adapter = mAdapter;
        }
    }
}
