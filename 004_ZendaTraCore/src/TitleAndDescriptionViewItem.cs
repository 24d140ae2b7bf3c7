/*
 * Plain data holder for a list row with a title and a description.
 */
namespace ZendaTra.Core
{
    public class TitleAndDescriptionViewItem : BaseViewItem
    {
        public TitleAndDescriptionViewItem()
        {
        }

        public string Title
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
