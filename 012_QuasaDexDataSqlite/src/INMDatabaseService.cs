using System.Collections.Generic;

namespace QuasaDex.Data.Sqlite
{
    /// <summary>
    /// Reads entities from the app's SQLite database; a type's table is named after the class.
    /// </summary>
    public interface INMDatabaseService
    {
        /// <summary>
        /// Creates the table of T, or adds the columns it lacks.
        /// </summary>
        void InitializeTable<T>() where T : NMDatabaseObject, new();

        /// <summary>
        /// Every row of T's table.
        /// </summary>
        IList<T> GetAll<T>() where T : NMDatabaseObject, new();

        /// <summary>
        /// The row of T's table with the given primary key; throws when there is none.
        /// </summary>
        T Get<T>(object id) where T : NMDatabaseObject, new();
    }
}
