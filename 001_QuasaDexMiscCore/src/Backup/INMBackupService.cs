/*
 * Sets or clears a skip-backup flag on a file given by name.
 */
namespace QuasaDex.Misc.Core.Backup
{
    public interface INMBackupService
    {
        void SetSkipBackupAttribute(string filename, bool skipBackup);
    }
}
