/*
 * Drives the screen that lists nearby unpaired level controls. The base class reports every change
 * in permission, hardware, Bluetooth, GPS or the unknown flag through OnBluetoothStateChanged. The
 * override here starts the device scan when IsReadyToScan holds. Otherwise it stops the scan and
 * sets a title and message for the first missing condition. While scanning, detection and
 * disappearance events from the connection service rebuild the whole Devices list on the main
 * thread from the service's current set. Selecting a device opens a platform-specific
 * configuration screen, and leaving the screen stops scanning and empties the list.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Misc.Core.Device;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class ScanDevicesViewModel : AbstractBluetoothViewModel
    {
        private readonly ITlcDeviceConnectionService _tlcDeviceProcessService;
        /// <summary>
        /// The base class keeps its own copy private, so a separate reference is needed here for
        /// the platform checks.
        /// </summary>
        private readonly INMDeviceInfoService _deviceInfoService;

        /// <summary>
        /// Stays null until the first discovery update, or until the screen disappears with
        /// Bluetooth hardware available.
        /// </summary>
        private IList<UnpairedDeviceViewItem> _devices;

        private string _bluetoothStateTitle;
        private string _bluetoothStateMessage;

        public ScanDevicesViewModel(
                IBluetoothImplementation bluetoothImplementation,
                INMPermissionService permissionService,
                ITlcDeviceConnectionService tlcDeviceProcessService,
                INMAlertService alertService,
                IBleLocationSettingsService bleLocationSettings,
                INMDeviceInfoService deviceInfoService) : base(bluetoothImplementation, permissionService, alertService, bleLocationSettings, deviceInfoService)
        {
            _tlcDeviceProcessService = tlcDeviceProcessService;
            _deviceInfoService = deviceInfoService;
        }

        /// <summary>
        /// Adds nothing of its own: the base setup, through its property setters, calls
        /// OnBluetoothStateChanged, which starts or stops scanning.
        /// </summary>
        public override async void OnViewModelWillAppear()
        {
            base.OnViewModelWillAppear();
        }

        public override void OnViewModelWillDisappear()
        {
            base.OnViewModelWillDisappear();

            // The base sets _isBluetoothAvailable only after finding hardware during setup, so
            // without hardware scanning was never started and the list is left as is.
            if (_isBluetoothAvailable)
            {
                //Stop discovering level controls and remove all devices
                StopScanningForLevelControls();
                // Assigns a new empty list rather than clearing the old one, so the setter raises
                // a change notification for the bound view.
                Devices = new List<UnpairedDeviceViewItem>();
            }
        }

        /// <summary>
        /// Passed by the base class to the analytics screen-view log.
        /// </summary>
        protected override string ViewModelName
        {
            get { return "ScanDevicesViewModel"; }
        }

        #region Properties for the UI

        public string ScanDevicesPairingInfoTextLabel
        {
            get
            {
                return NMResources.GetString("ScanDevicesPairingInfoText");
            }
        }

        public string ScanDevicesScanningInfoTextLabel
        {
            get
            {
                return NMResources.GetString("ScanDevicesScanningInfoText");
            }
        }

        public string DeviceLimitReachedScreenTitleLabel
        {
            get
            {
                return NMResources.GetString("ScanDevicesDeviceLimitReachedScreenTitle");
            }
        }

        public string DeviceLimitReachedScreenMessageLabel
        {
            get
            {
                return NMResources.GetString("ScanDevicesDeviceLimitReachedScreenMessage");
            }
        }

        /// <summary>
        /// Only the getter is overridden, so reads always return the resource string whatever is
        /// assigned through the inherited setter.
        /// </summary>
        public override string ToolbarTitle
        {
            get
            {
                return NMResources.GetString("ScanDevicesToolbarTitle");
            }
        }

        /// <summary>
        /// Always replaced as a whole rather than edited in place, so a single change notification
        /// refreshes the bound list.
        /// </summary>
        public IList<UnpairedDeviceViewItem> Devices
        {
            get { return _devices; }
            set
            {
                _devices = value;
                RaisePropertyChanged(() => Devices);
            }
        }

        public string BluetoothStateTitle
        {
            get { return _bluetoothStateTitle; }
            set
            {
                _bluetoothStateTitle = value;
                RaisePropertyChanged(() => BluetoothStateTitle);
            }
        }

        public string BluetoothStateMessage
        {
            get { return _bluetoothStateMessage; }
            set
            {
                _bluetoothStateMessage = value;
                RaisePropertyChanged(() => BluetoothStateMessage);
            }
        }

        /// <summary>
        /// A new command is built on each read. The parameter is the tapped row; its Id and
        /// DeviceName go into the navigation input. On any platform other than iOS or Android the
        /// tap does nothing.
        /// </summary>
        public IMvxCommand DeviceSelectedCommand
        {
            get
            {
                return new MvxCommand<UnpairedDeviceViewItem>(deviceViewItem =>
                {
                    switch(_deviceInfoService.Platform)
                    {
                        case NMPlatform.iOS:
                            ShowViewModel<ConfigureDeviceViewModel>(new ConfigureDeviceViewModel.Input(deviceViewItem.Id, deviceViewItem.DeviceName, false));
                            break;
                        case NMPlatform.Droid:
                            ShowViewModel<ConfigureDeviceHostViewModel>(new ConfigureDeviceHostViewModel.Input(deviceViewItem.Id, deviceViewItem.DeviceName, false));
                            break;
                    }
                });
            }
        }

        #endregion Properties for the UI

        #region Bluetooth setup

        /// <summary>
        /// Runs after every base state change, often several times in one appearance, so starting
        /// and stopping the scan must tolerate repeated calls.
        /// </summary>
        protected override void OnBluetoothStateChanged()
        {
            base.OnBluetoothStateChanged();

            //Discover Level Controls if bluetooth is on
            if (IsReadyToScan)
            {
                // IsReadyToScan includes GPS only on Android, so on iOS scanning starts with
                // location off.
                StartScanningForLevelControls();
            }
            else
            {
                // The checks below run in priority order, and only the first failing one sets the
                // texts; if none fails, for example on a platform that is neither iOS nor Android
                // with everything on, the previous title and message stay.
                StopScanningForLevelControls();

                if (!HasBluetoothPermission)
                {
                    var bluetoothPermissionMessage = NMResources.GetString("ScanDevicesBluetoothPermissionDeniedScreenMessage");

                    // On Android, we need to point to further BT permission request, as users can be fooled to not grant it
                    // once we clearly ask for Location permission access
                    if (_deviceInfoService.Platform == NMPlatform.Droid)
                    {
                        // The note follows the base message after one space, so the view shows a
                        // single combined string.
                        bluetoothPermissionMessage = bluetoothPermissionMessage + " " + NMResources.GetString("ScanDevicesBluetoothPermissionDeniedScreenMessageNote");
                    }

                    BluetoothStateTitle = NMResources.GetString("ScanDevicesBluetoothPermissionDeniedScreenTitle");
                    BluetoothStateMessage = bluetoothPermissionMessage;
                }
                else if (!IsHardwareAvailable)
                {
                    // Reached only when the permission is granted; hardware availability comes
                    // from the Bluetooth implementation during the base setup.
                    BluetoothStateTitle = NMResources.GetString("ScanDevicesBluetoothNotAvailableScreenTitle");
                    BluetoothStateMessage = NMResources.GetString("ScanDevicesBluetoothNotAvailableScreenMessage");
                }
                else if (!IsBluetoothTurnedOn)
                {
                    BluetoothStateTitle = NMResources.GetString("ScanDevicesBluetoothDisabledScreenTitle");
                    BluetoothStateMessage = NMResources.GetString("ScanDevicesBluetoothDisabledScreenMessage");
                }
                else if (!IsGpsTurnedOn)
                {
                    // Never reached on iOS, because readiness there ignores GPS, and every earlier
                    // check has already passed.
                    BluetoothStateTitle = NMResources.GetString("ScanDevicesGpsDisabledScreenTitle");
                    BluetoothStateMessage = NMResources.GetString("ScanDevicesGpsDisabledScreenMessage");
                }
            }
        }

        #endregion Bluetooth setup

        #region Level Control Discovery

        /// <summary>
        /// Handlers are removed before they are added, so repeated calls never attach one twice and
        /// each event triggers only one rebuild.
        /// </summary>
        private void StartScanningForLevelControls()
        {
            _tlcDeviceProcessService.UnpairedTlcDeviceDetected -= OnUnpairedDeviceDiscovered;
            _tlcDeviceProcessService.UnpairedTlcDeviceDisappeared -= OnUnpairedDeviceDisappeared;
            _tlcDeviceProcessService.UnpairedTlcDeviceDetected += OnUnpairedDeviceDiscovered;
            _tlcDeviceProcessService.UnpairedTlcDeviceDisappeared += OnUnpairedDeviceDisappeared;
            _tlcDeviceProcessService.StartScanningForUnpairedTlcDevices();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run before any scan
        /// has started.
        /// </summary>
        private void StopScanningForLevelControls()
        {
            _tlcDeviceProcessService.UnpairedTlcDeviceDetected -= OnUnpairedDeviceDiscovered;
            _tlcDeviceProcessService.UnpairedTlcDeviceDisappeared -= OnUnpairedDeviceDisappeared;
            _tlcDeviceProcessService.StopScanningForUnpairedTlcDevices();
        }

        private void OnUnpairedDeviceDiscovered(object sender, UnpairedTlcDeviceEventArgs e)
        {
            Mvx.Trace("Device discovered: {0}", e.Device.Name);
            UpdateDiscoveredUnpairedDevices();
        }

        private void OnUnpairedDeviceDisappeared(object sender, UnpairedTlcDeviceEventArgs e)
        {
            Mvx.Trace("Device disappeared: {0}", e.Device.Name);
            UpdateDiscoveredUnpairedDevices();
        }

        /// <summary>
        /// Both events take this path: the event's own device is used only for tracing, and the
        /// list is rebuilt from the service's full current set, so its contents match the service.
        /// </summary>
        private void UpdateDiscoveredUnpairedDevices()
        {
            var mainThreadDispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();
            // The rebuild and the Devices assignment are queued onto the main thread, where the
            // bound view reads them.
            mainThreadDispatcher.RequestMainThreadAction(() =>
            {
                var list = new List<UnpairedDeviceViewItem>();
                var unpairedDevices = _tlcDeviceProcessService.GetUnpairedTlcDevices();
                foreach (var device in unpairedDevices)
                {
                    list.Add(new UnpairedDeviceViewItem(device.Id, device.Name));
                }

                Devices = list;
            });
        }

        #endregion Level Control Discovery
    }

    /// <summary>
    /// Row for one unpaired device; Id and DeviceName feed navigation and DisplayName is shown in
    /// the list.
    /// </summary>
    public class UnpairedDeviceViewItem
    {
        public UnpairedDeviceViewItem(Guid id, string deviceName)
        {
            Id = id;
            var displayName = NMResources.GetString("ScanDevicesDeviceItemNameTemplate");
            // string.Format fills a {0} placeholder in the resource template with the device name;
            // for example, the template "Device {0}" and the name "A1" give "Device A1".
            DisplayName = string.Format(displayName, deviceName);
            DeviceName = deviceName;
        }

        public Guid Id { get; private set; }
        public string DisplayName { get; private set; }
        public string DeviceName { get; private set; }
    }
}
