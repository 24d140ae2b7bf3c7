/*
 * Immutable list item showing a title and a subtitle, both set only through its constructor.
 */
namespace ZendaTra.Core
{
    public class EmptyLevelControlsViewItem : BaseViewItem
    {
        public EmptyLevelControlsViewItem(string title, string subtitle)
        {
            Title = title;
            Subtitle = subtitle;
        }

        public string Title { get; private set; }
        public string Subtitle { get; private set; }
    }
}
