/*
 * The default database file name, and the bundle key used to flag that database updates were
 * checked.
 */
namespace ZendaTra.Core
{
	public static class DatabaseConstants
	{
		public const string DefaultDatabaseName = "database.db";
		public const string CheckedForDatabaseUpdatesBundleKey = "checked_for_database_updates";
	}
}
