/*
 * Checks and requests Android runtime permissions and reports them as a PermissionResponse with
 * one granted flag per permission. A request first snapshots the current status, and if anything
 * is missing on Android 6.0 or later, only the denied permissions are sent to the system under a
 * random request code while the pending request waits in an open list. The answer arrives later as
 * an NMPermissionRequestResultMessage, which updates the stored response, runs every waiting
 * callback and drops the request. Asked-for permissions are flagged in default shared preferences
 * to tell never-asked apart from blocked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Exception = Java.Lang.Exception;

namespace QuasaDex.Core.Droid
{
    public class PermissionResponse
    {
        public PermissionResponse()
        {
            PermissionResults = new List<PermissionResult>();
        }

        public List<PermissionResult> PermissionResults { get; private set; }

        /// <summary>
        /// All on an empty list is true, so a response for zero permissions counts as fully
        /// granted.
        /// </summary>
        public bool IsAllGranted =>
            PermissionResults != null && PermissionResults.All(p => p.IsGranted);

        public IList<string> GetDeniedPermissions()
        {
            if (PermissionResults == null)
                return new List<string>();

            return PermissionResults.Where(x => !x.IsGranted)
                                    .Select(x => x.PermissionName)
                                    .ToList();
        }

        public IList<string> GetGrantedPermissions()
        {
            if (PermissionResults == null)
                return new List<string>();

            return PermissionResults.Where(x => x.IsGranted)
                                    .Select(x => x.PermissionName)
                                    .ToList();
        }
    }

    public class PermissionResult
    {
        public string PermissionName { get; private set; }
        /// <summary>
        /// Settable because OnPermissionRequestResultMessage updates results in place after the
        /// system answers.
        /// </summary>
        public bool IsGranted { get; set; }

        public PermissionResult(string permissionName, bool isGranted)
        {
            PermissionName = permissionName;
            IsGranted = isGranted;
        }
    }

    public class NMNativeRuntimePermissionsService : INMNativeRuntimePermissionsService
    {
        /// <summary>
        /// Held instead of an activity, so status checks and shared-preference access work even
        /// without a foreground activity.
        /// </summary>
        private readonly Context _applicationContext;
        private readonly Random _requestCodeRandomizer = new Random();
        /// <summary>
        /// Requests sent to the system and not yet answered; an entry is added when a dialog is
        /// started and removed once its result message is handled.
        /// </summary>
        private readonly IList<PermissionRequest> _openRequests = new List<PermissionRequest>();

        public NMNativeRuntimePermissionsService(IMvxMessenger messenger, MvvmCross.Platform.Droid.IMvxAndroidGlobals androidGlobals)
        {
            _applicationContext = androidGlobals.ApplicationContext;

            // A strong subscription keeps the handler from being collected while the messenger
            // holds it, even if nothing else references this service.
            messenger.Subscribe<NMPermissionRequestResultMessage>(OnPermissionRequestResultMessage, MvxReference.Strong);
        }

        /// <summary>
        /// Resolved anew on each use, so it follows whichever activity is on top and may be null.
        /// </summary>
        private Activity CurrentActivity =>
            Mvx.Resolve<MvvmCross.Platform.Droid.Platform.IMvxAndroidCurrentTopActivity>().Activity;

        private bool AreRuntimePermissionsSupported => Build.VERSION.SdkInt >= BuildVersionCodes.M;

        /// <summary>
        /// True when the permission is granted, has never been asked for, or the system still
        /// offers a rationale. ShouldShowRequestPermissionRationale is false both before the first
        /// request and after the user chose not to be asked again, so the flag stored by
        /// MarkPermissionAsRequested separates those cases; false overall means the permission can
        /// only be granted in system settings.
        /// </summary>
        public bool CanGetPermission(string permission)
        {
            return ContextCompat.CheckSelfPermission(_applicationContext, permission) == Permission.Granted ||
                   HasNeverRequestedPermission(permission) ||
                   CurrentActivity.ShouldShowRequestPermissionRationale(permission);
        }

        public bool CanGetPermissions(string[] permissions)
        {
            // Every permission must be obtainable; an empty array gives true.
            return permissions.All(androidPermission => CanGetPermission(androidPermission));
        }

        public PermissionResponse GetCurrentPermissionsStatus(string[] permissions)
        {
            if (permissions == null)
                return null;

            return CreatePermissionResponseForCurrentPermissionStatus(permissions);
        }

        /// <summary>
        /// The task completes only when the callback runs, either at once or when the matching
        /// result message arrives.
        /// </summary>
        public Task<PermissionResponse> RequestPermissions(string[] permissions)
        {
            var permissionTaskCompletionSource = new TaskCompletionSource<PermissionResponse>();
            RequestPermissions(permissions, response => { permissionTaskCompletionSource.SetResult(response); });

            return permissionTaskCompletionSource.Task;
        }

        private void RequestPermissions(string[] permissions, Action<PermissionResponse> action)
        {
            // Without a live foreground activity nothing is requested; the action gets the
            // current status (null for no permissions).
            if (CurrentActivity == null || CurrentActivity.IsFinishing || permissions == null)
            {
                action?.Invoke(GetCurrentPermissionsStatus(permissions));
                return;
            }

            var permissionResponse = CreatePermissionResponseForCurrentPermissionStatus(permissions);

            // Below Android 6.0 permissions are granted at install, so the snapshot is handed back
            // as is.
            if (!permissionResponse.IsAllGranted && AreRuntimePermissionsSupported)
            {
                // A call with the same permissions in the same order joins the pending request
                // instead of showing a second dialog; SequenceEqual is order-sensitive, so {A,B}
                // and {B,A} make separate requests.
                if (TryGetPermissionRequestForPermissions(permissions, out var openRequest))
                {
                    openRequest.ResponseActions.Add(action);
                }
                else
                {
                    PermissionRequest newPermissionRequest = CreateAndAddPermissionRequest(permissions, permissionResponse);
                    newPermissionRequest.ResponseActions.Add(action);
                    // Only missing permissions go to the system; already granted ones stay true in
                    // the shared response. Example: for coarse and fine location with coarse
                    // already granted, only fine is sent.
                    IList<string> permissionsToRequest = permissionResponse.GetDeniedPermissions();
                    foreach (string permission in permissionsToRequest)
                    {
                        // Flagged before the dialog appears, so a later CanGetPermission no longer
                        // treats these as never requested.
                        MarkPermissionAsRequested(permission);
                    }

                    ActivityCompat.RequestPermissions(CurrentActivity,
                                                      permissionsToRequest.ToArray(),
                                                      newPermissionRequest.RequestCode);
                }
            }
            else
            {
                action?.Invoke(permissionResponse);
            }
        }

        private void OnPermissionRequestResultMessage(NMPermissionRequestResultMessage message)
        {
            // Codes not in the open list, such as results for other requests, are ignored.
            if (TryGetPermissionRequestForPermissions(message.RequestCode, out var permissionRequest))
            {
                // Grant results line up with Permissions by index; names not in the stored
                // response are skipped, and if the arrays are empty the response keeps the status
                // captured before the request.
                for (var index = 0; index < message.Permissions.Length; index++)
                {
                    var androidPermission = message.Permissions[index];
                    var permissionResult = message.GrantResults[index] == Permission.Granted;

                    var result = permissionRequest.Response.PermissionResults.FirstOrDefault(x => x.PermissionName.Equals(androidPermission));
                    if (result != null)
                        result.IsGranted = permissionResult;
                }

                // Every waiter receives the same response object.
                foreach (var action in permissionRequest.ResponseActions)
                {
                    action(permissionRequest.Response);
                }

                // Removed after the callbacks run, which frees the code for GetUniqueRequestCode
                // again.
                RemovePermissionRequest(permissionRequest);
            }
        }

        private PermissionResponse CreatePermissionResponseForCurrentPermissionStatus(string[] permissions)
        {
            var permissionResponse = new PermissionResponse();
            foreach (var permission in permissions)
            {
                var isGranted = ContextCompat.CheckSelfPermission(_applicationContext, permission) ==
                                Permission.Granted;

                permissionResponse.PermissionResults.Add(new PermissionResult(permission, isGranted));
            }
            return permissionResponse;
        }

        private int GetUniqueRequestCode()
        {
            int requestCode;
            do
            {
                // Next(ushort.MaxValue) returns 0 to 65534, keeping codes within 16 bits; the loop
                // retries until no open request uses the code.
                requestCode = _requestCodeRandomizer.Next(ushort.MaxValue);
            } while (_openRequests.Any(x => x.RequestCode == requestCode));

            return requestCode;
        }

        private PermissionRequest CreateAndAddPermissionRequest(string[] permissions, PermissionResponse permissionResponse)
        {
            var requestCode = GetUniqueRequestCode();
            var request = new PermissionRequest(requestCode, permissions, permissionResponse);
            _openRequests.Add(request);
            return request;
        }

        private bool TryGetPermissionRequestForPermissions(int requestCode, out PermissionRequest permissionRequest)
        {
            permissionRequest = _openRequests.FirstOrDefault(x => x.RequestCode == requestCode);
            return permissionRequest != null;
        }

        private bool TryGetPermissionRequestForPermissions(string[] permissions, out PermissionRequest permissionRequest)
        {
            permissionRequest = _openRequests.FirstOrDefault(x => x.RequestedPermissions.SequenceEqual(permissions));
            return permissionRequest != null;
        }

        private void RemovePermissionRequest(PermissionRequest permissionRequest)
        {
            _openRequests.Remove(permissionRequest);
        }

        //Explanation of hacky code why this works: https://stackoverflow.com/a/40249833
        private bool HasNeverRequestedPermission(string permission)
        {
            // Missing keys read as false, so any permission never passed to
            // MarkPermissionAsRequested counts as never requested. Keys are the raw permission
            // names in the app's default preferences.
            ISharedPreferences sharedPref = PreferenceManager.GetDefaultSharedPreferences(_applicationContext);
            var isPermissionRequested = sharedPref.GetBoolean(permission, false);
            return !isPermissionRequested;
        }

        //Explanation of hacky code why this works: https://stackoverflow.com/a/40249833
        private void MarkPermissionAsRequested(string permission)
        {
            ISharedPreferencesEditor sharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(_applicationContext)
                                                                                .Edit();
            sharedPreferencesEditor.PutBoolean(permission, true);
            // Commit writes synchronously, so the flag is stored before the system dialog is
            // started.
            sharedPreferencesEditor.Commit();
        }

        /// <summary>
        /// One pending system request: its code, the permissions the caller asked for rather than
        /// only those sent, the response that will be updated, and the callbacks waiting for it.
        /// </summary>
        private class PermissionRequest
        {
            public PermissionRequest(int requestCode, string[] requestedPermissions, PermissionResponse response)
            {
                RequestCode = requestCode;
                RequestedPermissions = requestedPermissions;
                Response = response;
                ResponseActions = new List<Action<PermissionResponse>>();
            }

            public int RequestCode { get; private set; }
            public string[] RequestedPermissions { get; private set; }
            public PermissionResponse Response { get; private set; }
            public IList<Action<PermissionResponse>> ResponseActions { get; private set; }
        }
    }
}
