/*
 * Fills the inventory list rows from a list of InventoryDB records, one row per run with its id,
 * name, Ja or Nein for entryCountSpecified, and entry count. It keeps the list it is given rather
 * than copying it, and Inventory builds a new adapter on each refresh. Item ids are just row
 * positions, and GetView reuses a recycled row when Android passes one in.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace talleto.Droid
{
    /// <summary>
    /// Tabelleninhalt für Inventuren.
    /// </summary>
    public class InventoryAdapter : BaseAdapter<Database.InventoryDB>
    {
        Context mContext;
        int mRowLayout;
        /// <summary>
        /// Same list instance Inventory indexes on row clicks, so both agree on positions.
        /// </summary>
        List<Database.InventoryDB> mInventoryDB;
        
        public InventoryAdapter(Context context, int
        rowLayout, List<Database.InventoryDB> inventoryDB)
        {
            mContext = context;
            mRowLayout = rowLayout;
            mInventoryDB = inventoryDB;
        }

        public override int Count
        {
            // Row count follows the stored list, so it changes only when a new list and adapter
            // are bound.
            get { return mInventoryDB.Count(); }
        }

        public override Database.InventoryDB this[int position]
        {
            get { return mInventoryDB[position]; }
        }

        /// <summary>
        /// Uses the position as id; the run id is read from the record instead.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, 
        ViewGroup parent)
        {
            // A recycled row is reused and only inflated when Android passes none, so every text
            // field must be set below.
            View row = convertView;
            if (row == null)
            {
                row = LayoutInflater.From(mContext).Inflate(mRowLayout, parent, false);
            }

            row.FindViewById<TextView>(Resource.Id.numberInventory).Text = mInventoryDB[position].invetoryID.ToString();
            row.FindViewById<TextView>(Resource.Id.nameInventory).Text = mInventoryDB[position].inventoryName;
            // Shows "Ja" when entryCountSpecified is true, which RefreshInventoryTable sets when
            // the run has no counted assets.
            row.FindViewById<TextView>(Resource.Id.completeInventory).Text = mInventoryDB[position].entryCountSpecified ? "Ja" : "Nein";
            row.FindViewById<TextView>(Resource.Id.countInventory).Text = mInventoryDB[position].entryCount.ToString();
            

            return row;
        }
    }
}
