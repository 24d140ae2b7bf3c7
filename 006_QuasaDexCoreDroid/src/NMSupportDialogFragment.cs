/*
 * Provides a dialog fragment base whose NMViewModel is told when the dialog starts and stops.
 * OnStart first clears the multiple-view-model cache entry for the view model's type under
 * singleInstanceCache, then calls OnViewModelWillAppear. OnStop calls OnViewModelWillDisappear.
 * The generic subclass narrows ViewModel to a concrete type.
 */
using Android.OS;
using MvvmCross.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using QuasaDex.Core.Core;
using QuasaDex.Core.Droid.Fragging;
using QuasaDex.Core.Droid.Fragging.Fragments;

namespace QuasaDex.Core.Droid
{

    [MvxOwnedViewModelFragment]
    public class NMSupportDialogFragment : MvxDialogFragment
    {
        private const string LogTag = nameof(NMSupportDialogFragment);

        /// <summary>
        /// The getter throws InvalidCastException if the bound view model is not an NMViewModel.
        /// </summary>
        public new NMViewModel ViewModel
        {
            get { return (NMViewModel)base.ViewModel; }
            set { base.ViewModel = (IMvxViewModel)value; }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

       
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }

        public override void OnStart()
        {
            base.OnStart();
            // ViewModel must be set by this point, because both calls dereference it.
            this.RemoveViewModelFromCacheIfNecessary();

            this.ViewModel.OnViewModelWillAppear();
        }

        /// <summary>
        /// Clears what the save-state extension in NMSupportFragment cached under the same key.
        /// </summary>
        private void RemoveViewModelFromCacheIfNecessary()
        {
            var mvxSimpleViewModelCache = Mvx.Resolve<IMvxMultipleViewModelCache>();
            mvxSimpleViewModelCache.GetAndClear(this.ViewModel.GetType(), "singleInstanceCache");
        }

        public override void OnStop()
        {
            base.OnStop();

            this.ViewModel.OnViewModelWillDisappear();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }       

    }

    /// <summary>
    /// The setter accepts only TViewModel, and the getter casts back to it.
    /// </summary>
    public abstract class NMSupportDialogFragment<TViewModel> : NMSupportDialogFragment
        where TViewModel : NMViewModel
    {
        public new TViewModel ViewModel
        {
            get { return (TViewModel)base.ViewModel; }
            set { base.ViewModel = value; }
        }

    }
}
