/*
 * Feeds the Assets list view from a list of AssetDB rows, filling each row's description, asset
 * number and subnumber. The adapter keeps the list it is given, so indexes from item clicks match
 * that list.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using talleto.Droid.Database;

namespace talleto.Droid
{
	public class AssetsAdapter : BaseAdapter<AssetDB>
	{
		Context mContext;
		int mRowLayout;
		List<AssetDB> mAssetDB;

		public AssetsAdapter(Context context, int rowLayout, List<AssetDB> assetDB)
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
			// The list position doubles as the item ID.
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View row = convertView;

			// Recycled rows are reused; a new row is inflated only when none is passed in, and it
			// is not attached to the parent because the ListView adds it.
			if (row == null)
			{
				row = LayoutInflater.From(mContext).Inflate(mRowLayout, parent, false);
			}

            row.FindViewById<TextView>(Resource.Id.txtDescript).Text = mAssetDB[position].DESCRIPT;
            row.FindViewById<TextView>(Resource.Id.txtAsset).Text = mAssetDB[position].ASSET;
            row.FindViewById<TextView>(Resource.Id.txtSubnumber).Text = mAssetDB[position].SUBNUMBER;

            return row;
		}
    }
}
