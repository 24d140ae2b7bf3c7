/*
 * Row item for the country list, with a fixed code and display name. Its selection flag raises a
 * change notification so a bound view can redraw the selection.
 */
namespace ZendaTra.Core
{
    public class CountryOfPurchaseViewItem: BaseViewItem
    {
        public CountryOfPurchaseViewItem(string countryCode, string countryName, bool isSelected)
        {
            CountryCode = countryCode;
            Name = countryName;
            IsSelected = isSelected;
        }

        public string CountryCode { get; }

        public string Name { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises the notification even when the new value equals the old one.
            set
            {
                _isSelected = value;

                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        private bool _isSelected;
    }
}
