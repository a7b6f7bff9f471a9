/*
 * Requires only an A_ID key, as AssetEntityBase implements it.
 */
using SQLite;
using talleto;

namespace talleto.Droid.Database
{
    public interface IAssetEntity
    {
        int A_ID { get; set; }
    }
}
