// Stand-in for MvvmCross 5's view model (not served here), written from this project's calls:
// Start, ShowViewModel<T>() / ShowViewModel<T>(object) and Close(IMvxViewModel). Requests and
// close hints go to the registered IMvxViewDispatcher.
using System.ComponentModel;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void Start();
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void Start()
        {
        }

        /// <summary>
        /// The object's readable simple properties become the request's parameter values.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelRequest(typeof(TViewModel), parameterValuesObject.ToSimplePropertyDictionary());
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(request);
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }
}
