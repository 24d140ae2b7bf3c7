using QuasaDex.Misc.Core.Backup;

namespace QuasaDex.Misc.Droid.Backup
{
	/// <summary>
	/// Android has no per-file backup attribute: what is backed up is declared in the manifest
	/// (the app's says android:allowBackup="false"), so there is nothing to mark here.
	/// </summary>
	public class NMBackupService : INMBackupService
	{
		public void SetSkipBackupAttribute(string filename, bool skipBackup)
		{
		}
	}
}
