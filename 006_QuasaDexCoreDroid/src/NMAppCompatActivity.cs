/*
 * Base activity that acts as a fragment host for the shared presenter. It registers itself with
 * the presenter on create and on start, and unregisters on stop. Incoming view model requests are
 * queued in a dictionary while the delay flag is set, which it is from construction until
 * OnPostCreate. They are then replayed through ShowRequestImmediately. The showing, caching and
 * closing hooks are virtual no-ops or return false, so subclasses supply the navigation. Activity
 * results and permission results are republished as messages through the MvvmCross messenger.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Fragment = Android.Support.V4.App.Fragment;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using QuasaDex.Core.Core;

namespace QuasaDex.Core.Droid
{
    public abstract class NMAppCompatActivity : NMMvxAppCompatActivity<NMViewModel>, INMSupportFragmentHost
    {
        private const string LogTag = "NMAppCompatActivity";
        /// <summary>
        /// Starts true so that requests arriving during OnCreate are queued rather than shown
        /// before the activity's views exist.
        /// </summary>
        private bool _shouldDelayIncomingViewModelRequests = true;
        /// <summary>
        /// Keyed by request, so showing the same request object twice before the flush keeps only
        /// the latest fragment.
        /// </summary>
        private IDictionary<MvxViewModelRequest, Fragment> _pendingRequests = new Dictionary<MvxViewModelRequest, Fragment>();

        public new NMViewModel ViewModel
        {
            get { return (NMViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

        protected bool ShouldDelayIncomingViewModelRequests
        {
            get { return this._shouldDelayIncomingViewModelRequests; }
            set { this._shouldDelayIncomingViewModelRequests = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Registration comes before base.OnCreate so the presenter can route requests to this
            // activity during creation; because the delay flag is still true, those requests land
            // in the queue.
            this.RegisterAsHost();
            base.OnCreate(bundle);
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Runs after base post-create, so queued requests are shown only once creation has
            // completed.
            this.ExecutePendingViewModelRequests();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Registered again because OnStop unregisters, so a stopped-then-restarted activity
            // becomes a host once more.
            this.RegisterAsHost();
            // The cast in ViewModel throws if the bound view model is not an NMViewModel.
            this.ViewModel.OnViewModelWillAppear();
        }

        protected override void OnStop()
        {
            base.OnStop();
            this.ViewModel.OnViewModelWillDisappear();
            this.UnregisterAsHost();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void RegisterAsHost()
        {
            var presenter = Mvx.Resolve<INMSupportFragmentHostsSupportingPresenter>();
            presenter.RegisterHost(this);
        }

        private void UnregisterAsHost()
        {
            var presenter = Mvx.Resolve<INMSupportFragmentHostsSupportingPresenter>();
            presenter.UnregisterHost(this);
        }

        protected void ExecutePendingViewModelRequests()
        {
            // The flag is cleared before the loop, so any ShowRequest triggered while the queue is
            // replayed goes straight through instead of being added to the dictionary being
            // enumerated.
            this._shouldDelayIncomingViewModelRequests = false;

            foreach (MvxViewModelRequest request in this._pendingRequests.Keys)
            {
                var fragment = this._pendingRequests[request];
                this.ShowRequestImmediately(request, fragment);
            }

            // The queue is cleared only after the loop, because removing entries during the
            // foreach would invalidate the enumeration.
            this._pendingRequests.Clear();
        }

        public virtual bool CanShowRequest(MvxViewModelRequest request)
        {
            return false;
        }

        public virtual bool ShowCachedFragmentIfAvailable(MvxViewModelRequest request)
        {
            return false;
        }

        public virtual void ShowRequest(MvxViewModelRequest request, Fragment fragment)
        {
            if (this._shouldDelayIncomingViewModelRequests)
            {
                // While delayed, a request for a key already in the queue overwrites its fragment.
                this._pendingRequests[request] = fragment;
                return;
            }

            this.ShowRequestImmediately(request, fragment);
        }

        public virtual void ShowRequestImmediately(MvxViewModelRequest request, Fragment fragment)
        {
        }

        public virtual bool CanCloseViewModel(IMvxViewModel viewModel)
        {
            return false;
        }

        // Can be overridden by subclasses.
        public virtual void CloseViewModel(IMvxViewModel viewModel)
        {
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // MvvmCross doesn't seem to support ActivityResultRequests directly.
            // Thus, we are publishing a Message instead.

            var messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish(new NMActivityResultMessage(this, requestCode, resultCode, data));
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            var messenger = Mvx.Resolve<IMvxMessenger>();
            // Permission results follow the same route as activity results; subscribers can match
            // a result to their request by the requestCode.
            messenger.Publish(new NMPermissionRequestResultMessage(this, requestCode, permissions, grantResults));
        }
    }

    public abstract class NMAppCompatActivity<TViewModel> : NMAppCompatActivity
        where TViewModel : NMViewModel
    {
        // Would be great if we could declare 'new' the base class property's setter.
        // Unfortunately, AFAIK, this is not possible.
        public new TViewModel ViewModel
        {
            // Throws InvalidCastException if the base property holds an NMViewModel of another
            // subtype.
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }
    }
}
