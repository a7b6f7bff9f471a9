/*
 * Contract for a provider that returns a SQLite-net SQLiteConnection.
 */
using SQLite;
using talleto;

namespace talleto.Droid.Database
{
    public interface IDatabaseConnection
    {
        SQLiteConnection DbConnection();
    }
}
