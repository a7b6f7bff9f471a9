using SQLite;
using talleto;
using talleto.Droid.Database;

namespace talleto.Droid.Database
{
    /// <summary>
    /// Class for Database autoincrement and primary key
    /// </summary>
    public class BusinessEntityBase : IBusinessEntity
    {
        public BusinessEntityBase()
        {

        }
        /// <summary>
        /// SaveItem relies on 0 here meaning "not yet stored".
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int A_ID { get; set; }
    }
}
