using System.Collections.Generic;
using SQLite;

namespace QuasaDex.Data.Sqlite
{
    /// <summary>
    /// INMDatabaseService on sqlite-net over one database file. Each call opens and closes its
    /// own connection, so the file may be replaced between calls; only InitializeTable creates a
    /// missing file. A property named Id is taken as primary key when no property is marked as one.
    /// </summary>
    public class NMDatabaseService : INMDatabaseService
    {
        private readonly string _databasePath;

        public NMDatabaseService(string databasePath)
        {
            _databasePath = databasePath;
        }

        public void InitializeTable<T>() where T : NMDatabaseObject, new()
        {
            using (var connection = new SQLiteConnection(_databasePath))
            {
                connection.CreateTable<T>(CreateFlags.ImplicitPK);
            }
        }

        public IList<T> GetAll<T>() where T : NMDatabaseObject, new()
        {
            using (var connection = new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadWrite))
            {
                return connection.Table<T>().ToList();
            }
        }

        public T Get<T>(object id) where T : NMDatabaseObject, new()
        {
            using (var connection = new SQLiteConnection(_databasePath, SQLiteOpenFlags.ReadWrite))
            {
                var mapping = connection.GetMapping(typeof(T), CreateFlags.ImplicitPK);
                return (T)connection.Get(id, mapping);
            }
        }
    }
}
