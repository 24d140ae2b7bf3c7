using System.Threading.Tasks;

namespace QuasaDex.Core.Core
{
    public interface INMPermissionService
    {
        Task<NMPermissionStatus> GetPermissionStatus(NMPermission permission);

        /// <summary>
        /// Asks the user where the status is still Unknown; otherwise returns the current status.
        /// </summary>
        Task<NMPermissionStatus> RequestPermission(NMPermission permission);

        bool CanOpenSystemSettings();

        void OpenSystemSettings();
    }
}
