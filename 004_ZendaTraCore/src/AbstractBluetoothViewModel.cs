using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Misc.Core.Device;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    /// <summary>
    /// Base for screens that must know whether Bluetooth can be used. Scanning is allowed only when
    /// hardware, permission and Bluetooth power are all present, and on Android location too; each
    /// change to one of these flags re-raises the derived UI properties and calls the
    /// OnBluetoothStateChanged hook.
    /// </summary>
    public abstract class AbstractBluetoothViewModel : AbstractBrirorenBaseViewModel
    {
        private const string MinimumIosVersionWithBluetoothPermission = "13.0"; //On iOS 13 and higher, we can request Bluetooth permission

        protected readonly IBluetoothImplementation _bluetoothImplementation;
        private readonly INMPermissionService _permissionService;
        private readonly INMAlertService _alertService;
        private readonly IBleLocationSettingsService _bleLocationSettingsService;
        private readonly INMDeviceInfoService _deviceInfoService;

        protected bool _isBluetoothAvailable;
        private bool _isHardwareAvailable;
        private bool _hasBluetoothPermission;
        private bool _isBluetoothTurnedOn;
        private bool _isGpsTurnedOn;
        /// <summary>
        /// Starts true so that no guidance message shows before the first check in
        /// OnViewModelWillAppear has finished.
        /// </summary>
        private bool _isBluetoothStateUnknown = true;

        private readonly MvxInteraction _openAppPermissionSettingsInteraction = new MvxInteraction();
        private readonly MvxInteraction _openGlobalPermissionSettingsInteraction = new MvxInteraction();
        private readonly MvxInteraction _requestTurnOnBluetoothInteraction = new MvxInteraction();
        private readonly MvxInteraction _requestTurnOnLocationInteraction = new MvxInteraction();

        protected AbstractBluetoothViewModel(
                IBluetoothImplementation bluetoothImplementation,
                INMPermissionService permissionService,
                INMAlertService alertService,
                IBleLocationSettingsService bleLocationSettingsService,
                INMDeviceInfoService deviceInfoService)
        {
            _bluetoothImplementation = bluetoothImplementation;
            _permissionService = permissionService;
            _alertService = alertService;
            _bleLocationSettingsService = bleLocationSettingsService;
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// async void because the framework override returns void; exceptions from the awaited
        /// setup are not observed by the caller.
        /// </summary>
        public override async void OnViewModelWillAppear()
        {
            base.OnViewModelWillAppear();

            // Subscribed before the setup await so that a location change during the permission
            // prompt still updates IsGpsTurnedOn.
            _bleLocationSettingsService.LocationSettingsChanged += UpdateGpsStatus;

            await SetupBluetoothIfPossible();

            // GPS is read and the state marked known only after the permission request completes,
            // so the message cannot appear while the system permission dialog is still open.
            IsGpsTurnedOn = _bleLocationSettingsService.IsGpsEnabled();
            IsBluetoothStateUnknown = false;
        }

        public override void OnViewModelWillDisappear()
        {
            _bleLocationSettingsService.LocationSettingsChanged -= UpdateGpsStatus;

            base.OnViewModelWillDisappear();

            // The state handler is attached only once SetupBluetooth found hardware, so it is
            // detached under the same condition.
            if (_isBluetoothAvailable)
            {
                _bluetoothImplementation.StateChanged -= OnBluetoothStateChanged;
            }
        }

        #region Properties for the UI

        public bool IsBluetoothMessageVisible
        {
            // Hidden while the state is still unknown, so the screen does not flash a warning on
            // entry before the first check.
            get { return !IsReadyToScan && !IsBluetoothStateUnknown; }
        }

        public BannerIcon BluetoothInfoBannerIcon
        {
            get
            {
                if (_deviceInfoService.Platform == NMPlatform.Droid)
                {
                    // On Android 11 and higher, we cannot request the location permission for Bluetooth anymore. Instead, we have to 
                    // request that BT and Location both be turned on

                    // If we don't have Bluetooth access to request the location permission, request that now
                    if (!HasBluetoothPermission)
                    {
                        return BannerIcon.Location;
                    }

                    // If we have Bluetooth access but it is not enabled, display the Bluetooth turn on banner
                    if (!IsBluetoothTurnedOn)
                    {
                        return BannerIcon.Bluetooth;
                    }

                    // If Bluetooth access is available but Location is not enabled, display that banner now
                    if (!IsGpsTurnedOn)
                    {
                        return BannerIcon.Location;
                    }

                    // Making bluetooth as default because we want to show Bluetooth banner if none of the above conditions are met.
                    return BannerIcon.Bluetooth;
                }
                // iOS does not check location for scanning, so it always gets the Bluetooth
                // banner.
                return BannerIcon.Bluetooth;
            }
        }

        public string BluetoothInfoMessageLabel
        {
            get
            {
                if (!HasBluetoothPermission)
                {
                    // On Android, we cannot ask for location permission again if the first attempt was denied
                    // On iOS, we cannot ask again if iOS version is lower than 13.0 - iOS then instead uses the permission from "app settings"
                    if (_deviceInfoService.Platform == NMPlatform.Droid)
                    {
                        return NMResources.GetString("PairedDevicesBluetoothPermissionMessageDroid");
                    }
                    else
                    {
                        return NMResources.GetString("PairedDevicesBluetoothPermissionMessageiOS");
                    }
                }
                
                // Bluetooth permission is granted, but bluetooth or gps is turned off.
                if (!IsBluetoothTurnedOn)
                {
                    if (ShouldDisplayTappableMessage())
                    {
                        return NMResources.GetString("PairedDevicesBluetoothEnableMessage");
                    }
                    else
                    {
                        return NMResources.GetString("PairedDevicesBluetoothEnableMessageUntappable");
                    }
                }
                
                // Bluetooth permission and Bluetooth is granted, but gps is turned off.
                if (!IsGpsTurnedOn)
                {
                    return NMResources.GetString("PairedDevicesGpsEnableMessage");
                }

                // Empty when everything needed is available; IsBluetoothMessageVisible is then
                // false on Android, but on iOS GPS alone does not hide it.
                return "";
            }
        }

        // Tappable message: message is displayed as a link with
        // underline and is navigating a user to iOS app and bluetooth settings.

        // In cases of Android and bluetooth message: navigating a user to
        // in-app dialog for enabling bluetooth.

        // In cases of Android and gps msssage: navigating a user to
        // in-app system dialog for enabling gps.

        // In cases when bluetooth message and running iOS version lower than 13.0:
        // iOS native dialog for bluetooth permission is not present -> displays an untappable message with
        // information how to grand bluetooth permission in iOS app settings.

        // Scenario that can occur on Android devices:
        // bluetooth and gps are reported as disabled,
        // but native bluetooth dialog is not present and native system dialog for enabling gps is not showing.
        // This happens when developer disables bluetooth and gps on testing device
        // and closes the app and starts different app.
        // When returning back to the app, disabled gps and bluetooth are reported,
        // but we do not know whether native bluetooth and gps dialogs should be displayed for the customer,
        // because native dialogs are displayed only once during single OnViewModelWillAppear.
        private bool ShouldDisplayTappableMessage()
        {
            // Returns false only on iOS when the OS version compares as newer than 13.0; every
            // other platform and version gets the tappable text.
            if (_deviceInfoService.Platform == NMPlatform.iOS)
            {
                //iOS version with enabled bluetooth dialog
                if (VersionUtils.IsVersionNewerComparedToCurrentVersion(_deviceInfoService.OSVersion, MinimumIosVersionWithBluetoothPermission))
                {
                    return false;
                }
                return true;
            }
            return true;
        }

        public bool IsHardwareAvailable
        {
            get { return _isHardwareAvailable; }
            set
            {
                _isHardwareAvailable = value;
                RaisePropertyChanged(() => IsHardwareAvailable);
                RaisePropertyChanged(() => IsBluetoothMessageVisible);
                RaisePropertyChanged(() => BluetoothInfoMessageLabel);
                RaisePropertyChanged(() => BluetoothInfoBannerIcon);

                // Each setter calls the hook, so one Bluetooth event that sets two flags runs the
                // subclass scan logic twice.
                OnBluetoothStateChanged();
            }
        }

        public bool HasBluetoothPermission
        {
            get { return _hasBluetoothPermission; }
            set
            {
                _hasBluetoothPermission = value;
                RaisePropertyChanged(() => HasBluetoothPermission);
                RaisePropertyChanged(() => IsBluetoothMessageVisible);
                RaisePropertyChanged(() => BluetoothInfoMessageLabel);
                RaisePropertyChanged(() => BluetoothInfoBannerIcon);

                OnBluetoothStateChanged();
            }
        }

        public bool IsBluetoothTurnedOn
        {
            get { return _isBluetoothTurnedOn; }
            set
            {
                _isBluetoothTurnedOn = value;
                RaisePropertyChanged(() => IsBluetoothTurnedOn);
                RaisePropertyChanged(() => IsBluetoothMessageVisible);
                RaisePropertyChanged(() => BluetoothInfoMessageLabel);
                RaisePropertyChanged(() => BluetoothInfoBannerIcon);

                OnBluetoothStateChanged();
            }
        }

        public bool IsGpsTurnedOn
        {
            get { return _isGpsTurnedOn; }
            set
            {
                _isGpsTurnedOn = value;
                RaisePropertyChanged(() => IsGpsTurnedOn);
                RaisePropertyChanged(() => IsBluetoothMessageVisible);
                RaisePropertyChanged(() => BluetoothInfoMessageLabel);
                RaisePropertyChanged(() => BluetoothInfoBannerIcon);

                OnBluetoothStateChanged();
            }
        }

        protected bool IsReadyToScan
        {
            get
            {
                switch (_deviceInfoService.Platform)
                {
                    case NMPlatform.iOS:
                        // iOS scanning ignores GPS, while Android also requires location to be on.
                        return IsHardwareAvailable && HasBluetoothPermission && IsBluetoothTurnedOn;

                    case NMPlatform.Droid:
                        return IsHardwareAvailable && HasBluetoothPermission && IsBluetoothTurnedOn && IsGpsTurnedOn;

                    // An unrecognised platform is never ready, which keeps scanning stopped there.
                    default: return false;
                }
            }
        }

        protected bool IsBluetoothStateUnknown
        {
            get { return _isBluetoothStateUnknown; }
            set
            {
                _isBluetoothStateUnknown = value;
                RaisePropertyChanged(() => IsBluetoothMessageVisible);
                RaisePropertyChanged(() => BluetoothInfoMessageLabel);
                RaisePropertyChanged(() => BluetoothInfoBannerIcon);

                OnBluetoothStateChanged();
            }
        }

        public IMvxInteraction OpenAppPermissionSettingsInteraction { get { return _openAppPermissionSettingsInteraction; } }
        public IMvxInteraction OpenGlobalPermissionSettingsInteraction { get { return _openGlobalPermissionSettingsInteraction; } }
        public IMvxInteraction RequestTurnOnBluetoothInteraction { get { return _requestTurnOnBluetoothInteraction; } }
        public IMvxInteraction RequestTurnOnLocationInteraction { get { return _requestTurnOnLocationInteraction; } }

        public IMvxCommand BluetoothBannerClickedCommand
        {
            get
            {
                // A new command object is made on every get; binding reads it once, so this is
                // harmless in practice but is not cached.
                return new MvxAsyncCommand(async () =>
                {
                    // iOS only opens settings, because the permission prompt cannot be shown
                    // again; Android may prompt or request again.
                    if (_deviceInfoService.Platform == NMPlatform.iOS)
                    {
                        HandleBluetoothBannerClickedIos();
                    }
                    else
                    {
                        await HandleBluetoothBannerClickedAndroid();
                    }
                });
            }
        }

        private void HandleBluetoothBannerClickedIos()
        {
            // App does not have Bluetooth permission: open app settings on user's iPhone
            if (_bleLocationSettingsService.IsBluetoothAppPermissionDenied())
            {
                _openAppPermissionSettingsInteraction.Raise();
            }
            // Bluetooth is not enabled in phone settings
            else if (_bleLocationSettingsService.IsBluetoothGloballyPoweredOff())
            {
                _openGlobalPermissionSettingsInteraction.Raise();
            }
        }

        private async Task HandleBluetoothBannerClickedAndroid()
        {
            // We did not have BT permission when "Scan given devices" screen has been opened
            if (!HasBluetoothPermission)
            {
                // On Android 11 and higher, we cannot ask for the BT Location permission anymore. Hence, a different permission is used
                // In that case, even if we don't have the permission, ask if we can get it now. If yes, run through the cycle of 
                // setting up blueooth if possible
                NMPermissionStatus status;
                // This branch runs only from the Android handler, so the else branch is never
                // taken here.
                if (_deviceInfoService.Platform == NMPlatform.Droid)
                {
                    status = await _permissionService.GetPermissionStatus(NMPermission.LocationAlways);
                }
                else
                {
                    status = await _permissionService.GetPermissionStatus(NMPermission.Bluetooth);
                }

                switch (status)
                {
                    // Unknown means the user has not yet been asked, so the full request-and-setup
                    // cycle runs again; Granted falls through with no action.
                    case NMPermissionStatus.Unknown:
                        await SetupBluetoothIfPossible();
                        break;

                    case NMPermissionStatus.Denied:
                    case NMPermissionStatus.Restricted:
                        _openAppPermissionSettingsInteraction.Raise();
                        break;
                }
            }
            // We have bluetooth permission, but bluetooth is turned off
            else if (!IsBluetoothTurnedOn)
            {
                _requestTurnOnBluetoothInteraction.Raise();
            }
            // We have bluetooth permission, and bluetooth is turned on, but gps is turned off
            else if (!IsGpsTurnedOn)
            {
                _requestTurnOnLocationInteraction.Raise();
            }
        }

        public IMvxCommand UnableToOpenApplicationSettingsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await _alertService.ShowInfoAlertAsync(NMResources.GetString("PairedDevicesBluetoothPermissionManuallyAlertTitle"),
                        NMResources.GetString("PairedDevicesBluetoothPermissionManuallyAlertMessage"),
                        "OK");
                });
            }
        }

        public IMvxCommand UnableToOpenGlobalBluetoothSettingsCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await _alertService.ShowInfoAlertAsync(NMResources.GetString("PairedDevicesGlobalBluetoothPermissionManuallyAlertTitle"),
                        NMResources.GetString("PairedDevicesGlobalBluetoothPermissionManuallyAlertMessage"),
                        "OK");
                });
            }
        }

        #endregion Properties for the UI

        #region Bluetooth setup

        protected async Task SetupBluetoothIfPossible()
        {
            // The setter runs even when the value does not change, so the hook and property
            // notifications always fire once here.
            if (await RequestBluetoothPermission())
            {
                HasBluetoothPermission = true;
                SetupBluetooth();
            }
            else
            {
                HasBluetoothPermission = false;
            }
        }

        /// <summary>
        /// Returns true only when permission is already granted or has just been granted from an
        /// Unknown state; Denied and Restricted return false without prompting.
        /// </summary>
        private async Task<bool> RequestBluetoothPermission()
        {
            NMPermissionStatus status;

            switch (_deviceInfoService.Platform)
            {
                //for Android, we request the permission that relates with GPS
                case NMPlatform.Droid:
                    status = await _permissionService.GetPermissionStatus(NMPermission.LocationAlways);
                    break;
                default:
                    status = await _permissionService.GetPermissionStatus(NMPermission.Bluetooth);
                    break;
            }

            if (status == NMPermissionStatus.Granted)
            {
                switch(_deviceInfoService.Platform)
                {
                    case NMPlatform.Droid:
                        return true;
                    default:
                        // On iOS the permission service result alone is not enough; the Bluetooth
                        // manager's own authorization must also not be denied.
                        return !_bleLocationSettingsService.IsBluetoothAppPermissionDenied();
                }
            }
            else if (status == NMPermissionStatus.Unknown)
            {
                switch (_deviceInfoService.Platform)
                {
                    case NMPlatform.Droid:
                        status = await _permissionService.RequestPermission(NMPermission.LocationAlways);
                        break;
                    default:
                        status = await _permissionService.RequestPermission(NMPermission.Bluetooth);
                        break;
                }

                if (status == NMPermissionStatus.Granted)
                {
                    return true;
                }
            }

            return false;
        }

        private void SetupBluetooth()
        {
            // Set before subscribing so the hook already sees the hardware state; when hardware is
            // missing, Bluetooth power is never read and stays false.
            IsHardwareAvailable = _bluetoothImplementation.IsAvailable;
            if(IsHardwareAvailable)
            {
                _isBluetoothAvailable = true;

                // Removing before adding keeps a single subscription when setup runs again after a
                // banner tap.
                _bluetoothImplementation.StateChanged -= OnBluetoothStateChanged;
                _bluetoothImplementation.StateChanged += OnBluetoothStateChanged;

                IsBluetoothTurnedOn = _bluetoothImplementation.IsOn;
            }
        }

        private void OnBluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            IsBluetoothTurnedOn = e.NewState == BluetoothState.On;
            // Any state other than Unauthorized counts as permission, so a state event can restore
            // permission after the user grants it in settings.
            HasBluetoothPermission = e.NewState != BluetoothState.Unauthorized;
        }

        // This method is made virtual because subclasses such as ScanDevicesViewModel may have additional
        // actions to do when Bluetooth state changes
        protected virtual void OnBluetoothStateChanged()
        {
        }

        /// <summary>
        /// Update GPS status in the class upon event notification
        /// </summary>
        private void UpdateGpsStatus(object sender, EventArgs e)
        {
            // The event carries no value, so the service is queried again for the current state.
            IsGpsTurnedOn = _bleLocationSettingsService.IsGpsEnabled();
        }

        #endregion Bluetooth setup
    }
}
