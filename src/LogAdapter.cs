/*
 * Adapts a list of LogDB entries to an Android list view, one row per entry showing its
 * CreatedDisplay timestamp and its logstring text. The adapter keeps the caller's list itself
 * rather than a copy, so Count, the indexer and GetView always read whatever the list holds at
 * that moment.
 */
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using talleto.Droid.Database;

namespace talleto.Droid
{
    public class LogAdapter : BaseAdapter<LogDB>
    {
        private readonly Android.Content.Context mContext;
        private readonly int mRowLayout;
        private readonly List<LogDB> mLogDB;

        public LogAdapter(Android.Content.Context context, int rowLayout, List<LogDB> logDB)
        {
            mContext = context;
            mRowLayout = rowLayout;
            mLogDB = logDB;
        }

        public override int Count
        {
            get
            {
                return mLogDB.Count;
            }
        }

        public override LogDB this[int position]
        {
            get
            {
                return mLogDB[position];
            }
        }

        /// <summary>
        /// The position is used as the id, so an id stays tied to an entry only while the list
        /// order does not change.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Inflates the row layout only when the list view has no recycled row to offer; both text
        /// views are set on every call, so a recycled row never keeps the text of the entry it
        /// showed before.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(mRowLayout, parent, false);
            }
            row.FindViewById<TextView>(Resource.Id.logRowTimestamp).Text = mLogDB[position].CreatedDisplay;
            row.FindViewById<TextView>(Resource.Id.logRowAction).Text = mLogDB[position].logstring;

            return row;
        }
    }
}
