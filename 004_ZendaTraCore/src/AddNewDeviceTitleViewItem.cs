/*
 * View item that carries only a title string for one list row.
 */
namespace ZendaTra.Core
{
    public class AddNewDeviceTitleViewItem : BaseViewItem
    {
        public string Title { get; set; }
    }
}
