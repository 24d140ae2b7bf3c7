/*
 * View item holding only the header title of an about-screen list section.
 */
using ZendaTra.Core;

namespace ZendaTra.Core
{
    public class AboutThisAppHeaderViewItem : BaseViewItem
    {
        public string Title
        {
            get;
            set;
        }

        public AboutThisAppHeaderViewItem()
        {
        }
    }
}
