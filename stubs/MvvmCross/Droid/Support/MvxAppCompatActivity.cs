// Stand-in for MvvmCross 5's Support.V7 AppCompat activity (not served here): an activity whose
// view model comes from the request in its intent (or from the view-model cache when its state is
// restored) and whose layout is bind-inflated against that view model; its base reports its
// lifecycle to MvvmCross's lifetime monitor and top-activity tracking.
using System;
using Android.OS;
using Android.Runtime;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    public class MvxAppCompatActivity : MvxLifecycleReportingActivity, IMvxAndroidView
    {
        protected MvxAppCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        protected MvxAppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get { return BindingContext.DataContext as IMvxViewModel; }
            set { BindingContext.DataContext = value; }
        }

        /// <summary>The layout is inflated with its MvxBind bindings to the view model.</summary>
        public override void SetContentView(int layoutResID)
        {
            SetContentView(this.BindingInflate(layoutResID, null));
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (ViewModel == null)
            {
                ViewModel = LoadViewModel(bundle);
            }
        }

        private IMvxViewModel LoadViewModel(Bundle bundle)
        {
            IMvxSingleViewModelCache cache;
            var cached = bundle != null && Mvx.TryResolve(out cache) ? cache.GetAndClear(bundle) : null;
            if (cached != null)
            {
                return cached;
            }
            var request = Mvx.Resolve<IMvxAndroidViewsContainer>().GetRequestFromIntent(Intent)
                          ?? new MvxViewModelRequest(Mvx.Resolve<IMvxViewModelTypeFinder>().FindTypeOrNull(GetType()), null);
            return request.ViewModelType == null ? null : Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            BindingContext.ClearAllBindings();
        }

        /// <summary>Keeps the view model's saved state and the view model itself for a re-creation.</summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            IMvxSavedStateConverter converter;
            if (ViewModel == null || !Mvx.TryResolve(out converter))
            {
                return;
            }
            converter.Write(outState, this.CreateSaveStateBundle());
            Mvx.Resolve<IMvxSingleViewModelCache>().Cache(ViewModel, outState);
        }
    }
}
