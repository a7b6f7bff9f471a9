/*
 * Binds a list of AssetDB records to list rows for a details view. The count and indexer read
 * straight from the list passed in, and item IDs are just positions. GetView fills five text
 * fields of one row from the record at that position.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using talleto.Droid.Database;

namespace talleto.Droid
{
    class DetailsAdapter : BaseAdapter<AssetDB>
    {
        Context mContext;
        int mRowLayout;
        List<AssetDB> mAssetDB;
        public DetailsAdapter(Context context, int rowLayout, List<AssetDB> assetDB)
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

            // A recycled row from the ListView is refilled in place. Only when none is offered is
            // a fresh one inflated, with attachToRoot false because the ListView attaches the row
            // itself.
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(mRowLayout, parent, false);
            }

            row.FindViewById<TextView>(Resource.Id.TextViewDetailsDescript).Text = mAssetDB[position].DESCRIPT;
            row.FindViewById<TextView>(Resource.Id.TextViewDetailsAsset).Text = mAssetDB[position].ASSET;
            row.FindViewById<TextView>(Resource.Id.TextViewDetailsSubNumber).Text = mAssetDB[position].SUBNUMBER;
            row.FindViewById<TextView>(Resource.Id.TextViewDetailsXDate).Text = mAssetDB[position].XDATE.ToString();
            row.FindViewById<TextView>(Resource.Id.TextViewDetailsXNote).Text = mAssetDB[position].XNOTE;

            return row;
        }
    }
}
