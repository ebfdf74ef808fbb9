using System;
using System.IO;
using SQLite;

namespace EvleDor.Droid
{
    /// <summary>
    /// The app's database file, in the app's own data folder.
    /// </summary>
    public class SQLiteDroid : ISQLite
    {
        public SQLiteAsyncConnection GetConnection()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLiteAsyncConnection(Path.Combine(folder, "EvleDor.db3"));
        }
    }
}
