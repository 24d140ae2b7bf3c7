// Stand-in for MvvmCross 5's observable collection (not served here): an ObservableCollection,
// whose indexer set raises a Replace change.
using System.Collections.ObjectModel;

namespace MvvmCross.Core.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
    }
}
