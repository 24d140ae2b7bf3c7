/*
 * Immutable list row pairing a country's display name with its hotline page URL; both values are
 * fixed by the constructor.
 */
namespace ZendaTra.Core
{
    public class HotlineSelectCountryViewItem : BaseViewItem
    {
        public HotlineSelectCountryViewItem(string countryName, string countryUrlString)
        {
            CountryName = countryName;
            CountryUrlString = countryUrlString;
        }

        public string CountryName
        {
            get;
        }

        public string CountryUrlString
        {
            get;
        }
    }
}
