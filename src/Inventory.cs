/*
 * Shows the inventory runs kept in the local TALLETO database as a list and lets the user create,
 * delete, open or download runs from the TALLETO web service. OnCreate wires the buttons, and
 * RefreshInventoryTable recounts each run's assets, saves the counts, rebinds the list and
 * re-attaches the row click handler that records the chosen run id for delete and asset overview.
 * A server download checks the shared isDownloadRunning flag, the network and the service, prunes
 * old assets and logs, and stores field settings. Each run not yet stored is then saved and filled
 * by the unawaited GetInventoryRunEntries, which clears that flag when it ends.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using talleto.Droid.WebReference;
using talleto.Droid.Database;


namespace talleto.Droid
{
    [Activity(Label = "Inventuren")]
    public class Inventory : Activity
    {
        #region Variablen
        /// <summary>
        /// Shared local store, created in OnCreate before the first refresh; every handler and
        /// helper reads and writes through this one instance.
        /// </summary>
        TALLETODatabase database;
        /// <summary>
        /// Runs the service reports for this scanner, replaced on every server download click.
        /// </summary>
        List<RunInfo> infoList;

        List<InventoryDB> mInventorysDB;
        ListView mListView;
        LinearLayout mContainer;
        InventoryAdapter mAdapter;
        /// <summary>
        /// Id of the last tapped row, set by mListView_ItemClick; it stays 0 until a row is tapped,
        /// and delete and asset overview look it up and show a toast when no stored run matches.
        /// </summary>
        int mChooseInventoryID;
        int mPosition;
        
        /// <summary>
        /// Number of assets saved so far in the current download, reset to 0 at the start of each
        /// GetInventoryRunEntries call.
        /// </summary>
        int progressBarStatus;
        List<string> readOnlyFields;
        List<string> displayedFields;
        /// <summary>
        /// Set in the server handler just before a new run's assets start loading and cleared by
        /// GetInventoryRunEntries on both success and failure; while it is true, server clicks only
        /// show a toast.
        /// </summary>
        bool isDownloadRunning = false;
        TextView mTxtHeaderNumber;
        TextView mTxtHeaderName;
        TextView mTxtHeaderEntryCountSpecified;
        TextView mTxtHeaderEntryCount;
        #endregion

        /// <summary>
        /// Android calls this after OnCreate and again on returning from Assets or Options, so the
        /// counts always reflect assets changed elsewhere.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            RefreshInventoryTable();
        }
        protected override void OnCreate(Bundle bundle)
        {
            #region Bundle
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Inventory);

            // Lookups must follow SetContentView, which inflates the layout holding these ids.
            mListView = FindViewById<ListView>(Resource.Id.lstView);
            mContainer = FindViewById<LinearLayout>(Resource.Id.tableInventory);
            mTxtHeaderNumber = FindViewById<TextView>(Resource.Id.txtHeaderNr);
            mTxtHeaderName = FindViewById<TextView>(Resource.Id.txtHeaderName);
            mTxtHeaderEntryCountSpecified = FindViewById<TextView>(Resource.Id.txtHeaderCompleted);
            mTxtHeaderEntryCount = FindViewById<TextView>(Resource.Id.txtHeaderCount);

            Button btnExit = FindViewById<Button>(Resource.Id.btnExitMain);
            Button btnLaunchNew = FindViewById<Button>(Resource.Id.btnNewInventory);
            Button btnDelete = FindViewById<Button>(Resource.Id.btnDelInventory);
            Button btnOptions = FindViewById<Button>(Resource.Id.btnOptions);
            Button btnFromServer = FindViewById<Button>(Resource.Id.btnFromServer);
            Button btnAssetOverview = FindViewById<Button>(Resource.Id.btnAssetOverview);

            // The database must exist before RefreshInventoryTable, which reads from it on its
            // first line.
            database = new TALLETODatabase();
            RefreshInventoryTable();
            #endregion

            #region Events

            // Programm beenden
            btnExit.Click += delegate
            {
                Android.App.AlertDialog.Builder dlgAlertExit = new Android.App.AlertDialog.Builder(this);
                dlgAlertExit.SetTitle("AIS.O Anfrage");
                dlgAlertExit.SetMessage("Wollen Sie das Programm AIS.O beenden?");
                dlgAlertExit.SetCancelable(false);
                dlgAlertExit.SetPositiveButton("Ja", delegate { Finish(); });
                dlgAlertExit.SetNegativeButton("Nein", delegate { });
                dlgAlertExit.Show();
            };

            // Neuer Inventurlauf
            btnLaunchNew.Click += delegate
            {
                // The id is computed before the dialog opens, so pressing "Nein" still calls
                // GetNextNegativeInventoryId.
                int mInventoryID = database.GetNextNegativeInventoryId();
                // The new run is named after the current date in year-month-day form, taken when
                // the button is pressed.
                string mInventoryName = System.DateTime.Now.ToString("yyyy-MM-dd");

                Android.App.AlertDialog.Builder dlgAlertNewInventory = new Android.App.AlertDialog.Builder(this);
                dlgAlertNewInventory.SetTitle("AIS.O Anfrage");
                dlgAlertNewInventory.SetMessage("Wollen Sie einen neuen Inventurlauf erstellen?");
                dlgAlertNewInventory.SetCancelable(false);
                dlgAlertNewInventory.SetPositiveButton("Ja", delegate
                {
                    // Zero entries with entryCountSpecified true are the same values
                    // RefreshInventoryTable gives a run with no counted assets, so the row does
                    // not change on the next refresh.
                    database.SaveItem(new InventoryDB
                    {
                        invetoryID = mInventoryID,
                        inventoryName = mInventoryName,
                        entryCountSpecified = true,
                        entryCount = 0
                    });

                    // Logging happens only when the DOLOG parameter is exactly the string "true";
                    // any other value or casing skips it, and the same test guards every log entry
                    // here.
                    if (database.GetXvalueParameterDB("DOLOG") == "true")
                    {
                        var mLogEventDB = new LogDB
                        {
                            logstring = "Erstellt: Der Inventurlauf mit Nummer: " + mInventoryID.ToString() +
                            " und Namen: " + mInventoryName + "."
                        };
                        database.SaveItem(mLogEventDB);
                    }

                    RefreshInventoryTable();
                });
                dlgAlertNewInventory.SetNegativeButton("Nein", delegate { });
                dlgAlertNewInventory.Show();
            };

            // Inventurlauf löschen
            btnDelete.Click += delegate
            {
                // Returns null when no row was tapped yet or the chosen run is gone, which leads
                // to the toast below.
                var mInventoryDB = database.GetInventoryDB(mChooseInventoryID);

                if (mInventoryDB != null)
                {
                    Android.App.AlertDialog.Builder dlgAlertDelete = new Android.App.AlertDialog.Builder(this);
                    dlgAlertDelete.SetIcon(Resource.Drawable.alert);
                    dlgAlertDelete.SetTitle("AIS.O Anfrage");
                    dlgAlertDelete.SetMessage("Wollen Sie den Inventurlauf: " + mInventoryDB.inventoryName +
                        " mit ID-Nummer: " + mInventoryDB.invetoryID.ToString() + " löschen?");
                    dlgAlertDelete.SetCancelable(false);
                    dlgAlertDelete.SetPositiveButton("Ja", delegate
                    {
                        // Assets are matched by comparing INVENTORY_ID with the id as text, since
                        // AssetDB holds it as a string; they are removed before the run record
                        // itself.
                        database.DeleteItemsList(database.GetItems<AssetDB>().Where(i => i.INVENTORY_ID ==
                            mChooseInventoryID.ToString()));
                        database.DeleteItem(mInventoryDB);

                        if (database.GetXvalueParameterDB("DOLOG") == "true")
                        {
                            var logEventDB = new LogDB
                            {
                                logstring = "Entfernt: Der Inventurlauf mit Nummer: " + mInventoryDB.invetoryID.ToString() +
                                " und Namen: " + mInventoryDB.inventoryName.ToString() + "."
                            };

                            database.SaveItem(logEventDB);
                        }

                        RefreshInventoryTable();
                    });
                    dlgAlertDelete.SetNegativeButton("Nein", delegate { });
                    dlgAlertDelete.Show();
                }
                else
                {
                    var toast = Toast.MakeText(this, "Bitte wählen Sie zuerst einen Inventurlauf aus.", ToastLength.Long);
                    toast.Show();
                }
            };

            // Einstellungen öffnen
            btnOptions.Click += delegate
            {
                Intent intent = new Intent(this, typeof(Options));
                StartActivity(intent);
            };

            // Inventurlauf vom Server holen
            btnFromServer.Click += delegate
            {
                #region Connectionchecks

                // Checks run in this order and the first failing one shows its toast and ends the
                // handler.
                if (isDownloadRunning)
                {
                    var toast = Toast.MakeText(this, "Ein Download läuft gerade.", ToastLength.Long);
                    toast.Show();
                    return;
                }
                else if (!Connectivity.IsConnectedtoNetwork(this))
                {
                    var toast = Toast.MakeText(this, "Keine Netzwerkverbindung vorhanden.", ToastLength.Long);
                    toast.Show();
                    return;
                }
                else if (!Connectivity.IsReachable(database.GetXvalueParameterDB("SERVICE_URL"), 3))
                {
                    var toast = Toast.MakeText(this, "TALLETO-Server antwortet nicht.", ToastLength.Long);
                    toast.Show();
                    return;
                }

                #endregion

                // When this returns false the handler ends with no message and no refresh.
                if (Main.RefreshParameterOK())
                {
                    #region Variablen

                    var isInventoryAvailable = false;

                    var dataService = new DataService();
                    dataService.Url = database.GetXvalueParameterDB("SERVICE_URL");

                    // DELETEDAYS is parsed here, before the try block, and drives both pruning
                    // calls below.
                    var deleteTime = Convert.ToInt32(database.GetXvalueParameterDB("DELETEDAYS"));
                    var scannerName = database.GetXvalueParameterDB("SCANNERNAME");

                    #endregion

                    try
                    {
                        // Pruning runs before any service call; assets use the day count as is,
                        // logs use ten times it.
                        DeleteAssetsAfterDays(deleteTime);
                        DeleteLogsAfterDays(deleteTime);

                        dataService.RegisterScanner(scannerName);

                        // The scanner is registered first, and its name then selects which runs
                        // the service returns.
                        infoList = new List<RunInfo>(dataService.GetRunList(scannerName));

                        readOnlyFields = new List<string>(dataService.GetReadOnlyFields());
                        // Field names from the service switch on flags in the AssetConfigDB rows
                        // before any asset is stored.
                        WriteReadOnlyFieldsTable(readOnlyFields);

                        displayedFields = new List<string>(dataService.GetDisplayedFields());
                        WriteDisplayedFieldsTable(displayedFields);

                        foreach (var itm in infoList)
                        {
                            // This return leaves the whole click handler, skipping the toast and
                            // refresh below; the download already started refreshes the table
                            // itself when it ends.
                            if (isDownloadRunning)
                            {
                                return;
                            }

                            // Only runs whose id is not stored yet are downloaded, so repeated
                            // clicks do not duplicate a run.
                            if (!database.IsInventoryExist(Convert.ToInt32(itm.Id)))
                            {
                                isDownloadRunning = true;

                                // The run record is saved before its assets load; the count fields
                                // set here are recomputed from stored assets by every
                                // RefreshInventoryTable.
                                database.SaveItem(new InventoryDB
                                {
                                    invetoryID = Convert.ToInt32(itm.Id),
                                    inventoryName = itm.Name,
                                    entryCountSpecified = !itm.EntryCountSpecified,
                                    entryCount = itm.EntryCount
                                });

                                // Not awaited: the method returns at its first await, leaving
                                // isDownloadRunning true while the assets load in the background.
                                GetInventoryRunEntries(itm);

                                isInventoryAvailable = true;
                            }
                        }

                        // The toast appears only when no run in the list was new.
                        if (!isInventoryAvailable)
                        {
                            var toast = Toast.MakeText(this, "Keine neue Inventuren für den Scanner \"" + scannerName + "\" vorhanden.", ToastLength.Long);
                            toast.Show();
                        }


                    }
                    catch (Exception msg)
                    {
                        // Catches failures of pruning, registration, list and field calls or
                        // saving here; a started asset download reports its own failures.
                        var toast = Toast.MakeText(this, "Fehler: " + msg.Message, ToastLength.Long);
                        toast.Show();
                    }
                    // Reached after the loop or an exception, but not when the loop returned
                    // early.
                    RefreshInventoryTable();
                }
            };

            // Vorhandene Anlagen anzeigen
            btnAssetOverview.Click += delegate
            {
                var invDB = database.GetInventoryDB(mChooseInventoryID);

                if (invDB != null)
                {
                    Intent intent = new Intent(this, typeof(Assets));
                    intent.PutExtra("InventoryID", mChooseInventoryID.ToString());
                    StartActivity(intent);
                }
                else
                {
                    var toast = Toast.MakeText(this, "Bitte wählen Sie zuerst einen Inventurlauf aus.",
                            ToastLength.Long);
                    toast.Show();
                }
            };
            #endregion
        }
        /// <summary>
        /// Recomputes every run's counts from AssetDB, saves them, then rebuilds the list and title
        /// from the stored runs.
        /// </summary>
        private void RefreshInventoryTable()
        {
            // CompleteTag neu setzen
            foreach (var inv in database.GetItems<InventoryDB>().OrderBy(i => i.invetoryID))
            {
                // Counts assets of the run whose SCANNER_STATUS is not "U"; for run 5 with three
                // assets, one of them "U", entryCount becomes 2 and entryCountSpecified false.
                inv.entryCount = database.GetItems<AssetDB>().Where
                    (i => i.INVENTORY_ID == inv.invetoryID.ToString() && i.SCANNER_STATUS != "U").Count();

                inv.entryCountSpecified = inv.entryCount == 0;

                database.SaveItem(inv);
            }

            // The list is read again after saving and sorted by id, and mListView_ItemClick
            // indexes into this same list.
            mInventorysDB = database.GetItems<InventoryDB>().OrderBy(i => i.invetoryID).ToList();
            Title = "Inventuren: " + mInventorysDB.Count() + ".";

            // A new adapter over mInventorysDB is built on each refresh, so adapter positions and
            // list indexes line up.
            mAdapter = new InventoryAdapter(this, Resource.Layout.InventoryTable, mInventorysDB);
            mListView.Adapter = mAdapter;
            // Removing before adding keeps one handler attached even though this method runs many
            // times.
            mListView.ItemClick -= mListView_ItemClick;
            mListView.ItemClick += mListView_ItemClick;
        }
        /// <summary>
        /// The row position indexes mInventorysDB, which backs the current adapter.
        /// </summary>
        private void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            mPosition = e.Position;
            mChooseInventoryID = mInventorysDB[e.Position].invetoryID;
        }
        /// <summary>
        /// Loads all assets of one run with a progress dialog; on failure it removes the run and
        /// its assets, on success it logs, and both paths clear isDownloadRunning and refresh the
        /// table.
        /// </summary>
        private async void GetInventoryRunEntries(RunInfo pRunInfo)
        {
            bool isDownloadSuccess = true;

            var service = new DataService();
            service.Url = database.GetXvalueParameterDB("SERVICE_URL");

            // The dialog is disposed when the using block ends, after the success or failure path.
            using (var progressBar = new ProgressDialog(this))
            {
                try
                {
                    progressBar.SetMessage("Anlagen werden geladen");
                    progressBar.SetTitle("");
                    progressBar.SetProgressStyle(ProgressDialogStyle.Horizontal);

                    progressBarStatus = 0;
                    progressBar.Progress = progressBarStatus;
                    // The bar's maximum is the run's EntryCount and it steps once per saved asset.
                    progressBar.Max = pRunInfo.EntryCount;

                    progressBar.Show();

                    // The loop runs on a background task; an exception thrown inside surfaces at
                    // this await and reaches the catch below.
                    await Task.Run(() =>
                    {
                        // One service call per index from 0 to EntryCount minus 1; EntryCount 3
                        // gives calls with 0, 1 and 2.
                        for (var i = 0; i < pRunInfo.EntryCount; i++)
                        {
                            // Each returned element is a set of key/value pairs that becomes one
                            // AssetDB row.
                            foreach (var itm in service.GetRunEntryEquipment(Convert.ToInt32(pRunInfo.Id), true, i, true))
                            {
                                AssetDB mAssetDB = new AssetDB();
                                foreach (var item in itm)
                                {
                                    // Keys must match exactly; unknown keys are ignored and fields
                                    // without a key keep their AssetDB defaults.
                                    switch (item.Key.ToString())
                                    {
                                        case "ID":
                                            // ID is parsed as an int; a non-numeric value throws
                                            // and fails the whole run through the catch.
                                            mAssetDB.ID = Convert.ToInt32(item.Value.ToString());
                                            break;

                                        case "ASSET":
                                            mAssetDB.ASSET = item.Value.ToString();
                                            break;

                                        case "SUBNUMBER":
                                            mAssetDB.SUBNUMBER = item.Value.ToString();
                                            break;

                                        case "ASSETCLASS":
                                            mAssetDB.ASSETCLASS = item.Value.ToString();
                                            break;

                                        case "DESCRIPT":
                                            mAssetDB.DESCRIPT = item.Value.ToString();
                                            break;

                                        case "DESCRIPT2":
                                            mAssetDB.DESCRIPT2 = item.Value.ToString();
                                            break;

                                        case "SERIAL_NO":
                                            mAssetDB.SERIAL_NO = item.Value.ToString();
                                            break;

                                        case "INVENT_NO":
                                            mAssetDB.INVENT_NO = item.Value.ToString();
                                            break;

                                        case "QUANTITY":
                                            mAssetDB.QUANTITY = item.Value.ToString();
                                            break;

                                        case "BASE_UOM_ISO":
                                            mAssetDB.BASE_UOM_ISO = item.Value.ToString();
                                            break;

                                        case "HISTORY":
                                            mAssetDB.HISTORY = item.Value.ToString();
                                            break;

                                        case "MAIN_DESCRIPT":
                                            mAssetDB.MAIN_DESCRIPT = item.Value.ToString();
                                            break;

                                        case "ACCT_DETRM":
                                            mAssetDB.ACCT_DETRM = item.Value.ToString();
                                            break;

                                        case "BASE_UOM":
                                            mAssetDB.BASE_UOM = item.Value.ToString();
                                            break;

                                        case "XDATE":
                                            mAssetDB.XDATE = item.Value.ToString();
                                            break;

                                        case "XNOTE":
                                            // XNOTE is always stored empty, whatever the server
                                            // sends.
                                            mAssetDB.XNOTE = "";
                                            break;

                                        case "INCLUDE_IN_LIST":
                                            mAssetDB.INCLUDE_IN_LIST = item.Value.ToString();
                                            break;

                                        case "TALLETO_STATUS":
                                            mAssetDB.TALLETO_STATUS = item.Value.ToString();
                                            break;

                                        case "ROOM":
                                            mAssetDB.ROOM = item.Value.ToString();
                                            break;

                                        case "COSTCENTER":
                                            mAssetDB.COSTCENTER = item.Value.ToString();
                                            break;

                                        case "SAPERROR":
                                            mAssetDB.SAPERROR = item.Value.ToString();
                                            break;

                                        case "SCANNER_STATUS":
                                            mAssetDB.SCANNER_STATUS = item.Value.ToString();
                                            break;

                                        case "SCANNER_NAME":
                                            mAssetDB.SCANNER_NAME = item.Value.ToString();
                                            break;

                                        case "LATITUDE":
                                            mAssetDB.LATITUDE = item.Value.ToString();
                                            break;

                                        case "LONGITUDE":
                                            mAssetDB.LONGITUDE = item.Value.ToString();
                                            break;

                                        case "ALTITUDE":
                                            mAssetDB.ALTITUDE = item.Value.ToString();
                                            break;

                                        // Stored as sent, and the catch below deletes assets by
                                        // comparing this text with pRunInfo.Id.
                                        case "INVENTORY_ID":
                                            mAssetDB.INVENTORY_ID = item.Value.ToString();
                                            break;

                                        case "COMPANYCODE":
                                            mAssetDB.COMPANYCODE = item.Value.ToString();
                                            break;

                                        case "TYPE":
                                            mAssetDB.TYPE = item.Value.ToString();
                                            break;
                                    }
                                }

                                // Assets are saved one by one, so those stored before a failure
                                // remain until the catch removes them.
                                database.SaveItem(mAssetDB);

                                progressBarStatus++;
                                progressBar.Progress = progressBarStatus;
                            }
                        }

                        // The success path dismisses the dialog and clears the flag inside the
                        // task; the returned true is not used.
                        progressBar.Dismiss();

                        isDownloadRunning = false;
                        return true;
                    });
                }
                catch
                {
                    // Undoes the partial download so no half-filled run remains in the list.
                    progressBar.Dismiss();

                    isDownloadRunning = false;
                    isDownloadSuccess = false;

                    var toast = Toast.MakeText(this, "Keine Verbindung zum TALLETO-Server oder ein Netzwerkfehler.", ToastLength.Short);
                    toast.Show();

                    // The run record is removed first, then every asset carrying its id.
                    var mInventoryDB = database.GetInventoryDB(Convert.ToInt32(pRunInfo.Id));
                    database.DeleteItem(mInventoryDB);

                    database.DeleteItemsList(database.GetItems<AssetDB>().Where(i => i.INVENTORY_ID == pRunInfo.Id));

                    if (database.GetXvalueParameterDB("DOLOG") == "true")
                    {
                        var mLogEventDB = new LogDB
                        {
                            logstring = "Fehler beim Laden. Der Inventurlauf mit Nummer: " + pRunInfo.Id + " und Namen: " + pRunInfo.Name + "."
                        };
                        database.SaveItem(mLogEventDB);
                    }

                    toast = Toast.MakeText(this, "Fehler bei Übertragung. Inventurlauf mit Nummer: " + pRunInfo.Id + " und Namen: " + pRunInfo.Name + ".", ToastLength.Short);
                    toast.Show();
                }
            }

            // Only a completed download writes the success log entry.
            if (isDownloadSuccess)
            {
                // EntryCount 1 gives "Anlage.", any other count such as 0 or 5 gives "Anlagen.".
                string entryString = pRunInfo.EntryCount == 1 ? "Anlage." : "Anlagen.";

                if (database.GetXvalueParameterDB("DOLOG") == "true")
                {
                    var mLogEventDB = new LogDB
                    {
                        logstring = "Geladen: Der Inventurlauf mit Nummer: " + pRunInfo.Id +
                       " und Namen: " + pRunInfo.Name + ". " + pRunInfo.EntryCount + " " + entryString
                    };

                    database.SaveItem(mLogEventDB);
                }
            }
            // Runs after both paths, so the list shows the new run's counts or its removal.
            RefreshInventoryTable();
        }
        /// <summary>
        /// Deletes assets with SCANNER_STATUS "U" and an ASSET value once XDATE plus pDeleteTime
        /// days is past; with XDATE ten days ago and pDeleteTime 7, the asset is deleted.
        /// </summary>
        private void DeleteAssetsAfterDays(int pDeleteTime)
        {
            var assetList = database.GetItems<AssetDB>().Where(i => i.SCANNER_STATUS == "U");

            foreach (var itm in assetList)
            {
                if (itm.ASSET != null)
                {
                    if (Convert.ToDateTime(itm.XDATE).AddDays(pDeleteTime) < DateTime.Now)
                    {
                        database.DeleteItem(itm);
                    }
                }
            }
        }
        /// <summary>
        /// Deletes log entries with text once their event time plus ten times pDeleteTime days is
        /// past; pDeleteTime 7 keeps logs for 70 days.
        /// </summary>
        private void DeleteLogsAfterDays(int pDeleteTime)
        {
            var logList = database.GetItems<LogDB>();

            foreach (var itm in logList)
            {
                if (itm.logstring != null)
                {
                    if (itm.dateTimeEvent.AddDays(pDeleteTime * 10) < DateTime.Now)
                    {
                        database.DeleteItem(itm);
                    }
                }
            }
        }
        /// <summary>
        /// Sets readonlyField on each AssetConfigDB row whose field is in the list; names with no
        /// row are skipped and flags already set are never cleared.
        /// </summary>
        private void WriteReadOnlyFieldsTable(List<string> pReadOnlyFields)
        {
            foreach (var readOnlyField in pReadOnlyFields)
            {
                foreach (var itm in database.GetItems<AssetConfigDB>().Where(i => i.field == readOnlyField))
                {
                    if (itm.field != null)
                    {
                        itm.readonlyField = true;
                        database.SaveItem(itm);
                    }
                }
            }
        }
        /// <summary>
        /// Sets displayonscanner on each AssetConfigDB row whose field is in the list; as with
        /// read-only fields, flags only accumulate.
        /// </summary>
        private void WriteDisplayedFieldsTable(List<string> pDisplayedFields)
        {
            foreach (var displayedField in pDisplayedFields)
            {
                foreach (var itm in database.GetItems<AssetConfigDB>().Where(i => i.field == displayedField))
                {
                    if (itm.field != null)
                    {
                        itm.displayonscanner = true;
                        database.SaveItem(itm);
                    }
                }
            }
        }
    }
}
