/*
 * Immutable list item pairing a display title with one of four InfoType values, both fixed at
 * construction; the enum members are numbered from zero.
 */
namespace ZendaTra.Core
{
    public class InfoViewItem : BaseViewItem
    {
        public enum InfoType : int
        {
            Hotline,
            Instructions,
            PrivacyPolicy,
            AboutApp
        }

        public InfoViewItem(string title, InfoType infoTypes)
        {
            Title = title;
            InfoTypesValue = infoTypes;
        }

        public string Title { get; private set; }

        public InfoType InfoTypesValue { get; private set; }
    }
}
