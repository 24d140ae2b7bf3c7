/*
 * Base class for the platforms' permission services that implements INMPermissionService by
 * leaving all four members abstract; it adds no state or behaviour, so each platform supplies
 * everything.
 */
using System.Threading.Tasks;

namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Base of the platforms' permission services.
    /// </summary>
    public abstract class AbstractNMPermissionService : INMPermissionService
    {
        public abstract Task<NMPermissionStatus> GetPermissionStatus(NMPermission permission);

        public abstract Task<NMPermissionStatus> RequestPermission(NMPermission permission);

        public abstract bool CanOpenSystemSettings();

        public abstract void OpenSystemSettings();
    }
}
