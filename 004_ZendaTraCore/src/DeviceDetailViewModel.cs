/*
 * Drives a screen for one paired level-control device, identified by the string id that Init
 * stores. Each time the view appears it loads the cached device, builds two list sections (a
 * detail item, and an edit item holding the edit and measurement commands), and sets the in-range
 * flag by looking the id up among the paired devices. Bluetooth state changes start or stop a scan
 * whose detected and disappeared events update the detail item and the in-range flag. That flag
 * drives the error and dimming properties and the edit item's button visibility, while commands
 * let the user reconfigure, re-initialize measurement and refresh from cache, or unpair and close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using MvvmCross.Platform;
using QuasaDex.Misc.Core.Device;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class DeviceDetailViewModel : AbstractBluetoothViewModel
    {
        private readonly IExceptionReportingService _exceptionReportingService;
        private readonly ITlcDeviceProcessService _tlcDeviceProcessService;
        private readonly IBottlesInfoDataService _bottlesInfoDataService;
        private readonly INMAlertService _alertService;
        private readonly ITrackingService _trackingService;

        /// <summary>
        /// Compared as a string with Guid.ToString() of each device, so it only matches the
        /// lowercase hyphenated form.
        /// </summary>
        private string _deviceId;
        private PairedTlcDevice _device;
        /// <summary>
        /// False until Start sets it; read by ShowConnectionError and DimmView and written only
        /// through Start and SetDeviceInRange.
        /// </summary>
        private bool _isDeviceInRange;
        /// <summary>
        /// Paired with the guards in the start and stop methods so the event handlers are attached
        /// at most once and detached only when attached.
        /// </summary>
        private volatile bool _isScanning;

        private IList<MiretoListSectionViewItem<BaseViewItem>> _viewItems;

        private bool _isMeasurementInitializationInProgress;

        public DeviceDetailViewModel(
			IExceptionReportingService exceptionReportingService,
			IBluetoothImplementation bluetoothImplementation,
			INMPermissionService permissionService,
			ITlcDeviceProcessService tlcDeviceProcessService,
            IBottlesInfoDataService bottlesInfoDataService,
            INMAlertService alertService,
            IBleLocationSettingsService bleLocationSettingsService,
            INMDeviceInfoService deviceInfoService,
            ITrackingService trackingService
		) : base(bluetoothImplementation, permissionService, alertService, bleLocationSettingsService, deviceInfoService)
        {
            _exceptionReportingService = exceptionReportingService;
            _tlcDeviceProcessService = tlcDeviceProcessService;
            _bottlesInfoDataService = bottlesInfoDataService;
            _alertService = alertService;
            _trackingService = trackingService;
        }

        /// <summary>
        /// Only stores the id; nothing is loaded until the view appears.
        /// </summary>
        public void Init(Input input)
        {
            _deviceId = input.DeviceId;
        }

        public override void Start()
        {
            base.Start();
            // Set after the base start so the view is neither dimmed nor shown as errored before
            // the first real range check.
            _isDeviceInRange = true;
        }

        public override void OnViewModelWillAppear()
        {
            // The returned task is not awaited; exceptions are handled inside the async method.
            OnViewModelWillAppearAsyncIncludingCallToBase();
        }

        private async Task OnViewModelWillAppearAsyncIncludingCallToBase()
        {
            try
            {
                _device = await _tlcDeviceProcessService.GetCachedTlcDevice(_deviceId);
                // When the cache returns null no items are built and ViewItems keeps its previous
                // value.
                if (_device != null)
                {
                    // Raised only after _device is assigned, because ToolbarTitle reads the device
                    // name.
                    RaisePropertyChanged(() => ToolbarTitle);
                    var deviceDetailViewItem = CreateDeviceDetailViewItem(_device);
                    FillListWithViewItems(deviceDetailViewItem);
                    // Must follow FillListWithViewItems: SetDeviceInRange looks for the edit item
                    // in the second section and skips button updates if it is not there yet.
                    CheckInitialDeviceConnectionStatus();
                }

                // Runs after the device load, and also when no device was found.
                base.OnViewModelWillAppear();
            }
            catch (Exception exc)
            {
                // Errors are only logged under LogTag; the screen is left as it was.
                Mvx.TaggedError(LogTag, "An exception occurred in OnViewModelWillAppearAsyncIncludingCallToBase: " + exc.Message);
            }
        }

        public override void OnViewModelWillDisappear()
        {
            base.OnViewModelWillDisappear();
            if (_isBluetoothAvailable)
            {
                // Stopping is a no-op when no scan is running.
                StopScanningForLevelControls();
            }
        }

        protected override string ViewModelName { get { return "DeviceDetailViewModel"; } }

        public override string ToolbarTitle
        {
            get
            {
                if (_device != null)
                {
                    return _device.Name;
                }

                // Empty until the cached device has been loaded.
                return "";
            }
        }

        public IList<MiretoListSectionViewItem<BaseViewItem>> ViewItems
        {
            get
            {
                return _viewItems;
            }
            set
            {
                _viewItems = value;
                RaisePropertyChanged(() => ViewItems);
            }
        }

        public bool IsMeasurementInitializationInProgress
        {
            get
            {
                return _isMeasurementInitializationInProgress;
            }
            set
            {
                _isMeasurementInitializationInProgress = value;
                RaisePropertyChanged(() => IsMeasurementInitializationInProgress);
            }
        }

        /// <summary>
        /// True only when the Bluetooth state is known and ready but the device is out of range.
        /// </summary>
        public bool ShowConnectionError { get { return !IsBluetoothStateUnknown && IsReadyToScan && !_isDeviceInRange; } }

        /// <summary>
        /// True in every case where ShowConnectionError is true, and also whenever the Bluetooth
        /// state is unknown or not ready to scan.
        /// </summary>
        public bool DimmView { get { return IsBluetoothStateUnknown || !IsReadyToScan || !_isDeviceInRange; } }

        public string InitializeMeasurementLoadingTitle { get { return NMResources.GetString("DeviceDetailInitializeMeasurementLoadingTitle"); } }

        public string InitializeMeasurementLoadingMessage { get { return NMResources.GetString("DeviceDetailInitializeMeasurementLoadingMessage"); } }

        public string ConnectionInfoTitleLabel { get { return NMResources.GetString("DeviceDetailConnectionInfoTitle"); } }

        public string ConnectionInfoMessageLabel { get { return NMResources.GetString("DeviceDetailConnectionInfoMessage"); } }

        private IMvxCommand EditCylinderCommand
        {
            // A new command is created on each get; the list takes it once per fill.
            get
            {
                return new MvxCommand(() =>
                {
                    // Android shows the configuration screen only inside its host activity (as
                    // ScanDevicesViewModel does); the other platforms open the screen itself.
                    if (Mvx.Resolve<INMDeviceInfoService>().Platform != NMPlatform.Droid)
                    {
                        // new Guid throws FormatException when the stored id is not a Guid string;
                        // _device is set here because the command only exists after a non-null
                        // device filled the list.
                        ShowViewModel<ConfigureDeviceViewModel>(new ConfigureDeviceViewModel.Input(new Guid(this._deviceId), this._device.Name, true));
                    }
                    else
                    {
                        ShowViewModel<ConfigureDeviceHostViewModel>(new ConfigureDeviceHostViewModel.Input(new Guid(this._deviceId), this._device.Name, true));
                    }
                });
            }
        }

        private IMvxCommand InitializeMeasurementCommand
        {
            get
            {
                // Order: track, show an info alert and wait for it to be dismissed, show the
                // spinner, initialize measurement on the device, then reload the device from
                // cache.
                return new MvxAsyncCommand(async () =>
                {
                    _trackingService.TrackMeasureInitialize();
                    await _alertService.ShowInfoAlertAsync("", NMResources.GetString("DeviceDetailInitializeMeasurementAlertMessage"), "OK");
                    IsMeasurementInitializationInProgress = true;
                    try
                    {
                        // "D" requires the hyphenated 36-character Guid form; other formats throw
                        // and end in the catch below.
                        await _tlcDeviceProcessService.InitializeMeasurement(Guid.ParseExact(this._deviceId, "D"));
                        // Replaces the detail item with one built from a freshly loaded cached
                        // device.
                        await UpdateDisplayedDeviceInformationWithDataFromCache();
                    }
                    catch (Exception exc)
                    {
                        // The failure is logged and the user told that the sensor could not be
                        // reached; the spinner is closed before the alert.
                        _exceptionReportingService.ReportException(exc, false);
                        IsMeasurementInitializationInProgress = false;
                        await _alertService.ShowInfoAlertAsync(ConnectionInfoTitleLabel, ConnectionInfoMessageLabel, "OK");
                    }
                    finally
                    {
                        // Covers the success path; on failure the flag was already cleared before
                        // the alert, so this only repeats the change notification.
                        IsMeasurementInitializationInProgress = false;
                    }
                });
            }
        }

        public IMvxCommand DeleteDeviceCommand
        {
            get
            {
                // Only a Confirmed result tracks the deletion with the serial number, unpairs by
                // device id and closes this view model; any other result does nothing.
                return new MvxAsyncCommand(async () =>
                {
                    var result = await _alertService.ShowConfirmationAlertAsync(NMResources.GetString("DeviceDetailDeleteDeviceDialogTitle"),
                        NMResources.GetString("DeviceDetailDeleteDeviceDialogMessage"), NMResources.GetString("DeviceDetailButtonDeleteLabel"), NMResources.GetString("CommonCancel"));
                    if (result == NMConfirmationAlertResult.Confirmed)
                    {
                        _trackingService.TrackDeleteLevelControl(_device.SerialNumber);
                        await _tlcDeviceProcessService.UnpairPairedTlcDevice(_device.Id);
                        Close(this);
                    }
                });
            }
        }

        protected override void OnBluetoothStateChanged()
        {
            base.OnBluetoothStateChanged();

            // Scanning follows readiness: ready starts the scan, which is a no-op if one is
            // running; not ready marks the device out of range before stopping.
            if (IsReadyToScan)
            {
                StartScanningForLevelControls();
            }
            else
            {
                SetDeviceInRange(false);
                StopScanningForLevelControls();
            }

            // Raised here as well because IsReadyToScan and the Bluetooth state may have changed
            // even when SetDeviceInRange was not called.
            RaisePropertyChanged(() => ShowConnectionError);
            RaisePropertyChanged(() => DimmView);
        }

        private DeviceDetailViewItem CreateDeviceDetailViewItem(PairedTlcDevice device)
        {
            // The initial value and the no-configuration branch give the same state; only a
            // configured bottle type switches to InRangeWithConfiguration and looks up an image
            // URL. The state is always an InRange value, and out-of-range display comes from the
            // view model's own flags.
            var state = DeviceViewItemState.InRangeWithoutConfiguration;
            var imageURL = "";
            if (device.BottleType == TlcConstants.NoConfigurationBottleType)
            {
                state = DeviceViewItemState.InRangeWithoutConfiguration;
            }
            else
            {
                state = DeviceViewItemState.InRangeWithConfiguration;
                imageURL = _bottlesInfoDataService.GetBottleTypesByBottleType(device.BottleType).ImageURL;
            }

            // Dividing by the float 1000f gives kilograms with fractions kept: 11500 g becomes
            // 11.5 kg.
            var weightInKg = device.GasLevelInGram / 1000f;
            return new DeviceDetailViewItem(
                device.Id.ToString(),
                device.Name,
                device.GasLevelInPercent,
                weightInKg,
                device.BatteryLevel,
                device.LastUpdatedTimeStamp.ToString(),
                state,
                device.MeasurementQuality,
                device.SignalStrength,
                imageURL,
                _bottlesInfoDataService.GetBottleTypeTextByBottleType(device.BottleType)
            );
        }

        /// <summary>
        /// Always builds exactly two sections, and later code relies on that layout: the detail
        /// item at index 0 of the first, the edit item at index 0 of the second.
        /// </summary>
        private void FillListWithViewItems(DeviceDetailViewItem deviceDetailViewItem)
        {
            var viewItems = new List<MiretoListSectionViewItem<BaseViewItem>>();

            var firstSectionViewItem = new MiretoListSectionViewItem<BaseViewItem>
            {
                Header = new BottleTypeHeaderViewItem
                {
                    Title = NMResources.GetString("DeviceDetailCylinderConfigurationTitle")
                },
                Items = new MvxObservableCollection<BaseViewItem>
                {
                    deviceDetailViewItem
                }
            };
            viewItems.Add(firstSectionViewItem);

            var secondSectionViewItem = new MiretoListSectionViewItem<BaseViewItem>
            {
                Header = "",
                Items = new List<BaseViewItem>
                {
                    new DeviceEditViewItem
                    {
                        InitializeMeasurementCommand = InitializeMeasurementCommand,
                        EditCylinderCommand = EditCylinderCommand
                    }
                }
            };
            viewItems.Add(secondSectionViewItem);

            // Assigning through the property raises the ViewItems change so the whole list is
            // rebound.
            ViewItems = viewItems;
        }

        private void CheckInitialDeviceConnectionStatus()
        {
            // The device counts as in range only when its id is among the ones GetPairedTlcDevices
            // returns; otherwise it is marked out of range.
            foreach (var pairedTlcDevice in _tlcDeviceProcessService.GetPairedTlcDevices())
            {
                if (pairedTlcDevice.Id.ToString() == _deviceId)
                {
                    SetDeviceInRange(true);
                    return;
                }
            }

            SetDeviceInRange(false);
        }

        private void StartScanningForLevelControls()
        {
            if (_isScanning)
            {
                return;
            }

            _isScanning = true;
            // Handlers are attached before the scan starts, so events raised as soon as scanning
            // begins reach them.
            _tlcDeviceProcessService.PairedTlcDeviceDetected += OnPairedDeviceDiscovered;
            _tlcDeviceProcessService.PairedTlcDeviceDisappeared += OnPairedDeviceDisappeared;
            _tlcDeviceProcessService.StartScanningForPairedTlcDevices();
        }

        private void StopScanningForLevelControls()
        {
            if (!_isScanning)
            {
                return;
            }

            _isScanning = false;
            // Detached in the same pairs as attached in StartScanningForLevelControls.
            _tlcDeviceProcessService.PairedTlcDeviceDetected -= OnPairedDeviceDiscovered;
            _tlcDeviceProcessService.PairedTlcDeviceDisappeared -= OnPairedDeviceDisappeared;
            _tlcDeviceProcessService.StopScanningForPairedTlcDevices();
        }

        private void OnPairedDeviceDiscovered(object sender, PairedTlcDeviceEventArgs e)
        {
            // Events for other paired devices are ignored.
            var foundDevice = IsDisplayedDevice(e.Device);
            if (!foundDevice)
            {
                return;
            }

            // The event's device becomes the current device, so later range updates use its bottle
            // type.
            _device = e.Device;

            var deviceDetailViewItem = CreateDeviceDetailViewItem(_device);
            // Only the detail element is replaced, so the edit item and its commands stay in
            // place.
            ViewItems[0].Items[0] = deviceDetailViewItem;

            SetDeviceInRange(true);
        }

        private void OnPairedDeviceDisappeared(object sender, PairedTlcDeviceEventArgs e)
        {
            var foundDevice = IsDisplayedDevice(e.Device);
            if (!foundDevice)
            {
                return;
            }

            SetDeviceInRange(false);
        }

        private bool IsDisplayedDevice(PairedTlcDevice device)
        {
            // An ordinal, case-sensitive comparison: an id stored in uppercase never matches
            // Guid.ToString(), which is lowercase.
            return string.Equals(device.Id.ToString(), _deviceId);
        }

        private void SetDeviceInRange(bool isDeviceInRange)
        {
            _isDeviceInRange = isDeviceInRange;
            RaisePropertyChanged(() => ShowConnectionError);
            RaisePropertyChanged(() => DimmView);
            // Lets this run before the list exists: button updates happen only when a second
            // section with at least one item exists and that item is a DeviceEditViewItem.
            if (ViewItems != null && ViewItems.Count > 1 && ViewItems[1].Items != null && ViewItems[1].Items.Any())
            {
                var deviceEditViewItem = ViewItems[1].Items[0] as DeviceEditViewItem;
                if (deviceEditViewItem != null)
                {
                    // In range shows the edit button, plus the measurement button only for a
                    // configured bottle type; out of range hides both.
                    if (isDeviceInRange)
                    {
                        deviceEditViewItem.ShowEditButton = true;
                        if (this._device.BottleType == TlcConstants.NoConfigurationBottleType)
                        {
                            deviceEditViewItem.ShowInitializeMeasurementButton = false;
                        }
                        else
                        {
                            deviceEditViewItem.ShowInitializeMeasurementButton = true;
                        }
                    }
                    else
                    {
                        deviceEditViewItem.ShowEditButton = false;
                        deviceEditViewItem.ShowInitializeMeasurementButton = false;
                    }
                }
            }
        }

        private async Task UpdateDisplayedDeviceInformationWithDataFromCache()
        {
            // A null result makes CreateDeviceDetailViewItem throw, which the measurement
            // command's catch reports and turns into the connection alert.
            _device = await _tlcDeviceProcessService.GetCachedTlcDevice(_deviceId);
            var deviceDetailViewItem = CreateDeviceDetailViewItem(_device);
            ViewItems[0].Items[0] = deviceDetailViewItem;
        }

        /// <summary>
        /// Navigation input for this view model; the parameterless constructor leaves DeviceId
        /// null.
        /// </summary>
        public class Input
        {
            public Input()
            {
            }

            public Input(string deviceId)
            {
                DeviceId = deviceId;
            }

            public string DeviceId { get; private set; }
        }
    }
}
