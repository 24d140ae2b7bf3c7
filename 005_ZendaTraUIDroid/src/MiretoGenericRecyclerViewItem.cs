namespace ZendaTra.UI.Droid
{
    /// <summary>
    /// The generic list row: section headers and items without a layout of their own use the base
    /// section header layout, whose id doubles as the view type.
    /// </summary>
    public class MiretoGenericRecyclerViewItem<T>
    {
        public const int BaseItemType = Resource.Layout.mireto_base_section_header_view;
    }
}
