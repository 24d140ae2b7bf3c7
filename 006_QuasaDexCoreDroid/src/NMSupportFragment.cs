/*
 * Provides a fragment base that turns lifecycle and hide/show events into paired OnShown and
 * OnHidden calls. By default these forward to the view model's OnViewModelWillAppear and
 * OnViewModelWillDisappear. A private _isShown flag keeps the pair from repeating, so OnStart,
 * OnHiddenChanged and OnStop can each trigger them without double calls. Visibility at save time
 * goes into the state bundle, so a fragment that was hidden at save does not report itself as
 * shown on its next start. The extension HandleSaveInstanceStateCalled writes the view's
 * save-state bundle through the saved-state converter and caches the view model under
 * singleInstanceCache. Both fragment bases clear that entry again in OnStart.
 */
using Android.OS;
using MvvmCross.Droid;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;
using QuasaDex.Core.Core;
using QuasaDex.Core.Droid.Fragging;
using QuasaDex.Core.Droid.Fragging.Fragments;
using MvvmCross.Droid.Shared.Fragments;

namespace QuasaDex.Core.Droid
{
    public static class NMIMvxFragmentViewExtensionMethods
    {
        // Copied from Cirrious.MvvmCross.Droid.Support.V4.MvxFragment.HandleSaveInstanceStateCalled:
        // Needs to be done, because our activities/fragments are not MvxActivity/MvxFragment.
        public static void HandleSaveInstanceStateCalled(this IMvxFragmentView view, Bundle outState)
        {
            // Nothing is written when the view has no save-state bundle, and only a warning is
            // traced when no converter is registered.
            var saveStateBundle = view.CreateSaveStateBundle();
            if (saveStateBundle != null)
            {
                IMvxSavedStateConverter mvxSavedStateConverter;
                if (!Mvx.TryResolve<IMvxSavedStateConverter>(out mvxSavedStateConverter))
                {
                    MvxTrace.Warning("Saved state converter not available - saving state will be hard");
                }
                else
                {
                    mvxSavedStateConverter.Write(outState, saveStateBundle);
                }                   
            }

            // Cache all view models in single instance cache
            var mvxMultiViewModelCache = Mvx.Resolve<IMvxMultipleViewModelCache>();
            // Uses the same key that OnStart of both fragment bases clears for the view model's
            // type, so the entry is removed again on the next start.
            mvxMultiViewModelCache.Cache(view.ViewModel, "singleInstanceCache");
        }
    }

    [MvxOwnedViewModelFragment]
    public class NMSupportFragment : MvxFragment
    {
        private const string LogTag = nameof(NMSupportFragment);

        private const string IsVisibleSavedStateKey = "IsVisibleSavedStateKey";
        /// <summary>
        /// Starts true, so a newly created fragment reports itself shown on its first start.
        /// </summary>
        private bool _wasFragmentVisibleBeforeDestroy = true;
        /// <summary>
        /// True after OnShown and false after OnHidden; it guards both against repeats.
        /// </summary>
        private bool _isShown;

        public new NMViewModel ViewModel
        {
            get { return (NMViewModel)base.ViewModel; }
            set { base.ViewModel = (IMvxViewModel)value; }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                // GetBoolean returns false when the key is absent.
                _wasFragmentVisibleBeforeDestroy = savedInstanceState.GetBoolean(IsVisibleSavedStateKey);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Also updated without recreation, so a later stop and start uses the visibility from
            // the last save.
            _wasFragmentVisibleBeforeDestroy = this.IsVisible;

            outState.PutBoolean(IsVisibleSavedStateKey, this.IsVisible);
        }

        public override void OnStart()
        {
            base.OnStart();
            this.RemoveViewModelFromCacheIfNecessary();

            if (_wasFragmentVisibleBeforeDestroy)
            {
                NotifyOnShown();
            }
        }

        /// <summary>
        /// Hide and show through fragment transactions map straight onto the guarded notifications.
        /// </summary>
        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
            {
                NotifyOnHidden();
            }
            else
            {
                NotifyOnShown();
            }
        }

        private void RemoveViewModelFromCacheIfNecessary()
        {
            var mvxSimpleViewModelCache = Mvx.Resolve<IMvxMultipleViewModelCache>();
            mvxSimpleViewModelCache.GetAndClear(this.ViewModel.GetType(), "singleInstanceCache");
        }

        public override void OnStop()
        {
            base.OnStop();

            // A no-op when OnShown never ran, because the _isShown guard checks it.
            NotifyOnHidden();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        private void NotifyOnShown()
        {
            if (!_isShown)
            {
                // The flag is set before the virtual call, so a reentrant call made from OnShown
                // does nothing.
                _isShown = true;
                this.OnShown();
            }
        }

        private void NotifyOnHidden()
        {
            if (_isShown)
            {
                _isShown = false;
                this.OnHidden();
            }
        }

        /// <summary>
        /// An override that does not call base stops the view model from hearing about appearing;
        /// the same holds for OnHidden.
        /// </summary>
        public virtual void OnShown()
        {
            this.ViewModel.OnViewModelWillAppear();
        }

        public virtual void OnHidden()
        {
            this.ViewModel.OnViewModelWillDisappear();
        }

    }

    public abstract class NMSupportFragment<TViewModel> : NMSupportFragment
        where TViewModel : NMViewModel
    {
        /// <summary>
        /// The setter accepts only TViewModel, and the getter casts back to it.
        /// </summary>
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

    }
}
