/*
 * View item that adds a title and a subtitle to its base view item.
 */
namespace ZendaTra.Core
{
    public class SelectCountryViewItem : BaseViewItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
    }
}
