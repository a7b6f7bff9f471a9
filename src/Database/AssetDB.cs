/*
 * Defines one row of the asset table, which TALLETODatabase creates and queries: each string
 * property becomes a column, and all of them start as empty strings, so a new or sparsely filled
 * asset holds "" rather than null. A_ID comes from BusinessEntityBase and is the local key that
 * SaveItem uses to choose between insert and update. ID is a separate number, and INVENTORY_ID
 * links the asset to an inventory.
 */
using System.Xml.Serialization;
using SQLite;
using talleto;
using talleto.Droid.Database;

namespace talleto.Droid.Database
{
    /// <summary>
    /// AssetEntity reflect every field and bring them into the database
    /// </summary>
    public class AssetDB : BusinessEntityBase
    {
        public string ASSET { get; set; } = string.Empty;
        public string SUBNUMBER { get; set; } = string.Empty;
        public string ASSETCLASS { get; set; } = string.Empty;
        public string DESCRIPT { get; set; } = string.Empty;
        public string DESCRIPT2 { get; set; } = string.Empty;
        public string SERIAL_NO { get; set; } = string.Empty;
        public string INVENT_NO { get; set; } = string.Empty;
        public string QUANTITY { get; set; } = string.Empty;
        public string BASE_UOM_ISO { get; set; } = string.Empty;
        public string HISTORY { get; set; } = string.Empty;
        public string MAIN_DESCRIPT { get; set; } = string.Empty;
        public string ACCT_DETRM { get; set; } = string.Empty;
        public string BASE_UOM { get; set; } = string.Empty;
        public string XDATE { get; set; } = string.Empty;
        public string XNOTE { get; set; } = string.Empty;
        public string INCLUDE_IN_LIST { get; set; } = string.Empty;
        public string TALLETO_STATUS { get; set; } = string.Empty;
        public string ROOM { get; set; } = string.Empty;
        public string COSTCENTER { get; set; } = string.Empty;
        public string SAPERROR { get; set; } = string.Empty;
        public string SCANNER_STATUS { get; set; } = string.Empty;
        public string SCANNER_NAME { get; set; } = string.Empty;
        public string LATITUDE { get; set; } = string.Empty;
        public string LONGITUDE { get; set; } = string.Empty;
        public string ALTITUDE { get; set; } = string.Empty;
        /// <summary>
        /// Kept as text, so GetInventoryAssetsDB matches it against a string argument, while
        /// InventoryDB stores its inventory number as an int.
        /// </summary>
        public string INVENTORY_ID { get; set; } = string.Empty;
        public string COMPANYCODE { get; set; } = string.Empty;
        public string TYPE { get; set; } = string.Empty;
        /// <summary>
        /// The parameterless constructor satisfies the new() constraint that TALLETODatabase puts
        /// on its generic read methods.
        /// </summary>
        public AssetDB()
        {

        }
        /// <summary>
        /// Separate from the local key A_ID. Negative values mark assets created offline, as handed
        /// out by GetNextNegativeAssetId.
        /// </summary>
        public int ID
        {
            get; set;
        }
    }
}
