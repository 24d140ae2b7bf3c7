/*
 * Backs the hotline country picker. On Start it turns the URL provider's country-name-to-URL
 * dictionary into one view item per entry and publishes them through ViewItems in a single
 * assignment. Selecting an item navigates to InfoViewModel and passes along that item's URL.
 */
using System.Collections.Generic;
using MvvmCross.Core.ViewModels;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class HotlineSelectCountryViewModel : AbstractBrirorenBaseViewModel
    {
        private readonly IUrlProviderService _urlProviderService;

        private IList<HotlineSelectCountryViewItem> _viewItems;

        public HotlineSelectCountryViewModel(IUrlProviderService urlProviderService)
        {
            _urlProviderService = urlProviderService;
        }

        public override void Start()
        {
            base.Start();

            // Runs synchronously, so ViewItems is filled before Start returns.
            CreateViewItems();
        }

        protected override string ViewModelName
        {
            get
            {
                return "HotlineSelectCountryViewModel";
            }
        }

        public override string ToolbarTitle
        {
            get
            {
                return NMResources.GetString("HotlineSelectCountryToolbarTitle");
            }
        }

        public IList<HotlineSelectCountryViewItem> ViewItems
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

        public IMvxCommand CountrySelectedCommand
        {
            get
            {
                // A new command is created on each get; the argument must be non-null because its
                // CountryUrlString is read directly.
                return new MvxCommand<HotlineSelectCountryViewItem>(countryViewItem =>
                {
                    // The anonymous property name infoUrlString matches the parameter of
                    // InfoViewModel.Init(string infoUrlString), which MvvmCross binds by name;
                    // renaming only one side stops the URL from arriving.
                    ShowViewModel<InfoViewModel>(new { infoUrlString = countryViewItem.CountryUrlString });
                });
            }
        }

        private void CreateViewItems()
        {
            var viewItems = new List<HotlineSelectCountryViewItem>();

            var countryNameUrlDictionary = _urlProviderService.GetHotineCountryNameUrlDictionary();
            foreach (KeyValuePair<string, string> keyValuePair in countryNameUrlDictionary)
            {
                // The key becomes the display name and the value the page URL; items follow the
                // dictionary's enumeration order.
                viewItems.Add(new HotlineSelectCountryViewItem(keyValuePair.Key, keyValuePair.Value));
            }

            ViewItems = viewItems;
        }
    }
}
