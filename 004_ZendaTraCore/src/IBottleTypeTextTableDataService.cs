namespace ZendaTra.Core
{
    // interface for data model (local database)
    public interface IBottleTypeTextTableDataService : IAbstractDatabaseDataService<BottleTypeTexts>
    {
    }
}
