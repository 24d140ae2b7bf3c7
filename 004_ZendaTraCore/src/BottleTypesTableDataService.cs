using QuasaDex.Data.Sqlite;

namespace ZendaTra.Core
{
    // interface for data model (local database)
    public interface IBottleTypeTableDataService : IAbstractDatabaseDataService<BottleTypes>
    {
    }

    // The dataservice accesses the local database.
    public class BottleTypesTableDataService : AbstractDatabaseService<BottleTypes>, IBottleTypeTableDataService
    {   
        /// <summary>
        /// Table access comes entirely from the generic base class; this type only binds it to
        /// BottleTypes so it can be injected through its own interface.
        /// </summary>
        public BottleTypesTableDataService(INMDatabaseService databaseService) : base(databaseService)
        {
        }
    }
}
