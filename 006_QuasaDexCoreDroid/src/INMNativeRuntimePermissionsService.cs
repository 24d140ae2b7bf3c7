using System.Threading.Tasks;

namespace QuasaDex.Core.Droid
{
	/// <summary>
	/// Android runtime permissions by their manifest names.
	/// </summary>
	public interface INMNativeRuntimePermissionsService
	{
		bool CanGetPermissions(string[] permissions);

		PermissionResponse GetCurrentPermissionsStatus(string[] permissions);

		Task<PermissionResponse> RequestPermissions(string[] permissions);
	}
}
