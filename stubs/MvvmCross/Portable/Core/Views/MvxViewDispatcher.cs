// Stand-in for MvvmCross 5's view dispatcher and presenter hook (not served here): view models
// hand their requests and close hints to the IMvxViewDispatcher, which passes them on the main
// thread to the platform's IMvxViewPresenter.
using System.Threading;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.Views
{
    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxViewDispatcher : MvxSynchronizationContextDispatcher, IMvxViewDispatcher
    {
        private readonly IMvxViewPresenter _presenter;

        public MvxViewDispatcher(IMvxViewPresenter presenter, SynchronizationContext context = null) : base(context)
        {
            _presenter = presenter;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            return RequestMainThreadAction(() => _presenter.Show(request));
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            return RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
        }
    }
}
