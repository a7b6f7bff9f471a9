using System.Xml.Serialization;
using SQLite;
using talleto;
using talleto.Droid.Database;

namespace talleto.Droid.Database
{
    /// <summary>
    /// Inventory fields in the database
    /// </summary>
    public class InventoryDB : BusinessEntityBase
    {
        public InventoryDB()
        {

        }
        /// <summary>
        /// Inventory number, distinct from A_ID. Values below zero are local inventories numbered
        /// by GetNextNegativeInventoryId.
        /// </summary>
        public int invetoryID
        {
            get; set;
        }

        public string inventoryName { get; set; } = string.Empty;
        public int entryCount { get; set; }
        public bool entryCountSpecified { get; set; }
    }
}
