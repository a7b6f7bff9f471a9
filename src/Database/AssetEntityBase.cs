using SQLite;
using System.Xml.Serialization;
using talleto;
using talleto.Droid.Database;

namespace talleto.Droid.Database
{
    /// <summary>
    /// Class for Database autoincrement and primary key
    /// </summary>
    public class AssetEntityBase : IAssetEntity

    {
        public AssetEntityBase()
        {

        }
        /// <summary>
        /// A_ID must stay 0 for new objects so the key is generated on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int A_ID { get; set; }
    }
}
