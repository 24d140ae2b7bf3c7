/*
 * Lists purchase countries for the user to pick from. Start reads the saved country code, builds
 * one item per code from the bottles info service with its localized name, marks the saved one as
 * selected and sorts the list by name. Picking an item clears every flag, selects that item, saves
 * its code through the device configuration service and closes the screen.
 */
using System.Collections.Generic;
using QuasaDex.Resources.Core;
using MvvmCross.Core.ViewModels;

namespace ZendaTra.Core
{
    public class CountryOfPurchaseViewModel: AbstractBrirorenBaseViewModel
    {
        public CountryOfPurchaseViewModel(IBottlesInfoProcessService bottlesInfoProcessService, IDeviceConfigurationProcessService deviceConfigurationProcessService)
        {
            _bottlesInfoProcessService = bottlesInfoProcessService;
            _deviceConfigurationProcessService = deviceConfigurationProcessService;
        }

        public override void Start()
        {
            base.Start();

            // Read before CreateViewItems because each item's initial IsSelected is compared
            // against this code. A code that is not in the list leaves no item selected.
            _selectedCountryCode = _deviceConfigurationProcessService.GetSelectedCountryCode();
            CreateViewItems();
        }

        protected override string ViewModelName => "CountryOfPurchaseViewModel";

        #region View Items
        public override string ToolbarTitle => NMResources.GetString("CountryOfPurchaseTitle");

        public IList<CountryOfPurchaseViewItem> ViewItems
        {
            get
            {
                return _viewItems;
            }

            set
            {
                _viewItems = value;

                RaisePropertyChanged(nameof(ViewItems));
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Unselecting all items first leaves at most one item selected. The code is saved before
        /// Close is called.
        /// </summary>
        public IMvxCommand CountrySelectedCommand => new MvxCommand<CountryOfPurchaseViewItem>(countryViewItem =>
        {
            UnselectSelectedViewItem();

            countryViewItem.IsSelected = true;

            var countryCode = countryViewItem.CountryCode;

            _deviceConfigurationProcessService.SaveSelectedCountryCode(countryCode);

            Close(this);
        });
        #endregion

        #region Helper methods
        private void CreateViewItems()
        {
            var viewItems = new List<CountryOfPurchaseViewItem>();

            var countryCodes = _bottlesInfoProcessService.GetAllCountryCodes();

            foreach (var countryCode in countryCodes)
            {
                // The resource key is the lower-cased code, so "DE" looks up "de".
                var countryName = NMResources.GetString(countryCode.ToLowerInvariant());

                viewItems.Add(new CountryOfPurchaseViewItem(countryCode, countryName, countryCode == _selectedCountryCode));
            }

			// string.Compare is culture-sensitive, so the order follows the current culture's
			// rules for the translated names, not the codes.
			viewItems.Sort((c1, c2) => string.Compare(c1.Name, c2.Name));

            ViewItems = viewItems;
        }

        private void UnselectSelectedViewItem()
        {
            // Relies on Start having filled ViewItems; until then the list is null and the loop
            // would throw.
            foreach (var viewItem in ViewItems)
            {
                viewItem.IsSelected = false;
            }
        }
        #endregion

        #region Instance fields
        private readonly IBottlesInfoProcessService _bottlesInfoProcessService;

        private readonly IDeviceConfigurationProcessService _deviceConfigurationProcessService;

        private string _selectedCountryCode;
        private IList<CountryOfPurchaseViewItem> _viewItems;
        #endregion
    }
}
