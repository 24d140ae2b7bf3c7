/*
 * Base view model that logs a screen view with the analytics service, under the subclass's
 * ViewModelName, every time its view is about to appear.
 */
using MvvmCross.Platform;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public abstract class AbstractBrirorenBaseViewModel : NMViewModel
    {
        private readonly IUserDataAnalyticsService _userDataAnalyticsService;

        protected abstract string ViewModelName { get; }

        protected AbstractBrirorenBaseViewModel()
        {
            // Resolved from the Mvx container, so the service must be registered before any
            // subclass is constructed.
            _userDataAnalyticsService = Mvx.Resolve<IUserDataAnalyticsService>();
        }

        public override void OnViewModelWillAppear()
        {
            base.OnViewModelWillAppear();
            _userDataAnalyticsService.LogScreenView(ViewModelName);
        }

        public virtual string ToolbarTitle { get; set; }
        protected virtual string LogTag => GetType().ToString();
    }
}
