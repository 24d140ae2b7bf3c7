/*
 * Common entity base; AbstractDatabaseService accepts only types derived from it.
 */
using QuasaDex.Data.Sqlite;

namespace ZendaTra.Core
{
    public class EvlaTec : NMDatabaseObject
    {

    }
}
