/*
 * Implements the shared permission service on Android by mapping each NMPermission to manifest
 * permissions and deriving a Granted, Unknown or Restricted status from the native runtime
 * permission service. RequestPermission checks first and only shows a system request when the
 * status is Unknown, and the settings methods send the user to the app's details page.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using QuasaDex.Core.Core;

namespace QuasaDex.Core.Droid
{
    public class NMPermissionService : AbstractNMPermissionService
    {
        private readonly INMNativeRuntimePermissionsService _nativeRuntimePermissionsService;

        public NMPermissionService(INMNativeRuntimePermissionsService nativeRuntimePermissionsService)
        {
            _nativeRuntimePermissionsService = nativeRuntimePermissionsService;
        }

        private Activity CurrentActivity => MvvmCross.Platform.Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>()
              .Activity;

        public override Task<NMPermissionStatus> GetPermissionStatus(NMPermission permission)
        {
            if (permission == NMPermission.BackgroundRefresh)
                return Task.FromResult(NMPermissionStatus.NotApplicable);

            var androidPermissions = permission.GetRequiredAndroidPermissions();
            // PushNotifications maps to no Android permissions and falls through to Granted.
            if (androidPermissions.Length > 0)
            {
                var permissionResponse = _nativeRuntimePermissionsService.GetCurrentPermissionsStatus(androidPermissions);
                var status = GetPermissionStatusFromPermissionResponse(androidPermissions, permissionResponse);
                return Task.FromResult(status);
            }

            return Task.FromResult(NMPermissionStatus.Granted);
        }

        public override async Task<NMPermissionStatus> RequestPermission(NMPermission permission)
        {
            if (permission == NMPermission.BackgroundRefresh)
                return NMPermissionStatus.NotApplicable;

            var permissionStatus = await GetPermissionStatus(permission);
            // Granted and Restricted are returned without asking; only Unknown, meaning the user
            // can still be prompted, triggers a request, and the result is reclassified. Example:
            // a first denial with a rationale available stays Unknown, while a denial with
            // don't-ask-again becomes Restricted.
            if (permissionStatus == NMPermissionStatus.Unknown)
            {
                var androidPermissions = permission.GetRequiredAndroidPermissions();
                var permissionResponse =
                    await _nativeRuntimePermissionsService.RequestPermissions(androidPermissions);
                return GetPermissionStatusFromPermissionResponse(androidPermissions, permissionResponse);
            }

            return permissionStatus;
        }

        public override bool CanOpenSystemSettings()
        {
            // API level 23 is Android 6.0, the first version with runtime permissions.
            if ((int)Build.VERSION.SdkInt >= 23)
                return true;
            return false;
        }

        public override void OpenSystemSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                                    Uri.Parse("package:" + Application.Context.PackageName));
            CurrentActivity.StartActivity(intent);
        }

        private NMPermissionStatus GetPermissionStatusFromPermissionResponse(string[] androidPermissions, PermissionResponse permissionResponse)
        {
            if (permissionResponse != null && permissionResponse.IsAllGranted)
                return NMPermissionStatus.Granted;
            // A null response, as from GetCurrentPermissionsStatus with null input, also reaches
            // this check; Restricted means at least one permission can no longer be prompted for.
            if (_nativeRuntimePermissionsService.CanGetPermissions(androidPermissions))
                return NMPermissionStatus.Unknown;

            return NMPermissionStatus.Restricted;
        }
    }
}
