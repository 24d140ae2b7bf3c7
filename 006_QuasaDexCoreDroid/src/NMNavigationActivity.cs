/*
 * Activity that shows fragments in an NMNavigationStack inside a content container and uses the
 * toolbar as the support action bar. The toolbar and the stack are created once, on the first
 * OnStart, before the base OnStart registers the host and notifies the view model. A request is
 * shown by pushing its fragment in one transaction, after optionally clearing the stack in that
 * same transaction. Back and toolbar-up pop the stack only while a fragment above the root
 * remains. Each stack change refreshes whether the home-as-up button is displayed.
 */
using Android.OS;
using Android.Views;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using QuasaDex.Core.Core;
using System;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace QuasaDex.Core.Droid
{
    public abstract class NMNavigationActivity<TViewModel> : NMAppCompatActivity<TViewModel>
        where TViewModel : NMViewModel
    {
        /// <summary>
        /// Guards against rebuilding the toolbar and stack when OnStart runs again after OnStop.
        /// </summary>
        private bool _hasInitializedSupportingViews;
        private Toolbar _toolbar;
        private NMNavigationStack _navigationStack;

        protected abstract int ToolbarResourceId { get; }
        protected abstract int ContentContainerResourceId { get; }

        protected Toolbar Toolbar
        {
            get { return this._toolbar; }
        }

        protected virtual NMNavigationStackMode NavigationStackMode
        {
            // Subclasses can override this; the value is read once, when the stack is constructed.
            get { return NMNavigationStackMode.AttachDetach; }
        }

        protected virtual bool CanPopNavigationStack
        {
            // Keeps the root fragment, so this is false when only the root is left.
            get { return this._navigationStack.CanPopFragmentKeepingRootFragment; }
        }

        protected Fragment CurrentFragment
        {
            get { return this._navigationStack.CurrentFragment; }
        }

        protected int NavigationStackCount
        {
            get { return this._navigationStack.Count; }
        }

        protected NMNavigationStack NavigationStack
        {
            get { return this._navigationStack; }
        }

        protected override void OnStart()
        {
            if (!this._hasInitializedSupportingViews)
            {
                this._hasInitializedSupportingViews = true;
                // This runs before base.OnStart, so the stack exists before the base class
                // registers this activity as a host and queued requests can reach
                // ShowRequestImmediately.
                this.InitializeSupportingViews();
            }

            base.OnStart();
        }

        protected virtual void InitializeSupportingViews()
        {
            this.InitializeSupportActionBar();
            this.InitializeNavigationStack();
        }

        private void InitializeSupportActionBar()
        {
            this._toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(this.ToolbarResourceId);
            this.SetSupportActionBar(this._toolbar);
            // The up button starts hidden; UpdateHomeAsUpIndicator shows it once the stack can be
            // popped.
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(false);
        }

        private void InitializeNavigationStack()
        {
            this._navigationStack = new NMNavigationStack(this.SupportFragmentManager, this.ContentContainerResourceId, this.NavigationStackMode);
            this._navigationStack.NavigationStackChanged += this.OnNavigationStackChanged;
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            this._navigationStack.OnRestoreSavedInstanceState(savedInstanceState);
            // A restored stack may hold more than the root, so the up button is refreshed to match
            // it.
            this.UpdateHomeAsUpIndicator();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            this._navigationStack.OnSaveInstanceState(outState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Android.Resource.Id.Home is the id reported for the toolbar's home/up button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.OnToolbarUpButtonPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected virtual void OnToolbarUpButtonPressed()
        {
            this.PopNavigationStackIfPossible();
        }

        public override void OnBackPressed()
        {
            bool didPopNavigationStack = PopNavigationStackIfPossible();
            if (!didPopNavigationStack)
            {
                // Falls back to the default back behaviour only when popping would remove the
                // root.
                base.OnBackPressed();
            }
        }

        protected bool PopNavigationStackIfPossible()
        {
            if (this._navigationStack.CanPopFragmentKeepingRootFragment)
            {
                this._navigationStack.PopFragment(null);
                return true;
            }

            return false;
        }

        protected void PopNavigationStackToRootFragment()
        {
            this._navigationStack.PopToRootFragment(null);
        }

        public override void ShowRequestImmediately(MvxViewModelRequest request, Fragment fragment)
        {
            var fragmentTransaction = this.SupportFragmentManager.BeginTransaction();
            this.PrepareNavigationStackBeforeShowingRequest(this._navigationStack, request, fragment, fragmentTransaction);
            // The clear from the preparation step and the push share one transaction, and a single
            // Commit applies them together.
            this._navigationStack.PushFragment(fragment, fragmentTransaction, true);
            fragmentTransaction.Commit();
        }

        public override bool CanCloseViewModel(IMvxViewModel viewModel)
        {
            // This uses CanPopFragment rather than the keep-root check used for back, so a view
            // model close may pop a fragment that back and up would leave.
            return this._navigationStack.CanPopFragment;
        }

        public override void CloseViewModel(IMvxViewModel viewModel)
        {
            this._navigationStack.PopFragment(null);
        }

        protected virtual void PrepareNavigationStackBeforeShowingRequest(NMNavigationStack navigationStack, MvxViewModelRequest request, Fragment fragment, FragmentTransaction fragmentTransaction)
        {
            if (this.ShouldClearNavigationStackBeforeShowingRequest(request, fragment))
            {
                navigationStack.Clear(fragmentTransaction);
            }
        }

        protected virtual bool ShouldClearNavigationStackBeforeShowingRequest(MvxViewModelRequest request, Fragment fragment)
        {
            // Returning true from an override makes the next shown request start from an empty
            // stack.
            return false;
        }

        protected virtual void OnNavigationStackChanged(object sender, EventArgs e)
        {
            this.UpdateHomeAsUpIndicator();
        }

        private void UpdateHomeAsUpIndicator()
        {
            // The up button is shown exactly when popping above the root is possible.
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(this.CanPopNavigationStack);
        }
    }
}
