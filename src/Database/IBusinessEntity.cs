using SQLite;
using talleto;

namespace talleto.Droid.Database
{
    /// <summary>
    /// Interface specigefing elements of database entities
    /// </summary> 
    public interface IBusinessEntity
    {
        /// <summary>
        /// SaveItem treats 0 as new and any other value as an existing row.
        /// </summary>
        int A_ID { get; set; }
    }
}
