/*
 * Shared list-item base adding MvvmCross property-change notification and IViewItem.
 */
using MvvmCross.Core.ViewModels;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class BaseViewItem : MvxNotifyPropertyChanged, IViewItem
    {
    }
}
