using QuasaDex.Data.Sqlite;

namespace ZendaTra.Core
{
    // interface for data model (local database)
    public interface IVersionInfoTableDataService : IAbstractDatabaseDataService<VersionInfo>
    {
    }

    // The dataservice accesses the local database.
    public class VersionInfoTableDataService : AbstractDatabaseService<VersionInfo>, IVersionInfoTableDataService
    {
        /// <summary>
        /// Table access comes entirely from the generic base class; this type only binds it to
        /// VersionInfo so it can be injected through its own interface.
        /// </summary>
        public VersionInfoTableDataService(INMDatabaseService databaseService) : base(databaseService)
        {
        }
    }
}
