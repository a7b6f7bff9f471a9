/*
 * On Enter the whole asset table is loaded and filtered in memory, and the hit list, its count in
 * the title and the list view's adapter are all replaced together. A tap on a row uses that same
 * list to pick the asset whose inventory ID is handed back before the screen closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using talleto.Droid.Database;

namespace talleto.Droid
{
    /// <summary>
    /// Finds assets of all runs by description, asset, subnumber or inventory number, ignoring
    /// case. A tapped row returns its run as "InventoryID" with Result.Ok.
    /// </summary>
    [Activity(Label = "Suche")]
    public class Search : Activity
    {
        TALLETODatabase database;
        List<AssetDB> mListAssetDB = new List<AssetDB>();
        ListView mListView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.Search);

            EditText txtSearch = FindViewById<EditText>(Resource.Id.txtSearch);
            mListView = FindViewById<ListView>(Resource.Id.ListViewSearch);

            database = new TALLETODatabase();

            txtSearch.KeyPress += (object sender, View.KeyEventArgs e) =>
            {
                // A search runs only on Enter's key-down, so the key-up of the same press does not
                // search again. Every other key event is marked unhandled so the field's own key
                // handling still applies.
                if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
                {
                    string text = txtSearch.Text;
                    // Example: the text "ab" matches a description "Tabelle" as well as an
                    // inventory number "AB-7", because each field gets a substring test that
                    // ignores case. An empty text matches every asset.
                    mListAssetDB = database.GetItems<AssetDB>().Where(i => i.DESCRIPT.Contains(text, StringComparison.OrdinalIgnoreCase)
                        || i.ASSET.Contains(text, StringComparison.OrdinalIgnoreCase)
                        || i.SUBNUMBER.Contains(text, StringComparison.OrdinalIgnoreCase)
                        || i.INVENT_NO.Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();
                    Title = "Suche: " + mListAssetDB.Count + ".";
                    mListView.Adapter = new DetailsAdapter(this, Resource.Layout.ListViewItemDetails, mListAssetDB);
                }
                else
                {
                    e.Handled = false;
                }
            };

            mListView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
            {
                Intent result = new Intent();
                // e.Position indexes mListAssetDB, the list the current adapter was built from, so
                // the tapped row and the asset read stay in step.
                result.PutExtra("InventoryID", mListAssetDB[e.Position].INVENTORY_ID);
                SetResult(Result.Ok, result);
                Finish();
            };
        }
    }
}
