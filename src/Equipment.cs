/*
 * Lists the records of one inventory that share the ASSET and SUBNUMBER of a chosen record, and
 * lets the user open the Details activity by scanning a barcode or picking a row. OnCreate reads
 * the inventory ID and record ID from the intent. RefreshAssetsTable then queries the database,
 * puts a remaining count in the title and binds a fresh EquipmentAdapter; OnResume repeats that
 * refresh. A row tap stores the record's A_ID, which the details button passes on, while the scan
 * button passes the scanned text instead.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Android.Content;
using System.Linq;
using talleto.Droid.Database;
using System;
using Android.Views;
using ZXing.Mobile;
using ZXing;
using System.Text.RegularExpressions;

namespace talleto.Droid
{
    [Activity(Label = "Equipment")]
    class Equipment : Activity
    {
        TALLETODatabase database;
        /// <summary>
        /// Pattern loaded from the database parameter named REGEX; a scan must match it before
        /// CheckScan is consulted.
        /// </summary>
        Regex regex;

        MobileBarcodeScanner scanner;

        List<AssetDB> mListAssetDB;
        ListView mListView;
        LinearLayout mContainer;
        EquipmentAdapter mAdapter;

        String mInventoryID;
        /// <summary>
        /// Record ID handed in through the intent; stays 0 when the extra is missing or empty.
        /// </summary>
        Int32 mAssetAID;

        /// <summary>
        /// A_ID of the last tapped row; 0 means nothing has been chosen, and the details button
        /// then refuses to continue.
        /// </summary>
        Int32 mChooseAssetAID;
        Int32 mPosition;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Equipment);

            mListView = FindViewById<ListView>(Resource.Id.ListViewEquipment);
            mContainer = FindViewById<LinearLayout>(Resource.Id.ContainerEquipment);
            TextView port = FindViewById<TextView>(Resource.Id.TextViewEquipmentPort);
            TextView orga = FindViewById<TextView>(Resource.Id.TextViewEquipmentOrga);
            TextView date = FindViewById<TextView>(Resource.Id.TextViewEquipmentDate);
            Button buttonBack = FindViewById<Button>(Resource.Id.ButtonEquipmentBack);
            Button buttonScanner = FindViewById<Button>(Resource.Id.ButtonEquipmentScanner);
            Button buttonDetails = FindViewById<Button>(Resource.Id.ButtonEquipmentDetails);

            database = new TALLETODatabase();
            regex = new Regex(database.GetXvalueParameterDB("REGEX"));

            mInventoryID = Intent.GetStringExtra("InventoryID") ?? "";

            string chooseAssetAID = Intent.GetStringExtra("mChooseAssetAID") ?? "";
            if (chooseAssetAID != "")
            {
                // Convert.ToInt32 throws a FormatException if the extra is not a whole number.
                mAssetAID = Convert.ToInt32(chooseAssetAID);
            }

            RefreshAssetsTable(mInventoryID, mAssetAID);

            buttonBack.Click += delegate
            {
                Finish();
            };

            buttonScanner.Click += async delegate
            {
                MobileBarcodeScanner.Initialize(Application);
                scanner = new MobileBarcodeScanner();
                MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions();

                options = Main.SetScannerOptions(options);
                scanner = Main.SetScanner(scanner);

                // Awaiting the scan keeps the UI thread free; a null result ends the handler
                // without any message.
                ZXing.Result result = await scanner.Scan(options);

                if (result != null)
                {
                    if (regex.IsMatch(result.ToString()))
                    {
                        // An empty string from CheckScan means the scan is accepted; any other
                        // text is shown to the user as the reason.
                        string check = Main.CheckScan(result.ToString());
                        if (check == "")
                        {
                            // On the scan path, Details gets the scanned text and an empty chosen
                            // ID, the reverse of what the details button sends.
                            var intent = new Intent(this, typeof(Details));
                            intent.PutExtra("InventoryID", Intent.GetStringExtra("InventoryID"));
                            intent.PutExtra("FromEquipmentForm", "Equipment");
                            intent.PutExtra("mChooseAssetAID", "");
                            intent.PutExtra("mScanString", result.ToString());
                            StartActivity(intent);
                        }
                        else
                        {
                            Toast.MakeText(this, check, ToastLength.Short).Show();
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Kein passender Barcode.", ToastLength.Short).Show();
                    }
                }
            };

            buttonDetails.Click += delegate
            {
                var intent = new Intent(this, typeof(Details));
                intent.PutExtra("InventoryID", Intent.GetStringExtra("InventoryID"));
                intent.PutExtra("FromEquipmentForm", "Equipment");
                intent.PutExtra("mScanString", "");
                if (mChooseAssetAID != 0)
                {
                    intent.PutExtra("mChooseAssetAID", mChooseAssetAID.ToString());
                    StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(this, "Bitte wählen Sie einen Datensatz aus.", ToastLength.Short).Show();
                }
            };
        }

        private void RefreshAssetsTable(string pInventoryID, Int32 pAssetAID)
        {
            // Looks up the record by A_ID to get its ASSET and SUBNUMBER. When none matches, as
            // with the default 0, both keys become empty strings, so only rows with empty ASSET
            // and SUBNUMBER are listed.
            AssetDB assetDB = database.GetItems<AssetDB>().Where(i => i.A_ID == pAssetAID).FirstOrDefault();
            string assetX = assetDB?.ASSET ?? "";
            string subNumberX = assetDB?.SUBNUMBER ?? "";

            mListAssetDB = database.GetItems<AssetDB>().Where(i => i.INVENTORY_ID == pInventoryID
                && i.ASSET == assetX && i.SUBNUMBER == subNumberX).ToList();

            Int32 restCount = 0;
            // The remaining count uses EQUIPMENT rows when the group has any, otherwise ASSET
            // rows, counting those with SCANNER_STATUS N. Example: one ASSET row plus three
            // EQUIPMENT rows, two of them N, gives 2; a lone ASSET row with N gives 1.
            if (mListAssetDB.Where(i => i.INVENTORY_ID == pInventoryID
                    && i.ASSET == assetX && i.SUBNUMBER == subNumberX && i.TYPE == "EQUIPMENT").Count() == 0)
            {
                restCount = mListAssetDB.Where(i => i.INVENTORY_ID == pInventoryID
                    && i.ASSET == assetX && i.SUBNUMBER == subNumberX && i.TYPE == "ASSET" && i.SCANNER_STATUS == "N").Count();
            }
            else
            {
                restCount = mListAssetDB.Where(i => i.INVENTORY_ID == pInventoryID
                    && i.ASSET == assetX && i.SUBNUMBER == subNumberX && i.TYPE == "EQUIPMENT" && i.SCANNER_STATUS == "N").Count();
            }

            this.Title = "Equipment: " + restCount + " Rest. Inventur " + mInventoryID;

            // A new adapter over the fresh list replaces the old one on each refresh, so the
            // ListView shows the current query result.
            mAdapter = new EquipmentAdapter(this, Resource.Layout.ListViewItemZubehoer, mListAssetDB);
            mListView.Adapter = mAdapter;
            // Unsubscribed first, so each refresh leaves exactly one handler.
            mListView.ItemClick -= mListView_ItemClick;
            mListView.ItemClick += mListView_ItemClick;
        }
        private void mListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            mPosition = e.Position;
            // Positions index mListAssetDB directly, which holds because the adapter shows that
            // same list in order.
            mChooseAssetAID = mListAssetDB[e.Position].A_ID;
        }
        /// <summary>
        /// Android calls OnResume after OnCreate and again whenever the activity returns to the
        /// front, for example from Details, so the list and count are queried again each time.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            RefreshAssetsTable(mInventoryID, mAssetAID);
        }
    }

    /// <summary>
    /// Follows the same pattern as DetailsAdapter but fills only description, asset and sub-number;
    /// a recycled row is refilled rather than inflated again.
    /// </summary>
    class EquipmentAdapter : BaseAdapter<AssetDB>
    {
        Context mContext;
        int mRowLayout;
        List<AssetDB> mAssetDB;

        public EquipmentAdapter(Context context, int rowLayout, List<AssetDB> assetDB)
        {
            mContext = context;
            mRowLayout = rowLayout;
            mAssetDB = assetDB;
        }

        public override int Count
        {
            get { return mAssetDB.Count; }
        }

        public override AssetDB this[int position]
        {
            get { return mAssetDB[position]; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;

            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(mRowLayout, parent, false);
            }

            row.FindViewById<TextView>(Resource.Id.TextViewEquipmentDescript).Text = mAssetDB[position].DESCRIPT;
            row.FindViewById<TextView>(Resource.Id.TextViewEquipmentAsset).Text = mAssetDB[position].ASSET;
            row.FindViewById<TextView>(Resource.Id.TextViewEquipmentSubNumber).Text = mAssetDB[position].SUBNUMBER;

            return row;
        }
    }
    static public class ExtMethods
    {
        /// <summary>
        /// IndexOf returns the first match position or -1, so any non-negative result means found,
        /// and an empty toCheck yields 0 and thus true. Example: "Laptop".Contains("TOP",
        /// StringComparison.OrdinalIgnoreCase) finds index 3 and returns true.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comparisonType)
        {
            return source.IndexOf(toCheck, comparisonType) >= 0;
        }
    }
}
