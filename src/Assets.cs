/*
 * Shows the asset rows of one inventory run in a list and drives scanning, counting, searching and
 * uploading them. OnCreate reads settings from the local database (barcode pattern, logging
 * switch), takes the inventory ID from the starting intent and wires every button.
 * RefreshAssetsTable reloads the list on create, on resume and after Search returns. A tap on a
 * row stores that row's A_ID, which the equipment and count buttons need before they open their
 * screens. The upload button sends each row whose SCANNER_STATUS is neither "U" nor "N" to the web
 * service, then SetAssetsScannerStatus carries the "U" status from equipment rows over to their
 * asset rows, and a toast plus an optional log entry reports the result.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using talleto.Droid.WebReference;
using talleto.Droid;
using ZXing.Mobile;
using Android.Runtime;
using talleto.Droid.Database;
using talleto.Droid.Helpers;

namespace talleto.Droid
{
    [Activity(Label = "Anlagen")]
    public class Assets : Activity
    {
        /// <summary>
        /// Local store, created once in OnCreate; it is read for parameters, inventories and asset
        /// rows, and written for status changes and log entries.
        /// </summary>
        TALLETODatabase database;
        /// <summary>
        /// Built from the REGEX parameter; a scanned code must match it before Main.CheckScan is
        /// consulted.
        /// </summary>
        Regex regex;
        MobileBarcodeScanner scanner;

        /// <summary>
        /// Rows currently shown; ItemClick positions index into it, which works because the adapter
        /// receives this same list.
        /// </summary>
        List<AssetDB> mListAssetDB;
        /// <summary>
        /// Fresh copy loaded at the start of each Upload; its rows are changed and saved in place.
        /// </summary>
        private List<AssetDB> mInventoryAssetsDB;
        string mInventoryID;
        string mInventoryName;
        ListView mListView;
        LinearLayout mContainer;
        AssetsAdapter mAdapter;
        /// <summary>
        /// A_ID of the last tapped row; 0 means nothing chosen yet. RefreshAssetsTable does not
        /// reset it.
        /// </summary>
        int mChooseAssetAID;
        int mPosition;
        /// <summary>
        /// Rows the service accepted in the last Upload, used only for the wording of the success
        /// log entry.
        /// </summary>
        int uploadedItems;
        bool doLog;
        /// <summary>
        /// Set by Upload when any row returned "-1"; checked before isUploadWithoutUpdate, so
        /// errors win in the report.
        /// </summary>
        bool isUploadWithError;
        /// <summary>
        /// Set by Upload when any row returned "0".
        /// </summary>
        bool isUploadWithoutUpdate;
        TextView mTxtHeaderDescript;
        TextView mTxtHeaderAsset;
        TextView mTxtHeaderSubnumber;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.assets);
            MobileBarcodeScanner.Initialize(Application);

            mListView = FindViewById<ListView>(Resource.Id.listview);
            mContainer = FindViewById<LinearLayout>(Resource.Id.container);
            mTxtHeaderDescript = FindViewById<TextView>(Resource.Id.txtHeaderDescript);
            mTxtHeaderAsset = FindViewById<TextView>(Resource.Id.txtHeaderAsset);
            mTxtHeaderSubnumber = FindViewById<TextView>(Resource.Id.txtHeaderSubnumber);
            Button btnScan = FindViewById<Button>(Resource.Id.btnScan);
            Button btnUpload = FindViewById<Button>(Resource.Id.btnUpload);
            Button btnEquipment = FindViewById<Button>(Resource.Id.btnEquipment);
            Button btnBack = FindViewById<Button>(Resource.Id.btnBack);
            Button btnSearch = FindViewById<Button>(Resource.Id.btnSearch);
            Button btnCount = FindViewById<Button>(Resource.Id.btnCount);

            database = new TALLETODatabase();
            // The pattern is compiled once here and reused for every scan.
            regex = new Regex(database.GetXvalueParameterDB("REGEX"));
            // A missing extra becomes "", for which Convert.ToInt32 on the next line throws a
            // FormatException.
            mInventoryID = Intent.GetStringExtra("InventoryID") ?? "";
            mInventoryName = database.GetInventoryDB(Convert.ToInt32(mInventoryID)).inventoryName;
            // Logging is on only when the parameter is exactly the lowercase text "true".
            doLog = database.GetXvalueParameterDB("DOLOG") == "true";
            RefreshAssetsTable();

            // Async handler; each press initializes the scanner again and builds a new scanner and
            // options object.
            btnScan.Click += async delegate
            {
                MobileBarcodeScanner.Initialize(Application);
                scanner = new MobileBarcodeScanner();
                MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions();
                // Options and scanner both pass through Main's setup helpers before scanning
                // starts.
                options = Main.SetScannerOptions(options);
                scanner = Main.SetScanner(scanner);

                // Start scanning
                var result = await scanner.Scan(options);

                // A null result shows no toast and opens nothing.
                if (result != null)
                {
                    if (regex.IsMatch(result.ToString()))
                    {
                        // Main.CheckScan returns an empty string when the code passes; any other
                        // text is shown to the user as the reason.
                        string checkMessage = Main.CheckScan(result.ToString());
                        if (checkMessage == "")
                        {
                            // A scan opens Details with an empty mChooseAssetAID and the scanned
                            // text; the count button does the reverse, passing the chosen AID and
                            // an empty scan string.
                            Intent details = new Intent(this, typeof(Details));
                            details.PutExtra("InventoryID", mInventoryID);
                            details.PutExtra("mChooseAssetAID", "");
                            details.PutExtra("mScanString", result.ToString());
                            StartActivity(details);
                        }
                        else
                        {
                            Toast.MakeText(this, checkMessage, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Kein passender Barcode.", ToastLength.Short).Show();
                    }
                }
            };

            btnUpload.Click += (object sender, EventArgs e) =>
            {
                /// Prüfen ob Upload notwendig.
                if (database.GetItems<AssetDB>().Where(i => i.INVENTORY_ID == mInventoryID && i.SCANNER_STATUS != "U" && i.SCANNER_STATUS != "N").Any())
                {
                    // Upload returns false only for no network, an unreachable server or an
                    // exception; rows the service rejects still give true and set the two flags.
                    if (Upload())
                    {
                        // Runs only after a successful Upload, so equipment rows that Upload just
                        // set to "U" carry over to their asset rows.
                        SetAssetsScannerStatus(mInventoryID);
                        RefreshAssetsTable();

                        // Report order: error first, then no-update, then success.
                        if (isUploadWithError)
                        {
                            Toast.MakeText(this, "Abgleich mit Fehler. Log geschrieben.", ToastLength.Short).Show();

                            if (doLog)
                            {
                                database.SaveItem<LogDB>(new LogDB { logstring = "Abgleich mit Fehler. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: " + mInventoryName + "." });
                            }
                        }
                        else if (isUploadWithoutUpdate)
                        {
                            Toast.MakeText(this, "Abgleich ohne Update. Log geschrieben.", ToastLength.Short).Show();

                            if (doLog)
                            {
                                database.SaveItem<LogDB>(new LogDB { logstring = "Abgleich ohne Update. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: " + mInventoryName + "." });
                            }
                        }
                        else
                        {
                            Toast.MakeText(this, "Abgleich erfolgreich. Log geschrieben.", ToastLength.Short).Show();

                            if (doLog)
                            {
                                // Singular or plural word: 1 uploaded row gives " Anlage.", 3 give
                                // " Anlagen.".
                                string entryString = uploadedItems == 1 ? " Anlage." : " Anlagen.";
                                database.SaveItem<LogDB>(new LogDB { logstring = "Abgleich erfolgreich. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: " + mInventoryName + ". " + uploadedItems + entryString });
                            }
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Abgleich fehlgeschlagen. Log geschrieben.", ToastLength.Short).Show();

                        if (doLog)
                        {
                            database.SaveItem<LogDB>(new LogDB { logstring = "Fehler beim Abgleich. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: " + mInventoryName + "." });
                        }
                    }
                }
                else
                {
                    Toast.MakeText(this, "Keine neue Daten zum Abgleich.", ToastLength.Short).Show();
                }
            };

            btnEquipment.Click += (object sender, EventArgs e) =>
            {
                Intent equipment = new Intent(this, typeof(Equipment));
                equipment.PutExtra("InventoryID", mInventoryID);

                // 0 means no row was tapped, so the equipment screen is not opened.
                if (mChooseAssetAID != 0)
                {
                    equipment.PutExtra("mChooseAssetAID", mChooseAssetAID.ToString());
                    StartActivity(equipment);
                }
                else
                {
                    Toast.MakeText(this, "Bitte wählen Sie einen Datensatz aus.", ToastLength.Short).Show();
                }
            };

            btnBack.Click += (object sender, EventArgs e) =>
            {
                Finish();
            };

            btnSearch.Click += (object sender, EventArgs e) =>
            {
                Intent search = new Intent(this, typeof(Search));
                // Passes the ID from the starting intent, not mInventoryID.
                search.PutExtra("InventoryID", Intent.GetStringExtra("InventoryID"));
                // OnActivityResult does not check this request code; it reacts to any Ok result.
                StartActivityForResult(search, (int)ActivityResult.Searchrun);
            };

            btnCount.Click += (object sender, EventArgs e) =>
            {
                Intent details = new Intent(this, typeof(Details));
                details.PutExtra("InventoryID", mInventoryID);
                details.PutExtra("mScanString", "");

                if (mChooseAssetAID != 0)
                {
                    details.PutExtra("mChooseAssetAID", mChooseAssetAID.ToString());
                    StartActivity(details);
                }
                else
                {
                    Toast.MakeText(this, "Bitte wählen Sie einen Datensatz aus.", ToastLength.Short).Show();
                }
            };
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Only an Ok result switches the inventory; a cancelled search leaves the screen as it
            // was.
            if (resultCode == Result.Ok)
            {
                // Adopts the inventory chosen in Search and reloads its name and rows.
                mInventoryID = data.GetStringExtra("InventoryID");
                mInventoryName = database.GetInventoryDB(Convert.ToInt32(mInventoryID)).inventoryName;
                RefreshAssetsTable();
            }
        }

        /// <summary>
        /// OnResume also runs right after OnCreate, so the list loads twice at start; on return
        /// from Details or Equipment it shows their saved changes.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            RefreshAssetsTable();
        }

        private void RefreshAssetsTable()
        {
            mListAssetDB = database.GetInventoryAssetsDB(mInventoryID);
            // Example: 12 rows in inventory "7" give the title "Anlagen: 12. Inventur 7".
            Title = "Anlagen: " + mListAssetDB.Count() + ". Inventur " + mInventoryID;

            // A new adapter is built on every refresh, over the list just loaded.
            mAdapter = new AssetsAdapter(this, Resource.Layout.row, mListAssetDB);
            mListView.Adapter = mAdapter;
            // Removing before adding keeps exactly one handler however often the table is
            // refreshed.
            mListView.ItemClick -= mListView_ItemClick;
            mListView.ItemClick += mListView_ItemClick;
        }

        void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            mPosition = e.Position;
            // The position indexes mListAssetDB, which is the adapter's own list.
            mChooseAssetAID = mListAssetDB[e.Position].A_ID;
        }

        private bool Upload()
        {
            // Counters and flags are reset on each call, so they describe only the current upload.
            uploadedItems = 0;
            string result = "0";
            isUploadWithError = false;
            isUploadWithoutUpdate = false;

            try
            {
                DataService dataService = new DataService();
                // The service URL parameter is also the address checked for reachability below.
                dataService.Url = database.GetXvalueParameterDB("SERVICE_URL");

                if (!Connectivity.IsConnectedtoNetwork(this))
                {
                    Toast.MakeText(this, "Keine Netzwerkverbindung vorhanden.", ToastLength.Short).Show();
                    return false;
                }
                else
                {
                    // TCP connect to the URL's host and port, waiting at most 3 seconds.
                    if (!Connectivity.IsReachable(dataService.Url, 3))
                    {
                        Toast.MakeText(this, "TALLETO-Server antwortet nicht.", ToastLength.Short).Show();
                        return false;
                    }
                }

                // Reloaded from the database instead of reusing mListAssetDB, so the latest saved
                // statuses are used.
                mInventoryAssetsDB = database.GetInventoryAssetsDB(mInventoryID);

                for (int i = 0; i < mInventoryAssetsDB.Count; i++)
                {
                    if (mInventoryAssetsDB[i].SCANNER_STATUS != "U" && mInventoryAssetsDB[i].SCANNER_STATUS != "N")
                    {
                        // Each row becomes a Hashtable; every key/value pair is then serialized as
                        // its own XML string, with the value trimmed.
                        Hashtable ht = Main.AssetDBToHashtable(mInventoryAssetsDB[i]);

                        List<string> assets = new List<string>();

                        foreach (DictionaryEntry dictionaryEntry in ht)
                        {
                            ScanResultsHashtable item = new ScanResultsHashtable();
                            item.Key = dictionaryEntry.Key.ToString();
                            item.Value = dictionaryEntry.Value.ToString().Trim();

                            // A serializer is created for each entry.
                            XmlSerializer serializer = new XmlSerializer(item.GetType());
                            StringWriter writer = new StringWriter();
                            serializer.Serialize(writer, item);

                            assets.Add(writer.ToString());
                        }

                        // Copies the XML strings into the array that SetRunEntry2 takes.
                        string[] values = new string[assets.Count()];

                        for (int n = 0; n < assets.Count(); n++)
                        {
                            values[n] = assets[n];
                        }

                        // Sends the row's ID, the flag true and the XML strings; the returned text
                        // decides what happens to the row.
                        result = dataService.SetRunEntry2(mInventoryAssetsDB[i].ID, true, values);

                        // "1" or "OK" counts as accepted; "-1" and "0" are handled below, and any
                        // other reply leaves the row unchanged with no flag set.
                        if (result == "1" || result == "OK")
                        {
                            uploadedItems = uploadedItems + 1;

                            switch (mInventoryAssetsDB[i].SCANNER_STATUS)
                            {
                                // neuer und veränderer Datensatz
                                case "N":
                                    break;
                                // Both "N" and "U" are excluded by the upload filter, so an
                                // accepted row is not sent again.
                                case "D":
                                    //gelöschter Datensatz
                                    mInventoryAssetsDB[i].SCANNER_STATUS = "N";
                                    database.SaveItem<AssetDB>(mInventoryAssetsDB[i]);
                                    break;
                                default:
                                    // veränderter Datensatz zum Upload gesperrt
                                    mInventoryAssetsDB[i].SCANNER_STATUS = "U";
                                    database.SaveItem<AssetDB>(mInventoryAssetsDB[i]);
                                    break;
                            }
                        }
                        else if (result == "-1")
                        {
                            if (doLog)
                            {
                                // TYPE "ASSET" is labelled "Anlage: "; any other type is labelled
                                // "Equipment: ".
                                string typeLabel = mInventoryAssetsDB[i].TYPE == "ASSET" ? "Anlage: " : "Equipment: ";
                                database.SaveItem<LogDB>(new LogDB
                                {
                                    logstring = "Fehler beim Abgleich. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: "
                                + mInventoryName + ". " + typeLabel + mInventoryAssetsDB[i].DESCRIPT + " "
                                + mInventoryAssetsDB[i].ASSET + " " + mInventoryAssetsDB[i].SUBNUMBER + "."
                                });
                            }

                            isUploadWithError = true;
                        }
                        else if (result == "0")
                        {
                            if (doLog)
                            {
                                string typeLabel = mInventoryAssetsDB[i].TYPE == "ASSET" ? "Anlage: " : "Equipment: ";
                                database.SaveItem<LogDB>(new LogDB
                                {
                                    logstring = "Kein Update beim Abgleich. " + "Der Inventurlauf mit Nummer: " + mInventoryID + " und Namen: "
                                + mInventoryName + ". " + typeLabel + mInventoryAssetsDB[i].DESCRIPT + " "
                                + mInventoryAssetsDB[i].ASSET + " " + mInventoryAssetsDB[i].SUBNUMBER + "."
                                });
                            }

                            isUploadWithoutUpdate = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // The exception text is shown and false is returned; rows saved before the
                // exception keep their new status.
                Toast.MakeText(this, "Fehler: " + error.ToString(), ToastLength.Short).Show();
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each equipment row with status "U", checks whether any equipment row with the same
        /// ASSET and SUBNUMBER is still not "U"; if none is, the matching ASSET rows are set to "U"
        /// and dated today. Example: equipment rows E1 and E2 under asset 100/0; after only E1 is
        /// uploaded, E2 is still open and asset 100/0 stays unchanged; once both are "U", asset
        /// 100/0 becomes "U".
        /// </summary>
        private void SetAssetsScannerStatus(string pInventoryID)
        {
            foreach (var item in database.GetItems<AssetDB>().Where(i => i.INVENTORY_ID == pInventoryID && i.TYPE == "EQUIPMENT" && i.SCANNER_STATUS == "U"))
            {
                // A count of 0 means no equipment for this asset and subnumber is left to upload.
                if (database.GetItems<AssetDB>().Where(m => m.INVENTORY_ID == pInventoryID && m.ASSET == item.ASSET && m.SUBNUMBER == item.SUBNUMBER && m.TYPE == "EQUIPMENT" && m.SCANNER_STATUS != "U").Count() <= 0)
                {
                    foreach (var asset in database.GetItems<AssetDB>().Where(a => a.INVENTORY_ID == pInventoryID && a.ASSET == item.ASSET && a.SUBNUMBER == item.SUBNUMBER && a.TYPE == "ASSET" && a.SCANNER_STATUS != "U"))
                    {
                        if (asset.ASSET != null)
                        {
                            asset.SCANNER_STATUS = "U";
                            // Date stored as text, for example "05.03.2024".
                            asset.XDATE = System.DateTime.Now.ToString("dd.MM.yyyy");
                            database.SaveItem<AssetDB>(asset);
                        }
                    }
                }
            }
        }
    }
}
