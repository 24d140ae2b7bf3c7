using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Core
{
    /// <summary>
    /// Base of every screen's view model; the hosting view calls OnViewModelWillAppear and
    /// OnViewModelWillDisappear each time it is shown and hidden.
    /// </summary>
    public abstract class NMViewModel : MvxViewModel
    {
        public virtual void OnViewModelWillAppear()
        {
        }

        public virtual void OnViewModelWillDisappear()
        {
        }
    }
}
