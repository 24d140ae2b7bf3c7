/*
 * Table service for BottleTypeTexts rows; all reads and table setup come from the generic base.
 */
using QuasaDex.Data.Sqlite;

namespace ZendaTra.Core
{
    public class BottleTypeTextTableDataService : AbstractDatabaseService<BottleTypeTexts>, IBottleTypeTextTableDataService
    {
        public BottleTypeTextTableDataService(INMDatabaseService databaseService) : base(databaseService)
        {

        }
    }
}
