/*
 * Drives the screen that lists paired level sensors. It builds sectioned list rows from cached
 * devices, then keeps them current from the detected and disappeared events of the device process
 * service. On each appearance it reloads the cache, runs a one-time database update check, and
 * starts scanning if Bluetooth is ready. On disappearance or Bluetooth loss it stops scanning,
 * marks rows out of range and cancels any running refresh. A manual refresh pauses scanning, asks
 * each in-range configured sensor for a measurement in turn and feeds each result back through the
 * same add-or-update path the scan events use, while devices still lacking a serial number or
 * system id are queued and fetched one at a time on a background task behind a loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Data.Core.UserPreferences;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Misc.Core.Device;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class PairedDevicesViewModel : AbstractBluetoothViewModel
    {
        /// <summary>
        /// Cap on rows in the sensor section: with 3 rows the scan command opens the scan screen,
        /// and with 4 it shows the devices-full alert instead.
        /// </summary>
        private const int MaxNumberOfPairedDevices = 4;
        /// <summary>
        /// Extra attempts allowed when the database update returns TaskCancelled; the counter
        /// starts at 0 in the constructor and is only ever incremented, so the retries are shared
        /// by all appearances of this instance.
        /// </summary>
        private const int MaxNumberOfTriesToUpdateDB = 3;
        private readonly ITlcDeviceProcessService _tlcDeviceProcessService;
        private readonly INMAlertService _alertService;
        private readonly IDatabaseUpdateService _databaseUpdateService;
        private readonly INMUserPreferencesService _userPreferencesService;
        private readonly ITrackingService _trackingService;

        /// <summary>
        /// Ids of devices whose serial number or system id is still empty, waiting for the
        /// background fetch; guarded by _idsForPendingDevicesWithoutSerialNumberLock, and being a
        /// set it holds a device reported several times only once.
        /// </summary>
        private ISet<Guid> _idsForPendingDevicesWithoutSerialNumber = new HashSet<Guid>();
        /// <summary>
        /// True while this view model is subscribed to the scan events; volatile so a read on any
        /// thread sees the latest write.
        /// </summary>
        private volatile bool _isScanning;
        /// <summary>
        /// Source of the token for the refresh pass in progress; null when no pass runs, and
        /// cancelled on disappearance or when Bluetooth stops being ready.
        /// </summary>
        private CancellationTokenSource _triggerMeasurementTokenSource;
        /// <summary>
        /// While true, ItemSelectedCommand's CanExecute returns false; set when an info screen is
        /// opened and cleared in the finally block of each appearance.
        /// </summary>
        private bool _shouldPreventExecutionOfItemSelection;
        /// <summary>
        /// Counts TaskCancelled retries of the database update, compared against
        /// MaxNumberOfTriesToUpdateDB.
        /// </summary>
        private int _numberOfTriesToUpdateDB;

        private readonly object _idsForPendingDevicesWithoutSerialNumberLock = new object();
        /// <summary>
        /// True while the background serial-number loop runs, so a second call returns instead of
        /// starting a parallel loop; read and written only under
        /// _isGettingSerialNumberForDeviceLock.
        /// </summary>
        private bool _isGettingSerialNumberForDevice;
        private readonly object _isGettingSerialNumberForDeviceLock = new object();

        /// <summary>
        /// The alert service goes to the base class and is also kept here for this class's own
        /// alerts.
        /// </summary>
        public PairedDevicesViewModel(IBluetoothImplementation bluetoothImplementation,
            INMPermissionService permissionService, ITlcDeviceProcessService tlcDeviceProcessService,
            INMAlertService alertService, IDatabaseUpdateService databaseUpdateService,
            INMUserPreferencesService userPreferencesService, IBleLocationSettingsService bleLocationSettingsService,
            INMDeviceInfoService deviceInfoService, ITrackingService trackingService)
            : base(bluetoothImplementation, permissionService, alertService, bleLocationSettingsService,
                deviceInfoService)
        {
            _tlcDeviceProcessService = tlcDeviceProcessService;
            _alertService = alertService;
            _databaseUpdateService = databaseUpdateService;
            _userPreferencesService = userPreferencesService;
            _trackingService = trackingService;
            _numberOfTriesToUpdateDB = 0;
        }

        /// <summary>
        /// Returns at once: the async work runs without being awaited, so its own try/catch is what
        /// logs any exception from it.
        /// </summary>
        public override void OnViewModelWillAppear()
        {
            OnViewModelWillAppearAsyncIncludingCallToBase();
        }

        /// <summary>
        /// Order matters: the cached list exists before the base appearance logic runs, the
        /// database check finishes before scanning starts, and the finally block re-enables item
        /// selection even when a step throws.
        /// </summary>
        private async Task OnViewModelWillAppearAsyncIncludingCallToBase()
        {
            try
            {
                await InitializeDevicesListFromCache();
                base.OnViewModelWillAppear();

                await UpdateDatabaseIfNecessary();

                StartScanningForLevelControlsIfPossible();
            }
            catch (Exception e)
            {
                Mvx.TaggedError(LogTag, $"An exception occurred in OnViewModelWillAppearAsyncIncludingCallToBase: {e.Message}");
            }
            finally
            {
                EnableExecutionOfItemSelectedCommandInWillAppear();
            }
        }

        /// <summary>
        /// Runs only while the preference checked_for_database_updates is false, and sets it after
        /// any result, so later appearances skip the check. A TaskCancelled result calls this
        /// method again. For example, four cancellations in a row take the counter 0→1→2→3, and the
        /// fourth call sees 3 and stops, so at most four attempts are made.
        /// </summary>
        private async Task UpdateDatabaseIfNecessary()
        {
            if (_userPreferencesService.GetBool("checked_for_database_updates") == false)
            {
                ShowLoadingIndicatorWithTitleAndMessage(
                    NMResources.GetString("PairedDevicesDatabaseUpdateInProgressTitle"),
                    NMResources.GetString("PairedDevicesDatabaseUpdateInProgressMessage"));

                var updateResult = await _databaseUpdateService.TryUpdateDatabaseIfUpdateAvailable();

                if (Mvx.Resolve<INMDeviceInfoService>().Platform == NMPlatform.Droid)
                {
                    await Task.Delay(300); // Allows UI to update at least once
                }

                // Hidden before the result alert, so the indicator and the alert are never both on
                // screen.
                HideLoadingIndicator();

                switch (updateResult)
                {
                    case DatabaseUpdateResult.UpdateInstalled:
                        _alertService.ShowInfoAlert(NMResources.GetString("PairedDevicesDatabaseUpdateInstalledTitle"),
                            NMResources.GetString("PairedDevicesDatabaseUpdateInstalledMessage"), "OK");
                        break;

                    case DatabaseUpdateResult.UpdateFailed:
                        _alertService.ShowInfoAlert(NMResources.GetString("PairedDevicesDatabaseUpdateFailedTitle"),
                            NMResources.GetString("PairedDevicesDatabaseUpdateFailedMessage"), "OK");
                        break;

                    case DatabaseUpdateResult.UnkownError:
                        _alertService.ShowInfoAlert(
                            NMResources.GetString("PairedDevicesDatabaseUpdateUnknownErrorTitle"),
                            NMResources.GetString("PairedDevicesDatabaseUpdateUnknownErrorMessage"), "OK");
                        break;

                    // A cancelled update shows no alert; it is retried, and once the retries are
                    // used up it ends silently.
                    case DatabaseUpdateResult.TaskCancelled:
                        if (_numberOfTriesToUpdateDB < MaxNumberOfTriesToUpdateDB)
                        {
                            _numberOfTriesToUpdateDB++;
                            await UpdateDatabaseIfNecessary();
                        }
                        break;
                }

                // Written for every result, failures included, so a failed update is not tried
                // again on a later appearance; nested retry calls each write it too.
                _userPreferencesService.PutBool("checked_for_database_updates", true);
            }
        }

        /// <summary>
        /// The scan stop is skipped when Bluetooth was unavailable, and it also returns early if no
        /// scan was running. A running refresh is cancelled and the refresh spinner is cleared.
        /// </summary>
        public override void OnViewModelWillDisappear()
        {
            base.OnViewModelWillDisappear();

            if (_isBluetoothAvailable)
            {
                StopScanningForLevelControls();
            }

            // The refresh pass checks this token once its loop ends and then leaves scanning
            // stopped.
            _triggerMeasurementTokenSource?.Cancel();

            IsRefreshingDevices = false;
        }

        protected override string ViewModelName => "PairedDevicesViewModel";

        public string EmptyScreenTitleLabel => NMResources.GetString("PairedDevicesEmptyScreenTitle");
        /// <summary>
        /// Read through LanleTra rather than NMResources, unlike the other labels here.
        /// </summary>
        public string EmptyScreenMessageLabel => LanleTra.GetString("PairedDevicesEmptyScreenMessage");
        public override string ToolbarTitle => NMResources.GetString("PairedDevicesToolbarTitle");
        public string NoConfigurationLabel => NMResources.GetString("PairedDevicesNoConfigurationLabel");

        private string _progressIndicatorTitle;

        public string ProgressIndicatorTitle
        {
            get { return _progressIndicatorTitle; }
            set { _progressIndicatorTitle = value; RaisePropertyChanged("ProgressIndicatorTitle"); }
        }

        private string _progressIndicatorMessage;

        public string ProgressIndicatorMessage
        {
            get { return _progressIndicatorMessage; }
            set { _progressIndicatorMessage = value; RaisePropertyChanged("ProgressIndicatorMessage"); }
        }

        private IList<MiretoListSectionViewItem<BaseViewItem>> _viewItems;

        public IList<MiretoListSectionViewItem<BaseViewItem>> ViewItems
        {
            get { return _viewItems; }
            set
            {
                _viewItems = value;
                RaisePropertyChanged("ViewItems");
                // IsDevicesListEmpty is derived from ViewItems, so its change is raised with every
                // assignment.
                RaisePropertyChanged(() => IsDevicesListEmpty);
            }
        }

        /// <summary>
        /// Sensor rows are the items of the first section, and the result is null when there are no
        /// sections. With no sensors on Android, the first section is the empty-state section
        /// instead, which is why callers look for DeviceViewItem rows rather than trusting Count.
        /// </summary>
        private IList<BaseViewItem> PairedDevicesViewItems
        {
            get
            {
                if (ViewItems == null || ViewItems.Any() == false)
                {
                    return null;
                }
                return ViewItems[0].Items;
            }
        }

        /// <summary>
        /// Looks only at the first section: true when there are no sections or when that section
        /// has no rows.
        /// </summary>
        public bool IsDevicesListEmpty
        {
            get
            {
                if (ViewItems.Any() == false)
                {
                    return true;
                }
                return ViewItems[0].Items.Any() == false;
            }
        }

        private bool _isRefreshingDevices;

        public bool IsRefreshingDevices
        {
            get { return _isRefreshingDevices; }
            set { _isRefreshingDevices = value; RaisePropertyChanged("IsRefreshingDevices"); }
        }

        private bool _showLoadingIndicator;

        public bool ShowLoadingIndicator
        {
            get { return _showLoadingIndicator; }
            set { _showLoadingIndicator = value; RaisePropertyChanged("ShowLoadingIndicator"); }
        }

        /// <summary>
        /// Opens the scan screen when there is no list or fewer than MaxNumberOfPairedDevices rows
        /// in the first section; otherwise it awaits the devices-full alert. The count covers every
        /// row of that section, not only sensor rows.
        /// </summary>
        public IMvxCommand ShowScanDevicesViewCommand => new MvxAsyncCommand(async () =>
        {
            if (PairedDevicesViewItems == null || PairedDevicesViewItems.Count < MaxNumberOfPairedDevices)
            {
                ShowViewModel<ScanDevicesViewModel>();
            }
            else
            {
                await _alertService.ShowInfoAlertAsync(NMResources.GetString("PairedDevicesDevicesFullAlertTitle"), NMResources.GetString("PairedDevicesDevicesFullAlertMessage"), "OK");
            }
        });

        /// <summary>
        /// A sensor row opens the device details for its id. An info row does nothing while a
        /// refresh runs; otherwise it blocks further selection until this screen appears again,
        /// then opens its screen. Any other row type, such as the title row, falls through with no
        /// action.
        /// </summary>
        public IMvxCommand ItemSelectedCommand => new MvxCommand<BaseViewItem>(viewItem =>
        {
            var deviceViewItem = viewItem as DeviceViewItem;
            if (deviceViewItem != null)
            {
                ShowViewModel<DeviceDetailViewModel>(new DeviceDetailViewModel.Input(deviceViewItem.Id));
                return;
            }

            var infoViewItem = viewItem as InfoViewItem;
            if (infoViewItem != null)
            {
                if (IsRefreshingDevices)
                    return;

                switch (infoViewItem.InfoTypesValue)
                {
                    case InfoViewItem.InfoType.Instructions:
                    case InfoViewItem.InfoType.PrivacyPolicy:
                        DisableExecutionOfItemSelectedCommandUntilNextWillAppear();
                        ShowViewModel<InfoViewModel>(new InfoViewModel.Input(infoViewItem.InfoTypesValue));
                        break;
                    case InfoViewItem.InfoType.AboutApp:
                        DisableExecutionOfItemSelectedCommandUntilNextWillAppear();
                        ShowViewModel<AboutThisAppViewModel>();
                        break;
                    case InfoViewItem.InfoType.Hotline:
                        DisableExecutionOfItemSelectedCommandUntilNextWillAppear();
                        ShowViewModel<HotlineSelectCountryViewModel>();
                        break;
                }
            }
        },
        _ => !_shouldPreventExecutionOfItemSelection);

        /// <summary>
        /// Records the refresh with the tracking service before starting the measurement pass.
        /// </summary>
        public IMvxCommand TriggerMeasurementCommand => new MvxAsyncCommand(async () =>
        {
            _trackingService.TrackMeasureRefresh();
            await TriggerMeasurementOnAllDevicesInRange();
        });

        /// <summary>
        /// When Bluetooth becomes ready, scanning resumes. Otherwise every sensor row is marked out
        /// of range with no signal, and a running refresh is cancelled and its spinner cleared.
        /// </summary>
        protected override void OnBluetoothStateChanged()
        {
            base.OnBluetoothStateChanged();

            if (IsReadyToScan)
            {
                StartScanningForLevelControls();
            }
            else
            {
                StopScanningForLevelControls();
                DisableAllPairedDevices();
                _triggerMeasurementTokenSource?.Cancel();
                IsRefreshingDevices = false;
            }
        }

        private async Task InitializeDevicesListFromCache()
        {
            var deviceViewItems = await LoadDevicesFromCache();
            InitializeListWithViewItems(deviceViewItems);
        }

        private async Task<IList<BaseViewItem>> LoadDevicesFromCache()
        {
            var cachedPairedTlcDevices = await _tlcDeviceProcessService.GetAllCachedTlcDevices();
            // Cached devices become out-of-range rows, because no scan has seen them yet; scan
            // events later replace them with in-range rows.
            return CreateDeviceViewItems(cachedPairedTlcDevices, cached: true);
        }

        /// <summary>
        /// Builds the whole section list and assigns it once, so bindings see a single ViewItems
        /// change. With sensors, section 0 holds them and the next section holds one title row. On
        /// Android, an empty list gets an empty-state section, and every list ends with a four-row
        /// info section. On any other platform with no sensors, the result has no sections at all.
        /// </summary>
        private void InitializeListWithViewItems(IList<BaseViewItem> deviceViewItems)
        {
            IList<MiretoListSectionViewItem<BaseViewItem>> listViewItems = new List<MiretoListSectionViewItem<BaseViewItem>>();

            // The sensor section must be added first, because PairedDevicesViewItems and the
            // refresh pass read section 0.
            if (deviceViewItems.Any())
            {
                // Add header for Paired Devices Section
                var pairedDevicesSectionHeader = new MiretoListSectionViewItem<BaseViewItem>
                {
                    Header = "",
                    Items = deviceViewItems
                };
                listViewItems.Add(pairedDevicesSectionHeader);

                // Add header for Information Section

                var infoSectionHeader = new MiretoListSectionViewItem<BaseViewItem>
                {
                    Header = "",
                    Items = new List<BaseViewItem>()
                };
                // The title row shows the same text as the empty-screen message label.
                infoSectionHeader.Items.Add(new AddNewDeviceTitleViewItem {Title = EmptyScreenMessageLabel});

                listViewItems.Add(infoSectionHeader);
            }

            // Display devices information only on Android
            if (Mvx.Resolve<INMDeviceInfoService>().Platform == NMPlatform.Droid)
            {
                // Add header for Empty Level Controls Section
                if (!deviceViewItems.Any())
                {
                    var emptyDevicesSectionHeader = new MiretoListSectionViewItem<BaseViewItem>
                    {
                        Header = "",
                        Items = new List<BaseViewItem>()
                    };

                    emptyDevicesSectionHeader.Items.Add(new EmptyLevelControlsViewItem(EmptyScreenTitleLabel,
                        EmptyScreenMessageLabel));
                    listViewItems.Add(emptyDevicesSectionHeader);
                }

                // Add header for Information Section

                var infoSectionHeader = new MiretoListSectionViewItem<BaseViewItem>
                {
                    Header = "",
                    Items = new List<BaseViewItem>()
                };
                infoSectionHeader.Items.Add(new InfoViewItem(NMResources.GetString("NavigationDrawerItemInstructions"), InfoViewItem.InfoType.Instructions));
                infoSectionHeader.Items.Add(new InfoViewItem(NMResources.GetString("NavigationDrawerItemHotline"), InfoViewItem.InfoType.Hotline));
                infoSectionHeader.Items.Add(new InfoViewItem(NMResources.GetString("NavigationDrawerItemPrivacyPolicy"), InfoViewItem.InfoType.PrivacyPolicy));
                infoSectionHeader.Items.Add(new InfoViewItem(NMResources.GetString("NavigationDrawerItemAboutThisApp"), InfoViewItem.InfoType.AboutApp));
                listViewItems.Add(infoSectionHeader);
            }

            ViewItems = listViewItems;
        }

        /// <summary>
        /// Rows go into an MvxObservableCollection, so later Add calls and index writes on section
        /// 0 notify the list view without rebuilding ViewItems.
        /// </summary>
        private IList<BaseViewItem> CreateDeviceViewItems(IList<PairedTlcDevice> pairedTlcDevices, bool cached)
        {
            IList<BaseViewItem> viewItems = new MvxObservableCollection<BaseViewItem>();
            foreach (var pairedTlcDevice in pairedTlcDevices)
            {
                viewItems.Add(CreateDeviceViewItem(pairedTlcDevice, cached));
            }
            return viewItems;
        }

        /// <summary>
        /// Chooses one of four states. A device whose BottleType equals NoConfigurationBottleType
        /// is "without configuration". A cached device is out of range, while a scan or measurement
        /// result is in range. Grams become kilograms, e.g. 11500 g gives 11.5 kg. A missing
        /// timestamp gives an empty string; otherwise the time is converted to local time and
        /// formatted with the default ToString.
        /// </summary>
        private BaseViewItem CreateDeviceViewItem(PairedTlcDevice device, bool cached)
        {
            DeviceViewItemState state;
            if (device.BottleType == TlcConstants.NoConfigurationBottleType)
            {
                state = cached ? DeviceViewItemState.OutOfRangeWithoutConfiguration : DeviceViewItemState.InRangeWithoutConfiguration;
            }
            else
            {
                state = cached ? DeviceViewItemState.OutOfRangeWithConfiguration : DeviceViewItemState.InRangeWithConfiguration;
            }

            var gasLevelInKg = device.GasLevelInGram / 1000.0f;

            var formattedLastUpdateTimeStamp = "";
            if (device.LastUpdatedTimeStamp != null)
            {
                var deviceLastUpdatedTimeStamp = device.LastUpdatedTimeStamp.Value.ToLocalTime();
                formattedLastUpdateTimeStamp = deviceLastUpdatedTimeStamp.ToString();
            }

            return new DeviceViewItem(device.Id.ToString(), device.Name, device.GasLevelInPercent, gasLevelInKg, device.BatteryLevel, formattedLastUpdateTimeStamp, state, device.MeasurementQuality, device.SignalStrength);
        }

        private void StartScanningForLevelControlsIfPossible()
        {
            if (IsReadyToScan)
            {
                StartScanningForLevelControls();
            }
        }

        /// <summary>
        /// The _isScanning guard keeps the handlers subscribed at most once, so repeated starts
        /// never deliver each event twice; StopScanningForLevelControls removes exactly this
        /// subscription.
        /// </summary>
        private void StartScanningForLevelControls()
        {
            if (_isScanning)
            {
                return;
            }
            _isScanning = true;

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

            _tlcDeviceProcessService.PairedTlcDeviceDetected -= OnPairedDeviceDiscovered;
            _tlcDeviceProcessService.PairedTlcDeviceDisappeared -= OnPairedDeviceDisappeared;
            _tlcDeviceProcessService.StopScanningForPairedTlcDevices();
        }

        private void OnPairedDeviceDiscovered(object sender, PairedTlcDeviceEventArgs e)
        {
            AddOrUpdateDiscoveredPairedDevice(e.Device);
        }

        private void OnPairedDeviceDisappeared(object sender, PairedTlcDeviceEventArgs e)
        {
            DisablePairedDevice(e.Device);
        }

        /// <summary>
        /// Looks for the row whose Id equals the device Guid's string form and replaces it with a
        /// fresh in-range row; otherwise it appends a row. A low-battery alert appears only on the
        /// change into low: an existing row already at BatteryLevel.Low gives no second alert,
        /// while a new device at or below the limit always alerts.
        /// </summary>
        private void AddOrUpdateDiscoveredPairedDevice(PairedTlcDevice device)
        {
            var updated = false;
            var index = 0;
            // When the list has no sensor rows yet, updated stays false and the list is built
            // anew below with this sensor.
            if (PairedDevicesViewItems != null)
            {
                for (index = 0; index < PairedDevicesViewItems.Count; index++)
                {
                    var deviceViewItem = PairedDevicesViewItems[index] as DeviceViewItem;
                    if (deviceViewItem != null)
                    {
                        if (deviceViewItem.Id == device.Id.ToString())
                        {
                            updated = true;
                            break;
                        }
                    }
                }
            }

            bool showBatteryAlert = false;

            if (updated)
            {
                // The stored row's level is read before the row is replaced, so the comparison is
                // between the old and the new reading.
                if ((((DeviceViewItem) PairedDevicesViewItems[index]).BatteryLevel != BatteryLevel.Low) &&
                    (device.BatteryLevel <= TlcConstants.BatteryLevelLowLimit))
                {
                    showBatteryAlert = true;
                }

                // If a paired Device already exists in the list, update it
                PairedDevicesViewItems[index] = CreateDeviceViewItem(device, cached: false);
            }
            else
            {
                if (device.BatteryLevel <= TlcConstants.BatteryLevelLowLimit)
                {
                    showBatteryAlert = true;
                }

                // Otherwise, we add it; the first sensor gets the list's sensor section, which
                // the empty list lacks.
                if (PairedDevicesViewItems == null || !PairedDevicesViewItems.OfType<DeviceViewItem>().Any())
                {
                    // Rebuilding here matters: on Android with no sensors, section 0 is the
                    // empty-state section, and on other platforms there is no section to add to.
                    InitializeListWithViewItems(CreateDeviceViewItems(new List<PairedTlcDevice> { device }, cached: false));
                }
                else
                {
                    PairedDevicesViewItems.Add(CreateDeviceViewItem(device, cached: false));
                }
            }

            if (showBatteryAlert)
            {
                var alertMessage = string.Format(NMResources.GetString("PairedDevicesBatteryLevelLowAlertMessage"), device.Name);
                _alertService.ShowInfoAlert(NMResources.GetString("PairedDevicesBatteryLevelLowAlertTitle"), alertMessage, "OK");
            }

            // Runs on every report, so a device that still lacks its serial number or system id is
            // queued again each time it is seen.
            GetSerialNumberAndSystemIdAndStoreLocallyIfNecessary(device);
        }

        /// <summary>
        /// Matches by id string and downgrades only that row; a device with no matching row is
        /// ignored.
        /// </summary>
        private void DisablePairedDevice(PairedTlcDevice device)
        {
            if (PairedDevicesViewItems != null)
            {
                for (var index = 0; index < PairedDevicesViewItems.Count; index++)
                {
                    var deviceViewItem = PairedDevicesViewItems[index] as DeviceViewItem;
                    if (deviceViewItem != null)
                    {
                        if (deviceViewItem.Id == device.Id.ToString())
                        {
                            DisablePairedDevice(deviceViewItem);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the in-range states move to their out-of-range counterparts, so rows already out of
        /// range keep their state, but every row is set to NoSignal. The row is changed in place
        /// rather than replaced.
        /// </summary>
        private void DisablePairedDevice(DeviceViewItem deviceViewItem)
        {
            switch (deviceViewItem.State)
            {
                case DeviceViewItemState.InRangeWithConfiguration:
                    deviceViewItem.State = DeviceViewItemState.OutOfRangeWithConfiguration;
                    break;
                case DeviceViewItemState.InRangeWithoutConfiguration:
                    deviceViewItem.State = DeviceViewItemState.OutOfRangeWithoutConfiguration;
                    break;
            }
            deviceViewItem.SignalStrength = SignalStrength.NoSignal;
        }

        private void DisableAllPairedDevices()
        {
            if (PairedDevicesViewItems != null)
            {
                foreach (var deviceViewItem in PairedDevicesViewItems.OfType<DeviceViewItem>())
                {
                    {
                        DisablePairedDevice(deviceViewItem);
                    }
                }
            }
        }

        /// <summary>
        /// Measures in-range, configured rows one after another with scanning paused. After each
        /// measurement, the cached record is read again and given the row's last signal strength,
        /// replacing the record's own value. It is then passed through
        /// AddOrUpdateDiscoveredPairedDevice, which replaces the row at the same index. An
        /// NMException skips that device; an OperationCanceledException ends the pass.
        /// </summary>
        private async Task TriggerMeasurementOnAllDevicesInRange()
        {
            _triggerMeasurementTokenSource = new CancellationTokenSource();
            var triggerMeasurementCancellationToken = _triggerMeasurementTokenSource.Token;

            // Calls the service directly, so _isScanning stays true and the event handlers stay
            // subscribed; StartScanningForLevelControls would return early here, which is why the
            // restart below also goes straight to the service.
            _tlcDeviceProcessService.StopScanningForPairedTlcDevices();
            IsRefreshingDevices = true;

            var isCanceled = false;

            if (PairedDevicesViewItems != null)
            {
                // An indexed loop is used because the collection's items are replaced during the
                // pass; replacing an item at an existing index keeps Count and order unchanged,
                // whereas a foreach over an observable collection throws when it is modified.
                for (var i = 0; i < PairedDevicesViewItems.Count; i++)
                {
                    var baseViewItem = PairedDevicesViewItems[i];

                    var deviceViewItem = baseViewItem as DeviceViewItem;
                    if (deviceViewItem != null)
                    {
                        if (deviceViewItem.State == DeviceViewItemState.InRangeWithConfiguration)
                        {
                            try
                            {
                                // Row ids come from Guid.ToString(), which produces the hyphenated
                                // D format that ParseExact expects.
                                await _tlcDeviceProcessService.TriggerMeasurement(Guid.ParseExact(deviceViewItem.Id, "D"), triggerMeasurementCancellationToken);
                                var updatedDevice = await _tlcDeviceProcessService.GetCachedTlcDevice(deviceViewItem.Id);
                                updatedDevice.SignalStrength = deviceViewItem.SignalStrength;
                                AddOrUpdateDiscoveredPairedDevice(updatedDevice);
                            }
                            catch (NMException)
                            {
                            }
                            catch (OperationCanceledException)
                            {
                                isCanceled = true;
                                break;
                            }
                        }
                    }
                }
            }

            IsRefreshingDevices = false;
            _triggerMeasurementTokenSource = null;
            // A cancellation after the last measurement finished also leaves scanning stopped.
            if (!isCanceled && !triggerMeasurementCancellationToken.IsCancellationRequested)
            {
                _tlcDeviceProcessService.StartScanningForPairedTlcDevices();
            }
        }

        /// <summary>
        /// Sets the flag read by ItemSelectedCommand's CanExecute;
        /// EnableExecutionOfItemSelectedCommandInWillAppear clears it in the appearance finally
        /// block.
        /// </summary>
        private void DisableExecutionOfItemSelectedCommandUntilNextWillAppear()
        {
            _shouldPreventExecutionOfItemSelection = true;
            ItemSelectedCommand.RaiseCanExecuteChanged();
        }

        private void EnableExecutionOfItemSelectedCommandInWillAppear()
        {
            _shouldPreventExecutionOfItemSelection = false;
            ItemSelectedCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Only devices with an empty serial number or system id are queued. The processor is
        /// started each time, since it returns at once when the set is empty or a loop is already
        /// running.
        /// </summary>
        private void GetSerialNumberAndSystemIdAndStoreLocallyIfNecessary(PairedTlcDevice pairedTlcDevice)
        {
            if (string.IsNullOrEmpty(pairedTlcDevice.SerialNumber) || string.IsNullOrEmpty(pairedTlcDevice.SystemId))
            {
                lock (_idsForPendingDevicesWithoutSerialNumberLock)
                {
                    _idsForPendingDevicesWithoutSerialNumber.Add(pairedTlcDevice.Id);
                }

                ProcessPendingDevicesWithoutSerialNumberOrSystemId();
            }
        }

        /// <summary>
        /// Works on a thread-pool task with two locks: one guards the pending-id set, the other
        /// ensures that only one loop drains it at a time. The loop takes one id and fetches and
        /// stores that device's serial number and system id; an NMException just moves on. It
        /// repeats until the set is empty, then hides the indicator, clears the running flag and
        /// calls itself again.
        /// </summary>
        private void ProcessPendingDevicesWithoutSerialNumberOrSystemId()
        {
            Task.Run(async () =>
            {
                lock (_idsForPendingDevicesWithoutSerialNumberLock)
                {
                    if (_idsForPendingDevicesWithoutSerialNumber.Count == 0)
                    {
                        return;
                    }
                }

                // The check and the set happen under one lock, so two concurrent calls cannot both
                // start a loop.
                lock (_isGettingSerialNumberForDeviceLock)
                {
                    if (_isGettingSerialNumberForDevice)
                    {
                        return;
                    }

                    _isGettingSerialNumberForDevice = true;
                }

                // The serial-number loop and the database update share these indicator properties,
                // so whichever shows last sets the visible texts.
                ShowLoadingIndicatorWithTitleAndMessage(
                    NMResources.GetString("PairedDevicesSerialNumberUpdateInProgressTitle"),
                    NMResources.GetString("PairedDevicesSerialNumberUpdateInProgressMessage"));

                Guid? nextId;
                lock (_idsForPendingDevicesWithoutSerialNumberLock)
                {
                    // The set is not empty here: the check above found items, and ids are removed
                    // only inside this loop, which only one task runs at a time.
                    nextId = _idsForPendingDevicesWithoutSerialNumber.ElementAt(0);
                }

                while (nextId.HasValue)
                {
                    try
                    {
                        await _tlcDeviceProcessService.GetSerialNumberAndSystemIdAndStoreLocally(nextId.Value);
                    }
                    catch (NMException)
                    {
                    }

                    lock (_idsForPendingDevicesWithoutSerialNumberLock)
                    {
                        // Removing the processed id here also drops a new report of that device
                        // that arrived during its fetch. Each following id is removed as soon as
                        // it is picked, before its fetch.
                        _idsForPendingDevicesWithoutSerialNumber.Remove(nextId.Value);
                        nextId = null;
                        if (_idsForPendingDevicesWithoutSerialNumber.Count > 0)
                        {
                            nextId =_idsForPendingDevicesWithoutSerialNumber.ElementAt(0);
                            _idsForPendingDevicesWithoutSerialNumber.Remove(nextId.Value);
                        }
                    }
                }

                HideLoadingIndicator();

                lock (_isGettingSerialNumberForDeviceLock)
                {
                    _isGettingSerialNumberForDevice = false;
                }

                // An id queued while this loop was ending found it still running; it is taken now.
                ProcessPendingDevicesWithoutSerialNumberOrSystemId();
            });
        }

        /// <summary>
        /// The texts are set before the flag, so the view already has them when the indicator
        /// appears.
        /// </summary>
        private void ShowLoadingIndicatorWithTitleAndMessage(string title, string message)
        {
            ProgressIndicatorTitle = title;
            ProgressIndicatorMessage = message;
            ShowLoadingIndicator = true;
        }

        /// <summary>
        /// Leaves the title and message as they were; the next show overwrites them.
        /// </summary>
        private void HideLoadingIndicator()
        {
            ShowLoadingIndicator = false;
        }
    }
}
