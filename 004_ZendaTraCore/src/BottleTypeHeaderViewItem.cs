/*
 * View item that adds just a title to its base view item.
 */
namespace ZendaTra.Core
{
    public class BottleTypeHeaderViewItem : BaseViewItem
    {
        public string Title { get; set; }
    }
}
