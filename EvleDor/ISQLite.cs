/*
 * Platform hook that supplies a sqlite-net async connection for local storage.
 */
using SQLite;

namespace EvleDor
{
    public interface ISQLite
    {
        SQLiteAsyncConnection GetConnection();
    }
}
