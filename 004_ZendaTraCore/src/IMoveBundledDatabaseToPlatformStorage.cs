/*
 * Checks whether the database already exists in platform storage, and places the bundled database
 * there.
 */
namespace ZendaTra.Core
{
    public interface IMoveBundledDatabaseToPlatformStorage
    {
        bool ExistsDatabaseInStorage();
        void MoveBundledDatabaseToStorage();
    }
}
