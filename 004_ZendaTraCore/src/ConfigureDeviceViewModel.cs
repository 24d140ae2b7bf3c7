/*
 * Drives the screen where a device is named and given a cylinder definition, either as a first
 * configuration or as an edit of a paired device. Init stores the device id, name and mode. Each
 * appearance re-reads the chosen country code and rebuilds up to three list sections: country,
 * predefined cylinder types for that country, and a custom cylinder. In edit mode the first
 * appearance seeds the selection from the cached device. Item taps switch the marked cylinder
 * between predefined and custom. Saving validates the input into an immutable Configuration,
 * writes it to the device in a retry loop the user controls, then navigates according to the mode.
 */
using System;
using MvvmCross.Core.ViewModels;
using System.Threading.Tasks;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;
using QuasaDex.Bluetooth.Core;
using QuasaDex.Core.Core;
using QuasaDex.Resources.Core;
using System.Collections.Generic;
using QuasaDex.Misc.Core.Device;
using System.Linq;
using MvvmCross.Platform;
using System.Text.RegularExpressions;

namespace ZendaTra.Core
{
    public class ConfigureDeviceViewModel : AbstractBluetoothViewModel
    {
        /// <summary>
        /// Navigation input copied into the view model by Init; IsEditMode defaults to false, which
        /// means a first-time configuration.
        /// </summary>
        public class Input
        {
            public Input() {}

            public Input(Guid deviceId, string deviceName, bool isEditMode = false)
            {
                DeviceId = deviceId;
                DeviceName = deviceName;
                IsEditMode = isEditMode;
            }

            public Guid DeviceId { get; private set; }

            public string DeviceName { get; private set; }

            public bool IsEditMode { get; private set; }
        }
        /// <summary>
        /// Immutable snapshot of the validated save values, built by CreateConfiguration. For a
        /// predefined bottle the gas type, weight and level stay 0 and only BottleType is sent. For
        /// a custom bottle BottleType holds whatever _selectedBottleType was, for example -1 after
        /// the custom item was tapped, but the custom write calls don't pass it.
        /// </summary>
        private class Configuration
        {
            internal Configuration(
                bool isCustomBottle,
                Guid deviceId,
                string deviceName,
                int bottleType,
                GasType gasType,
                int bottleWeightInGram,
                int gasLevelInPercent,
                string countryCode)
            {
                IsCustomBottle = isCustomBottle;
                DeviceId = deviceId;
                DeviceName = deviceName;
                BottleType = bottleType;
                GasType = gasType;
                BottleWeightInGram = bottleWeightInGram;
                GasLevelInPercent = gasLevelInPercent;
                CountryCode = countryCode;
            }

            internal bool IsCustomBottle { get; private set; }

            internal Guid DeviceId { get; private set; }

            internal string DeviceName { get; private set; }

            internal int BottleType { get; private set; }

            internal GasType GasType { get; private set; }

            internal int BottleWeightInGram { get; private set; }

            internal int GasLevelInPercent { get; private set; }

            internal string CountryCode { get; private set; }
        }

        /// <summary>
        /// Configuring means a new device setup. Editing is set in OnViewModelWillAppear for edit
        /// mode, and it selects the update calls, the update loading message and closing the screen
        /// instead of navigating after a save.
        /// </summary>
        enum ModelState
        {
            Editing,
            Configuring
        }

        /// <summary>
        /// Allows 1 to 12 characters, each an ASCII letter, digit or space. For example 'Garage 2'
        /// matches, while 'Küche' and any 13-character name don't. A name made only of spaces would
        /// match, which is why CreateConfiguration checks IsNullOrWhiteSpace first.
        /// </summary>
        const string NameRegexPattern = @"^([a-z]|[A-Z]|[0-9]| ){1,12}$";

        /// <summary>
        /// Exclusive bound for the whole-kilogram picker: Enumerable.Range(0, 66) gives 0 to 65,
        /// which matches MaxWeightValue 65.0.
        /// </summary>
        const int WeightInKgMaxValue = 66;

        /// <summary>
        /// Enumerable.Range(1, 100) yields the level choices '1%' to '100%'.
        /// </summary>
        const int LevelMaxValue = 100;

        /// <summary>
        /// Bottle type numbers that OnViewModelWillAppear treats as custom propane and custom
        /// butane; any other cached type counts as predefined.
        /// </summary>
        const int CustomPropaneBottleType = 1;

        const int CustomButaneBottleType = 2;

        readonly IBottlesInfoProcessService _bottlesInfoProcessService;

        readonly IDeviceConfigurationProcessService _deviceConfigurationProcessService;

        readonly INMAlertService _alertService;

        readonly ITlcDeviceProcessService _tlcDeviceProcessService;

        readonly ITrackingService _trackingService;

        /// <summary>
        /// Starts as Configuring and switches to Editing only on the first appearance in edit mode;
        /// nothing switches it back.
        /// </summary>
        ModelState _state = ModelState.Configuring;

        Guid _deviceId;

        /// <summary>
        /// Cleared after the first appearance, so later appearances (for example after returning
        /// from the country picker) don't reseed from the cached device and overwrite the user's
        /// changes.
        /// </summary>
        bool _isEditMode;

        /// <summary>
        /// True while a chosen predefined type is listed for the current country; LoadViewItems
        /// recomputes it on each rebuild that has a country.
        /// </summary>
        bool _isPredefinedCylinderSelected;

        /// <summary>
        /// Holds the chosen predefined type, the cached type in edit mode, or -1 once the custom
        /// item is tapped; it starts at 0.
        /// </summary>
        int _selectedBottleType;

        /// <summary>
        /// Cached custom-bottle values used only to prefill the first custom item built; 0 and null
        /// mean there is nothing to prefill.
        /// </summary>
        int _oldGasLevelInPercent;

        int _oldBottleWeightInGram;

        GasType? _oldGasType;

        bool _isSavingConfigurationInProgress;

        /// <summary>
        /// Sections come in a fixed order: [0] country, then, once a country is chosen, [1]
        /// predefined cylinder types and [2] the custom cylinder. The unselect helpers index these
        /// positions directly.
        /// </summary>
        IList<MiretoListSectionViewItem<BaseViewItem>> _viewItems;

        string _levelControlName;

        string _selectedCountryCode;

        bool _isCustomCylinderSelected;

        public ConfigureDeviceViewModel(
            IBluetoothImplementation bluetoothImplementation,
            INMPermissionService permissionService,
            IBottlesInfoProcessService bottlesInfoProcessService,
            IDeviceConfigurationProcessService deviceConfigurationProcessService,
            INMAlertService alertService,
            ITlcDeviceProcessService tlcDeviceProcessService,
            IBleLocationSettingsService bleLocationSettingsService,
            INMDeviceInfoService deviceInfoService,
            ITrackingService trackingService) : base(bluetoothImplementation, permissionService, alertService, bleLocationSettingsService, deviceInfoService)
        {
            _bottlesInfoProcessService = bottlesInfoProcessService;
            _deviceConfigurationProcessService = deviceConfigurationProcessService;
            // The alert service also goes to the base constructor; it is kept here for this
            // class's own alerts.
            _alertService = alertService;
            _tlcDeviceProcessService = tlcDeviceProcessService;
            _trackingService = trackingService;
        }

        /// <summary>
        /// OnViewModelWillAppear reads _deviceId and _isEditMode, so this must run first; the
        /// device name seeds the editable name field.
        /// </summary>
        public void Init(Input input)
        {
            _deviceId = input.DeviceId;
            LevelControlName = input.DeviceName;
            _isEditMode = input.IsEditMode;
        }

        public override void Start()
        {
            base.Start();

            // Resets the stored country to empty, which LoadViewItems treats as no country chosen,
            // so only the country section is shown.
            _deviceConfigurationProcessService.SaveSelectedCountryCode("");
        }

        /// <summary>
        /// Runs on every appearance. In edit mode the list is built only after the cached device
        /// has been read, so it already shows the stored selection.
        /// </summary>
        public async override void OnViewModelWillAppear()
        {
            base.OnViewModelWillAppear();

            if (_isEditMode)
            {
                _state = ModelState.Editing;

                // A null result leaves all selections empty, but the state still switches to
                // Editing and edit mode is still cleared.
                var tlcDevice = await _tlcDeviceProcessService.GetCachedTlcDevice(_deviceId.ToString());

                if (tlcDevice != null)
                {
                    _selectedBottleType = tlcDevice.BottleType;

                    // Custom bottle types keep their level, weight and gas for prefill. For
                    // example, type 2 with 4500 g and 80 % prefills '4.5', '80' and the localized
                    // Butane text.
                    if (tlcDevice.BottleType == CustomPropaneBottleType)
                    {
                        _oldGasLevelInPercent = tlcDevice.GasLevelInPercent;
                        _oldBottleWeightInGram = tlcDevice.BottleWeightInGram;
                        _oldGasType = GasType.Propane;
                        IsCustomCylinderSelected = true;
                    }
                    else if (tlcDevice.BottleType == CustomButaneBottleType)
                    {
                        _oldGasLevelInPercent = tlcDevice.GasLevelInPercent;
                        _oldBottleWeightInGram = tlcDevice.BottleWeightInGram;
                        _oldGasType = GasType.Butane;
                        IsCustomCylinderSelected = true;
                    }
                    else
                    {
                        // LoadViewItems recomputes this flag against the country's list, so a type
                        // the country doesn't offer ends up unselected.
                        _isPredefinedCylinderSelected = true;
                    }

                    // Saved through the process service, so the read below and CreateConfiguration
                    // see the same code.
                    _deviceConfigurationProcessService.SaveSelectedCountryCode(tlcDevice.CountryCode);
                }

                _isEditMode = false;
            }

            // Read back from the process service on every appearance, so a code saved there while
            // this screen was hidden is shown and used for the cylinder list.
            SelectedCountryCode = _deviceConfigurationProcessService.GetSelectedCountryCode();

            LoadViewItems();
        }

        protected override string ViewModelName { get { return "ConfigureDeviceViewModel"; } }

        #region View Texts
        public override string ToolbarTitle
        {
            get
            {
                // Only iOS gets a toolbar title; other platforms get an empty string.
                if (Mvx.Resolve<INMDeviceInfoService>().Platform == NMPlatform.iOS)
                {
                    return NMResources.GetString("ConfigureDeviceToolbarTitle");
                }
                return "";
            }
        }

        public string SaveButtonTitle
        {
            get { return NMResources.GetString("ConfigureDeviceSaveButtonTitle"); }
        }

        public string CancelButtonTitle
        {
            get { return NMResources.GetString("ConfigureDeviceCancelButtonTitle"); }
        }

        public string LevelControlNameTitle
        {
            get { return NMResources.GetString("ConfigureDeviceLevelControlNameTitle"); }
        }

        public string LevelControlNamePlaceholder
        {
            get { return NMResources.GetString("ConfigureDeviceLevelControlNamePlaceholder"); }
        }

        string SelectCountryPrompt
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceSelectCountryPrompt");
            }
        }

        public string CustomCylinderTitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceCustomCylinderTitle");
            }
        }

        public string CustomCylinderSubtitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceCustomCylinderSubtitle");
            }
        }

        public string SelectCylinderTypeTitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceSelectCylinderType");
            }
        }

        public string InvalidNameAlertTitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceInvalidNameAlertTitle");
            }
        }

        public string EmptyNameAlertTitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceEmptyNameAlertTitle");
            }
        }

        string EmptyNameAlertSubtitle
        {
            get
            {
                return NMResources.GetString("ConfigureDeviceEmptyNameAlertSubtitle");
            }
        }

        string InvalidNameAlertAllowedCharactersHint
        {
            get
            {
                return LanleTra.GetString("ConfigureDeviceInvalidNameAlertAllowedCharactersHint", true);
            }
        }

        public string EmptyNameAlertMessage
        {
            // The empty-name alert shows the subtitle, a blank line, then the allowed-characters
            // hint that the invalid-name alert also uses.
            get { return $"{EmptyNameAlertSubtitle}\n\n{InvalidNameAlertAllowedCharactersHint}"; }
        }

        public string InvalidNameAlertMessage
        {
            get { return InvalidNameAlertAllowedCharactersHint; }
        }

        public string InvalidNameAlertConfirmationButtonTitle
        {
            get { return NMResources.GetString("CommonOk"); }
        }

        public string ConfigureDeviceLoadingTitle
        {
            get { return NMResources.GetString("ConfigureDeviceSaveConfigurationLoadingTitle"); }
        }

        public string ConfigureDeviceLoadingMessage
        {
            get
            {
                // The wording depends on _state: a save message for a new setup, an update message
                // for an edited device.
                if (_state == ModelState.Configuring)
                {
                    return NMResources.GetString("ConfigureDeviceSaveConfigurationLoadingMessage");
                }
                return NMResources.GetString("ConfigureDeviceUpdateConfigurationLoadingMessage");
            }
        }
        #endregion

        #region View Bindings
        public bool IsSavingConfigurationInProgress
        {
            get { return _isSavingConfigurationInProgress; }
            set
            {
                _isSavingConfigurationInProgress = value;
                RaisePropertyChanged(nameof(IsSavingConfigurationInProgress));
            }
        }

        public IList<MiretoListSectionViewItem<BaseViewItem>> ViewItems
        {
            get { return _viewItems; }
            set
            {
                _viewItems = value;
                RaisePropertyChanged(nameof(ViewItems));
            }
        }

        public string SelectedCountryName
        {
            get
            {
                // The resource key is the lower-cased country code, so 'DE' looks up 'de'; with no
                // code the select-country prompt is shown instead.
                if (!String.IsNullOrWhiteSpace(SelectedCountryCode))
                {
                    return NMResources.GetString(SelectedCountryCode.ToLowerInvariant());
                }

                return SelectCountryPrompt;
            }
        }

        public string LevelControlName
        {
            get { return _levelControlName; }
            set
            {
                _levelControlName = value;
                RaisePropertyChanged(nameof(LevelControlName));
            }
        }

        string SelectedCountryCode
        {
            get { return _selectedCountryCode; }

            set
            {
                _selectedCountryCode = value;
                RaisePropertyChanged(nameof(SelectedCountryCode));
                // SelectedCountryName is derived from the code, so it is raised as well to make
                // bindings refresh it.
                RaisePropertyChanged(() => SelectedCountryName);
            }
        }

        public bool IsCustomCylinderSelected
        {
            get { return _isCustomCylinderSelected; }
            set
            {
                _isCustomCylinderSelected = value;
                RaisePropertyChanged(nameof(IsCustomCylinderSelected));
            }
        }

        /// <summary>
        /// Replaced on every LoadViewItems that has a country. The previous instance supplies the
        /// values typed so far, and CreateConfiguration parses the current one.
        /// </summary>
        public CustomCylinderViewItem CustomCylinderViewItem { get; set; }
        #endregion

        #region Commands
        public IMvxAsyncCommand SaveConfigurationCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    await SaveConfiguration();
                });
            }
        }

        public IMvxCommand CancelConfigurationCommand
        {
            get
            {
                return new MvxAsyncCommand(async () =>
                {
                    // Closes only when the user confirms quitting; cancelling keeps the screen and
                    // everything entered on it.
                    if (await _alertService.ShowConfirmationAlertAsync(NMResources.GetString("QuitConfigurationDialogTitle"), NMResources.GetString("QuitConfigurationDialogMessage"), NMResources.GetString("CommonQuit"), NMResources.GetString("CommonCancel")) == NMConfirmationAlertResult.Confirmed)
                    {
                        Close(this);
                    }
                });
            }
        }

        public IMvxCommand ItemSelectedCommand
        {
            get
            {
                return new MvxCommand<BaseViewItem>((BaseViewItem viewItem) =>
                {
                    // Opens the country picker; the new code takes effect on the next appearance,
                    // when OnViewModelWillAppear re-reads it and rebuilds the list.
                    if (viewItem is SelectCountryViewItem)
                    {
                        ShowViewModel<CountryOfPurchaseViewModel>();
                    }
                    else if (viewItem is BottleTypeViewItem)
                    {
                        // Clears both predefined and custom marks before marking the tapped type,
                        // so the custom item and any other predefined item end up unselected.
                        UnselectAllCylinderTypeViewItems();
                        var castedViewItem = viewItem as BottleTypeViewItem;
                        castedViewItem.IsSelected = true;

                        _isPredefinedCylinderSelected = true;
                        _selectedBottleType = castedViewItem.BottleType;
                    }
                    else if (viewItem is CustomCylinderViewItem)
                    {
                        // Only predefined marks are cleared here. Setting -1 drops the earlier
                        // predefined type, so a later LoadViewItems marks a predefined item only
                        // if its type equals -1.
                        UnselectedPredefinedCylinderViewItems();
                        var castedViewItem = viewItem as CustomCylinderViewItem;
                        castedViewItem.IsSelected = true;
                        IsCustomCylinderSelected = true;

                        _selectedBottleType = -1;
                    }
                });
            }
        }
        #endregion

        #region BluetoothListener
        protected override void OnBluetoothStateChanged()
        {
            base.OnBluetoothStateChanged();
            // Whenever the base reports IsReadyToScan after a state change, the saving indicator
            // is hidden.
            if (IsReadyToScan)
            {
                IsSavingConfigurationInProgress = false;
            }
        }
        #endregion

        #region View Actions
        private void UnselectAllCylinderTypeViewItems()
        {
            UnselectedPredefinedCylinderViewItems();
            UnselectCustomCylinderViewItems();
        }

        private void UnselectCustomCylinderViewItems()
        {
            // This indexes the third section, which exists whenever cylinder items can be tapped,
            // because LoadViewItems adds sections 1 and 2 together.
            foreach (var viewItem in ViewItems[2].Items)
            {
                var castedViewItem = viewItem as CustomCylinderViewItem;
                castedViewItem.IsSelected = false;
            }

            IsCustomCylinderSelected = false;
        }

        private void UnselectedPredefinedCylinderViewItems()
        {
            // Section 1 holds only BottleTypeViewItem entries, so the cast gives a non-null item
            // for each one.
            foreach (var viewItem in ViewItems[1].Items)
            {
                var castedViewItem = viewItem as BottleTypeViewItem;
                castedViewItem.IsSelected = false;
            }

            _isPredefinedCylinderSelected = false;
        }

        /// <summary>
        /// Builds a fresh section list. Without a country code only the country section is
        /// produced, and the cylinder flags and CustomCylinderViewItem are left as they were.
        /// </summary>
        private void LoadViewItems()
        {
            List<MiretoListSectionViewItem<BaseViewItem>> tempList = new List<MiretoListSectionViewItem<BaseViewItem>>();

            var countriesListSection = new MiretoListSectionViewItem<BaseViewItem>()
            {
                Header = "",
                Items = new List<BaseViewItem>()
            };
            countriesListSection.Items.Add(new SelectCountryViewItem
            {
                Title = NMResources.GetString("ConfigureDeviceCountryOfPurchaseTitle"),
                Subtitle = SelectedCountryName
            });

            tempList.Add(countriesListSection);

            // The cylinder sections depend on the country; after Start clears the code, for
            // example, the list has a single section.
            if (!string.IsNullOrEmpty(SelectedCountryCode))
            {
                var cylinderTypeListSection = new MiretoListSectionViewItem<BaseViewItem>()
                {
                    Header = new BottleTypeHeaderViewItem()
                    {
                        Title = NMResources.GetString("ConfigureDeviceSelectCylinderType")
                    },
                    Items = new List<BaseViewItem>()
                };
                // Lookup by country code; an empty result leaves the cylinder section with only
                // its header.
                var bottlesInfo = _bottlesInfoProcessService.GetBottleTypesWithCountryCode(SelectedCountryCode);
                // A predefined cylinder counts as selected only while the country lists it, as the
                // items below show.
                _isPredefinedCylinderSelected = bottlesInfo.Any(b => b.BottleType == _selectedBottleType);
                foreach (var bottleInfo in bottlesInfo)
                {
                    cylinderTypeListSection.Items.Add(new BottleTypeViewItem()
                    {
                        Name = bottleInfo.Text,
                        ImageUrlString = bottleInfo.ImageUrlString,
                        BottleType = bottleInfo.BottleType,
                        IsSelected = bottleInfo.BottleType == _selectedBottleType
                    });
                }

                tempList.Add(cylinderTypeListSection);

                var customCylinderListSection = new MiretoListSectionViewItem<BaseViewItem>()
                {
                    Header = "",
                    Items = new List<BaseViewItem>()
                };

                string levelText = "";
                string weightInKg = "";
                string gasTypeValue = "";
                // The prefill source is the cached device values on the first build, when no
                // custom item exists yet; after that it is the text already entered in the
                // previous item, so a rebuild on reappearance keeps the user's input.
                if (CustomCylinderViewItem == null)
                {
                    // Zero or unset values leave the fields empty instead of showing 0.
                    if (_oldGasLevelInPercent > 0)
                    {
                        levelText = _oldGasLevelInPercent.ToString();
                    }
                    if (_oldBottleWeightInGram > 0)
                    {
                        // Converts grams to kilogram text, for example 12500 → 12.5 → '12.5',
                        // formatted with the current culture.
                        weightInKg = ((float)_oldBottleWeightInGram / 1000).ToString();
                    }
                    if (_oldGasType != null)
                    {
                        gasTypeValue = _oldGasType.Value.ToLocalizedString();
                    }
                }
                else
                {
                    levelText = CustomCylinderViewItem.Level;
                    weightInKg = CustomCylinderViewItem.WeightInKg;
                    gasTypeValue = CustomCylinderViewItem.GasTypeValue;
                }

                // Picker ranges are levels '1%' to '100%', whole kilograms 0 to 65 and tenths 0 to
                // 9, bounded by 0.1 and 65.0. The 0.1 kg minimum corresponds to the 100 g check in
                // CreateConfiguration.
                CustomCylinderViewItem = new CustomCylinderViewItem()
                {
                    Title = NMResources.GetString("ConfigureDeviceCustomCylinderTitle"),
                    Subtitle = NMResources.GetString("ConfigureDeviceCustomCylinderSubtitle"),
                    WeightInKgPlaceholder = NMResources.GetString("ConfigureDeviceCustomCylinderWeightTitle"),
                    LevelPlaceholder = NMResources.GetString("ConfigureDeviceCustomCylinderLevelTitle"),
                    GasTypeValuePlaceholder = NMResources.GetString("ConfigureDeviceCustomCylinderGasTypeTitle"),
                    LevelValues = Enumerable.Range(1, LevelMaxValue).Select(x => x.ToString() + "%").ToArray(),
                    GasTypeValues = new List<string>
                    {
                        GasType.Butane.ToLocalizedString(),
                        GasType.Propane.ToLocalizedString()
                    },
                    WeightPreCommaValues = Enumerable.Range(0, WeightInKgMaxValue).ToArray(),
                    WeightAfterCommaValues = Enumerable.Range(0, 10).ToArray(),
                    MaxWeightValue = 65.0f,
                    MinWeightValue = 0.1f,
                    WeightInKg = weightInKg,
                    Level = levelText,
                    GasTypeValue = gasTypeValue,
                    IsSelected = IsCustomCylinderSelected,
                };

                customCylinderListSection.Items.Add(CustomCylinderViewItem);
                tempList.Add(customCylinderListSection);
            }

            // Assigned once after all sections are built, so bindings see a single ViewItems
            // change.
            ViewItems = tempList;
        }

        bool IsLevelControlNameValid()
        {
            var regEx = new Regex(NameRegexPattern);
            // The null check comes first. For example, 'Tank 1' passes, while 'Tank_1' fails on
            // the underscore.
            return LevelControlName != null && regEx.IsMatch(LevelControlName);
        }
        #endregion

        #region Helper
        /// <summary>
        /// Bluetooth and a cylinder choice are checked before any configuration is built.
        /// Validation failures from CreateConfiguration become alerts in the typed catches at the
        /// end, and the screen stays open.
        /// </summary>
        async Task SaveConfiguration()
        {
            if (!IsBluetoothTurnedOn)
            {
                await _alertService.ShowInfoAlertAsync(NMResources.GetString("ConfigureDeviceBluetoothTurnedOffAlertTitle"),
                                                NMResources.GetString("ConfigureDeviceBluetoothTurnedOffAlertMessage"),
                                                NMResources.GetString("CommonOk"));
                return;
            }

            // Either flag is enough. For example, editing a device with a custom bottle sets
            // IsCustomCylinderSelected, so saving works without a new tap.
            if (!IsCustomCylinderSelected && !_isPredefinedCylinderSelected)
            {
                await _alertService.ShowInfoAlertAsync(NMResources.GetString("ConfigureDeviceNotSelectedCylinderTitle"),
                                                NMResources.GetString("ConfigureDeviceNotSelectedCylinderSubtitle"),
                                                NMResources.GetString("CommonOk"));
                return;
            }

            try
            {
                // Throws the name or value exceptions caught at the end before anything is written
                // to the device.
                var configuration = CreateConfiguration();

                bool keepTrying = true;

                // Retries the same configuration until it succeeds or the user declines. Each
                // failure hides the progress indicator before the dialog, and the next
                // WriteBottleDefinitionToDevice call shows it again.
                while (keepTrying)
                {
                    try
                    {
                        await WriteBottleDefinitionToDevice(configuration);
                        keepTrying = false;
                    }
                    catch
                    {
                        IsSavingConfigurationInProgress = false;
                        if (await _alertService.ShowConfirmationAlertAsync(NMResources.GetString("ConfigureDeviceConfigurationFailedDialogTitle"),
                                                        NMResources.GetString("ConfigureDeviceConfigurationFailedDialogMessage"),
                                                        NMResources.GetString("ConfigureDeviceButtonRetryLabel"),
                                                        NMResources.GetString("ConfigureDeviceButtonNotNowLabel")) == NMConfirmationAlertResult.Confirmed)
                        {
                            // Each retry or decline is reported to tracking with the chosen
                            // action.
                            _trackingService.TrackConfigFailedAction("Retry");
                            keepTrying = true;
                        }
                        else
                        {
                            _trackingService.TrackConfigFailedAction("NotNow");
                            keepTrying = false;
                        }
                    }
                }

                // Reached after a success and after 'Not now' alike. A new setup moves on to the
                // paired-devices screen on iOS or the root screen elsewhere, while an edit closes
                // this screen.
                if (_state == ModelState.Configuring)
                {
                    if (Mvx.Resolve<INMDeviceInfoService>().Platform == NMPlatform.iOS)
                    {
                        ShowViewModel<PairedDevicesViewModel>();
                    }
                    else
                    {
                        ShowViewModel<RootViewModel>();
                    }
                }
                else
                {
                    Close(this);
                }
            }
            catch (ConfigurationInvalidNameException)
            {
                // A name failure keeps the screen open so the name can be corrected.
                await _alertService.ShowInfoAlertAsync(InvalidNameAlertTitle, InvalidNameAlertMessage, InvalidNameAlertConfirmationButtonTitle);
            }
            catch (ConfigurationEmptyNameException)
            {
                await _alertService.ShowInfoAlertAsync(EmptyNameAlertTitle, EmptyNameAlertMessage, InvalidNameAlertConfirmationButtonTitle);
            }
            catch (ConfigurationInvalidValuesException)
            {
                // Raised for an unparsable or too-small custom weight, a level of 0 or an
                // unparsable level, or an unrecognized gas type.
                await _alertService.ShowInfoAlertAsync(NMResources.GetString("ConfigureDeviceIncorrectValuesAlertTitle"),
                                                NMResources.GetString("ConfigureDeviceIncorrectValuesAlertSubtitle"),
                                                NMResources.GetString("CommonOk"));
            }
        }

        /// <summary>
        /// Validation runs in order: empty name, then invalid name, then the cylinder values; the
        /// first failure throws.
        /// </summary>
        Configuration CreateConfiguration()
        {
            if (string.IsNullOrWhiteSpace(LevelControlName))
            {
                throw new ConfigurationEmptyNameException();
            }
            else if (!IsLevelControlNameValid())
            {
                throw new ConfigurationInvalidNameException();
            }

            bool isCustomBottle;
            // For a predefined bottle these stay 0, since the predefined write calls don't pass
            // them.
            GasType gasType = 0;
            int bottleWeightInGram = 0;
            int gasLevelInPercent = 0;

            if (IsCustomCylinderSelected)
            {
                isCustomBottle = true;

                decimal weightInKg;
                // Weight is parsed in kilograms and truncated to grams: '12.55' gives 12550, and
                // '0.05' gives 50, which fails the 100 g minimum. The level has any '%' stripped,
                // so '80%' gives 80. A failed parse leaves the value at 0.
                var isCustomWeightProper = decimal.TryParse(CustomCylinderViewItem.WeightInKg, out weightInKg);
                var isCustomLevelProper = int.TryParse(CustomCylinderViewItem.Level.Replace("%", ""), out gasLevelInPercent);
                bottleWeightInGram = (int)(weightInKg * 1000);

                if (!isCustomWeightProper || !isCustomLevelProper || bottleWeightInGram < 100 || gasLevelInPercent <= 0)
                {
                    throw new ConfigurationInvalidValuesException();
                }

                // The gas picker holds localized names, so the choice is mapped back by comparing
                // it with the same ToLocalizedString texts; an empty value matches neither and
                // throws.
                if (CustomCylinderViewItem.GasTypeValue.Equals(GasType.Butane.ToLocalizedString()))
                {
                    gasType = GasType.Butane;
                }
                else if (CustomCylinderViewItem.GasTypeValue.Equals(GasType.Propane.ToLocalizedString()))
                {
                    gasType = GasType.Propane;
                }
                else
                {
                    throw new ConfigurationInvalidValuesException();
                }
            }
            else if (_isPredefinedCylinderSelected)
            {
                isCustomBottle = false;
            }
            else
            {
                throw new NMException("No cylinder selected");
            }
            // The country code is read from the process service, not from SelectedCountryCode, so
            // the code currently saved there is the one written to the device.
            return new Configuration(
                isCustomBottle,
                _deviceId,
                LevelControlName,
                _selectedBottleType,
                gasType,
                bottleWeightInGram,
                gasLevelInPercent,
                _deviceConfigurationProcessService.GetSelectedCountryCode());
        }

        /// <summary>
        /// Four device calls are chosen by _state (configure an unpaired device or update a paired
        /// one) and by bottle kind. The custom calls send gas, weight and level, while the
        /// predefined ones send only the bottle type.
        /// </summary>
        async Task WriteBottleDefinitionToDevice(Configuration configuration)
        {
            IsSavingConfigurationInProgress = true;

            if (_state == ModelState.Configuring)
            {
                if (configuration.IsCustomBottle)
                {
                    await _tlcDeviceProcessService.ConfigureUnpairedTlcDeviceWithCustomBottleDefinition(
                            configuration.DeviceId,
                            configuration.DeviceName,
                            configuration.GasType,
                            configuration.BottleWeightInGram,
                            configuration.GasLevelInPercent,
                            configuration.CountryCode);
                }
                else
                {
                    await _tlcDeviceProcessService.ConfigureUnpairedTlcDeviceWithPredefinedBottleDefinition(
                            configuration.DeviceId,
                            configuration.DeviceName,
                            configuration.BottleType,
                            configuration.CountryCode);
                }
            }
            else
            {
                if (configuration.IsCustomBottle)
                {
                    await _tlcDeviceProcessService.UpdatePairedTlcDeviceInformationWithCustomBottleDefinition(
                            configuration.DeviceId,
                            configuration.DeviceName,
                            configuration.GasType,
                            configuration.BottleWeightInGram,
                            configuration.GasLevelInPercent,
                            configuration.CountryCode);
                }
                else
                {
                    await _tlcDeviceProcessService.UpdatePairedTlcDeviceInformationWithPredefinedBottleDefinition(
                            configuration.DeviceId,
                            configuration.DeviceName,
                            configuration.BottleType,
                            configuration.CountryCode);
                }
            }

            // Reached only on success; after an exception, the caller's catch hides the indicator
            // instead.
            IsSavingConfigurationInProgress = false;
        }
        #endregion
    }
}
