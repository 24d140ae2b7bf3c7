/*
 * Builds the about screen's sectioned list: a usage-statistics switch, a row with the app and
 * bottle-database versions, and, when cached level-control devices exist, one row per device under
 * a titled header. Start launches the asynchronous build without awaiting it, so ViewItems stays
 * null until the build finishes and is then replaced in one assignment that raises a property
 * change. The statistics switch reads and writes the analytics setting through
 * IsSendUsageStatisticsOn and reports each toggle to the tracking service. ShowDeviceIdCommand
 * fetches the device id on demand and shows it in an info alert.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using QuasaDex.Resources.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Misc.Core.App;

namespace ZendaTra.Core
{
    public class AboutThisAppViewModel : AbstractBrirorenBaseViewModel
    {
        private readonly ITlcDeviceProcessService _tlcDeviceProcessService;

        private readonly IBottlesInfoDataService _bottlesInfoDataService;

        private readonly INMAppInfoService _appInfoService;

        private readonly IUserDataAnalyticsService _userDataAnalyticsService;

        private readonly ITrackingService _trackingService;

        private readonly INMAlertService _alertService;

        private readonly ITrackingDataService _trackingDataService;

        /// <summary>
        /// Backing field for ViewItems; only InitializeListWithViewItems assigns it, at the very
        /// end of a successful build.
        /// </summary>
        private IList<MiretoListSectionViewItem<BaseViewItem>> _viewItems;

        public AboutThisAppViewModel(ITlcDeviceProcessService tlcDeviceProcessService,
                                     IBottlesInfoDataService bottlesInfoDataService,
                                     INMAppInfoService appInfoService,
                                     IUserDataAnalyticsService userDataAnalyticsService,
                                     ITrackingService trackingService,
                                     INMAlertService alertService,
                                     ITrackingDataService trackingDataService)
        {
            _tlcDeviceProcessService = tlcDeviceProcessService;
            _bottlesInfoDataService = bottlesInfoDataService;
            _appInfoService = appInfoService;
            _userDataAnalyticsService = userDataAnalyticsService;
            _trackingService = trackingService;
            _alertService = alertService;
            _trackingDataService = trackingDataService;
        }

        public override void Start()
        {
            base.Start();

            // Not awaited, so Start returns immediately; failures are caught and logged inside
            // StartAsync and are not passed on.
            StartAsync();
        }

        private async Task StartAsync()
        {
            try
            {
                await InitializeListWithViewItems();
            }
            catch (Exception e)
            {
                // Only the message is logged; ViewItems keeps its previous value, null on the
                // first start, because the assignment comes last in the build.
                Mvx.TaggedWarning(MvxTraceTag, "An exception occurred in AboutThisAppViewModel.StartAsync(): " + e.Message);
            }
        }

        private async Task InitializeListWithViewItems()
        {
            // Sections collect in this local list and are published through ViewItems only once
            // all of them exist, so bindings never see a partial list.
            IList<MiretoListSectionViewItem<BaseViewItem>> viewItems = new List<MiretoListSectionViewItem<BaseViewItem>>();

            // IsOn is read once from the stored setting while the item is built; the toggle
            // command changes the stored setting through the view model property, not the item's
            // own IsOn.
            List<BaseViewItem> sendUsageStatisticsViewItems = new List<BaseViewItem>
            {
                new SwitchControlViewItem
                {
                    Title = NMResources.GetString("AboutThisAppSendUsageStatisticsTitle"),
                    IsOn = IsSendUsageStatisticsOn,
                    SwitchToggleCommand = new MvxCommand(() =>
                    {
                        // Reads the stored value, negates it and writes it back; for example,
                        // stored true becomes false, and false is then passed to the tracking
                        // service.
                        IsSendUsageStatisticsOn = !IsSendUsageStatisticsOn;
                        _trackingService.TrackTrackingStatistics(IsSendUsageStatisticsOn);
                    })
                }
            };
            // This header's title is empty, unlike the devices section, which gets a localized
            // heading.
            MiretoListSectionViewItem<BaseViewItem> sendUsageStatisticsSection = new MiretoListSectionViewItem<BaseViewItem>
            {
                Header = new AboutThisAppHeaderViewItem
                {
                    Title = string.Empty
                },
                Items = sendUsageStatisticsViewItems
            };
            viewItems.Add(sendUsageStatisticsSection);

            string zendaTraAppVersionString = _appInfoService.CurrentVersionString;
            // The database version arrives as a string and is shown as is, while
            // DatabaseUpdateService parses the same value as an int.
            string bottleDBVersionString = _bottlesInfoDataService.GetDBVersion();

            // string.Format fills each localized pattern with the version string as argument 0.
            string appVersionDescription = string.Format(NMResources.GetString("AboutThisAppAppVersion"), zendaTraAppVersionString);
            string bottleDBVersionDescription = string.Format(NMResources.GetString("AboutThisAppDatabaseVersion"), bottleDBVersionString);

            var appInfoViewItems = new List<BaseViewItem>
            {
                new TitleAndDescriptionViewItem()
                {
                    Title = appVersionDescription,
                    Description = bottleDBVersionDescription
                }
            };
            var appInfoSection = new MiretoListSectionViewItem<BaseViewItem>
            {
                Header = new AboutThisAppHeaderViewItem()
                {
                    Title = string.Empty
                },
                Items = appInfoViewItems
            };
            viewItems.Add(appInfoSection);

            List<BaseViewItem> devicesViewItems = new List<BaseViewItem>();
            // A null or empty result skips the devices section, leaving the list with two
            // sections.
            IList<PairedTlcDevice> pairedTlcDevices = await _tlcDeviceProcessService.GetAllCachedTlcDevices();
            // we need to check in cache, not via connection
            if (pairedTlcDevices != null && pairedTlcDevices.Count > 0)
            {
                foreach (PairedTlcDevice pairedTlcDevice in pairedTlcDevices)
                {
                    string pairedTlcDeviceName = pairedTlcDevice.Name;
                    string firmwareVersion = pairedTlcDevice.FirmwareVersion;
                    string hardwareVersion = pairedTlcDevice.HardwareVersion;
                    int dbVersion = pairedTlcDevice.DatabaseVersion;

                    // Arguments 0, 1 and 2 of the localized pattern are the firmware version, the
                    // hardware version and the device's integer database version, in that order.
                    string levelControlDescription = string.Format(NMResources.GetString("AboutThisAppLevelControlVersionFormat"), firmwareVersion, hardwareVersion, dbVersion);

                    devicesViewItems.Add(new TitleAndDescriptionViewItem()
                    {
                        Title = pairedTlcDeviceName,
                        Description = levelControlDescription
                    });
                }

                var levelControlVersionSection = new MiretoListSectionViewItem<BaseViewItem>
                {
                    Header = new AboutThisAppHeaderViewItem()
                    {
                        Title = NMResources.GetString("AboutThisAppLevelControlVersionTitle")
                    },
                    Items = devicesViewItems
                };
                viewItems.Add(levelControlVersionSection);
            }
            // One assignment raises one property-changed notification for the whole list.
            ViewItems = viewItems;
        }

        protected override string ViewModelName
        {
            get
            {
                return "AboutThisAppViewModel";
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

        public override string ToolbarTitle
        {
            get
            {
                return NMResources.GetString("AboutThisAppToolbarTitle");
            }
        }

        private string MvxTraceTag
        {
            get
            {
                return "AboutThisAppViewModel";
            }
        }

        /// <summary>
        /// Returns the same localized text used as the switch item's title in
        /// InitializeListWithViewItems.
        /// </summary>
        public string SendUsageStatisticsTitle
        {
            get
            {
                return NMResources.GetString("AboutThisAppSendUsageStatisticsTitle");
            }
        }

        /// <summary>
        /// Not cached: each get asks the analytics service, so the value follows the stored
        /// preference.
        /// </summary>
        public bool IsSendUsageStatisticsOn
        {
            get
            {
                return _userDataAnalyticsService.GetUserDataAnalyticsEnabled();
            }

            set
            {
                // The service is updated before bindings are notified, so a listener that re-reads
                // the property gets the new value.
                _userDataAnalyticsService.SetUserDataAnalyticsEnabled(value);
                RaisePropertyChanged(() => IsSendUsageStatisticsOn);
            }
        }

        public IMvxCommand ShowDeviceIdCommand
        {
            get
            {
                // A new command instance is created on each get.
                return new MvxAsyncCommand(async () =>
                {
                    var trackingData = await _trackingDataService.GetDeviceId();
                    // The alert body is the ToString text of the returned data's Value.
                    var deviceId = trackingData.Value.ToString();
                    await _alertService.ShowInfoAlertAsync(NMResources.GetString("AboutThisAppDeviceId"), deviceId, "OK");
                });
            }
        }
    }
}
