/*
 * Activity that hosts the device configuration flow. It accepts only ConfigureDeviceViewModel and
 * CountryOfPurchaseViewModel requests and pushes each shown fragment onto an NMNavigationStack in
 * the content container. On back, up and close requests it decides whether to pop a fragment or
 * finish the activity. It also owns a loading overlay that fragments toggle through
 * ILoadingIndicatorProvidingActivity. OnCreate must set the content view before the stack and
 * overlay views are looked up, because both depend on ids in that layout.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Constraints;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using QuasaDex.Core.Droid;
using ZendaTra.Core;
using IMenuItem = Android.Views.IMenuItem;

namespace ZendaTra.UI.Droid
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.ZendaTra")]
    public class ConfigureDeviceHostView : NMAppCompatActivity<ConfigureDeviceHostViewModel>, ILoadingIndicatorProvidingActivity
    {
        /// <summary>
        /// Created in OnCreate. Every navigation method below dereferences it, so none of them may
        /// run before OnCreate.
        /// </summary>
        private NMNavigationStack _navigationStack;
        private int ContentContainerResourceId => Resource.Id.module_content_container;

        private Group _loadingIndicatorGroup;
        private TextView _loadingIndicatorTitleTv;
        private TextView _loadingIndicatorMessageTv;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.configure_device_host_view);

            InitializeNavigationStack();

            _loadingIndicatorGroup = FindViewById<Group>(Resource.Id.configure_device_loading_indicator_group);
            _loadingIndicatorTitleTv = FindViewById<TextView>(Resource.Id.configure_device_loading_indicator_title_tv);
            _loadingIndicatorMessageTv = FindViewById<TextView>(Resource.Id.configure_device_loading_indicator_message_tv);
            // The overlay starts hidden and stays hidden until a fragment calls
            // ShowLoadingIndicator.
            _loadingIndicatorGroup.Visibility = ViewStates.Gone;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Do not call base _onSaveInstanceState. Otherwise rotating the device will cause strange behaviours!         
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow is handled exactly like the hardware back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // When no fragment can be popped, back asks the host view model to close instead of
            // leaving the activity directly.
            if (!PopNavigationStackIfPossible())
            {
                // The returned task is discarded, so closing continues asynchronously and any
                // failure in it is not observed here.
                var _ = ViewModel.CloseCommand.ExecuteAsync();
            }
        }

        /// <summary>
        /// Requests for any other view model type are not shown inside this host.
        /// </summary>
        public override bool CanShowRequest(MvxViewModelRequest request)
        {
            var viewModelType = request.ViewModelType;

            return viewModelType == typeof(ConfigureDeviceViewModel) ||
                   viewModelType == typeof(CountryOfPurchaseViewModel);
        }

        public override void ShowRequestImmediately(MvvmCross.Core.ViewModels.MvxViewModelRequest request, Android.Support.V4.App.Fragment fragment)
        {
            // Each request gets its own transaction, committed right after the fragment is pushed.
            var transaction = SupportFragmentManager.BeginTransaction();
            _navigationStack.PushFragment(fragment, transaction, true);
            transaction.Commit();
        }

        protected bool PopNavigationStackIfPossible()
        {
            // This returns true only after a pop. The caller falls back to closing the host view
            // model when it returns false.
            if (_navigationStack.CanPopFragmentKeepingRootFragment)
            {
                _navigationStack.PopFragment(null, true);
                return true;
            }

            return false;
        }

        public override bool CanCloseViewModel(IMvxViewModel viewModel)
        {
            var hostViewModelIsInTheView = viewModel == ViewModel;
            // Only the fragment on top of the stack counts, so a view model belonging to a
            // fragment lower in the stack is never closed here.
            var topModuleViewModelIsInTheView = _navigationStack.CurrentFragment is NMSupportFragment fragment && fragment.ViewModel == viewModel;

            return hostViewModelIsInTheView || topModuleViewModelIsInTheView;
        }

        public override void CloseViewModel(IMvxViewModel viewModel)
        {
            var hostViewModelIsInTheView = viewModel == ViewModel;
            var topModuleViewModelIsInTheView = _navigationStack.CurrentFragment is NMSupportFragment fragment &&
                                                fragment.ViewModel == viewModel;

            // If the host or the root module's view model is to be closed: Close the activity.
            // Else if the top module's view model is to be closed: Pop it from the navigation stack.
            if (hostViewModelIsInTheView || (topModuleViewModelIsInTheView && _navigationStack.Count == 1))
            {
                Finish();
            }
            else if (topModuleViewModelIsInTheView)
            {
                // Example: with three fragments stacked, closing the top one's view model pops
                // back to the second. With one fragment, the branch above finishes the activity
                // instead.
                _navigationStack.PopFragment(null, true);
            }
        }

        private void InitializeNavigationStack()
        {
            // Fragments are placed into module_content_container, which comes from the layout set
            // in OnCreate.
            _navigationStack = new NMNavigationStack(SupportFragmentManager, ContentContainerResourceId);
        }

        /// <summary>
        /// The texts are replaced on each call, so the latest title and message win.
        /// </summary>
        public void ShowLoadingIndicator(string title, string message)
        {
            _loadingIndicatorTitleTv.Text = title;
            _loadingIndicatorMessageTv.Text = message;
            _loadingIndicatorGroup.Visibility = ViewStates.Visible;
        }

        public void HideLoadingIndicator()
        {
            // Gone rather than Invisible, so the hidden overlay takes no layout space.
            _loadingIndicatorGroup.Visibility = ViewStates.Gone;
        }
    }
}
