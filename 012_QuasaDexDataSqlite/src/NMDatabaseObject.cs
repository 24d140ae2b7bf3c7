namespace QuasaDex.Data.Sqlite
{
    /// <summary>
    /// Base of the entities stored through INMDatabaseService; their public properties are the
    /// columns.
    /// </summary>
    public class NMDatabaseObject
    {
    }
}
