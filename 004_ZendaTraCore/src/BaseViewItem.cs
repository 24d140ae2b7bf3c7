using MvvmCross.Core.ViewModels;

namespace ZendaTra.Core
{
    /// <summary>
    /// Common base for list rows, giving property-change notification and IViewItem.
    /// </summary>
    public class BaseViewItem : MvxNotifyPropertyChanged, IViewItem
    {
    }
}
