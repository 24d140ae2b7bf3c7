// Stand-in for MvvmCross 5's Android presenter, views container and view-model caches (not served
// here): a request becomes an Intent for its view's activity with the request in the extras; a
// close hint finishes the activity that shows the view model.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        public virtual void Show(MvxViewModelRequest request)
        {
            var intent = Mvx.Resolve<IMvxAndroidViewsContainer>().GetIntentFor(request);
            // With no top activity this stub starts the intent from the application context;
            // MvvmCross's presenter instead logs a warning and starts nothing.
            var activity = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            if (activity != null)
            {
                activity.StartActivity(intent);
            }
            else
            {
                Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext.StartActivity(intent);
            }
        }

        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            var close = hint as MvxClosePresentationHint;
            if (close != null)
            {
                Close(close.ViewModelToClose);
                return;
            }
            MvxTrace.Warning("Hint ignored {0}", hint.GetType().Name);
        }

        /// <summary>Finishes the (newest) live activity whose view model this is.</summary>
        private static void Close(IMvxViewModel viewModel)
        {
            var tracker = Mvx.Resolve<IMvxAndroidCurrentTopActivity>() as MvxAndroidActivityTracker;
            // This stub finishes the newest live activity that shows the view model, wherever it
            // sits in the stack; MvvmCross's presenter finishes only the top activity, and only
            // when that activity's view model is this one.
            var activity = tracker?.LiveActivities.LastOrDefault(a => !a.IsFinishing && (a as IMvxView)?.ViewModel == viewModel);
            if (activity == null)
            {
                MvxTrace.Warning("No activity to close for {0}", viewModel?.GetType().Name);
                return;
            }
            activity.Finish();
        }
    }

    public interface IMvxAndroidViewsContainer : IMvxViewsContainer
    {
        Intent GetIntentFor(MvxViewModelRequest request);
        MvxViewModelRequest GetRequestFromIntent(Intent intent);
    }

    public class MvxAndroidViewsContainer : IMvxAndroidViewsContainer
    {
        private const string ExtrasKey = "MvxLaunchData";

        private readonly Context _applicationContext;
        private readonly Dictionary<Type, Type> _views = new Dictionary<Type, Type>();

        public MvxAndroidViewsContainer(Context applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public void Add(Type viewModelType, Type viewType)
        {
            _views[viewModelType] = viewType;
        }

        public Type GetViewType(Type viewModelType)
        {
            Type viewType;
            return viewModelType != null && _views.TryGetValue(viewModelType, out viewType) ? viewType : null;
        }

        public Intent GetIntentFor(MvxViewModelRequest request)
        {
            var viewType = GetViewType(request.ViewModelType);
            if (viewType == null)
            {
                throw new MvxException("View Type not found for " + request.ViewModelType);
            }
            var intent = new Intent(_applicationContext, viewType);
            intent.PutExtra(ExtrasKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(request));
            intent.AddFlags(ActivityFlags.NewTask);
            AdjustIntentForPresentation(intent, request);
            return intent;
        }

        /// <summary>The request an intent carries, or null for an intent made elsewhere (the launcher's).</summary>
        public MvxViewModelRequest GetRequestFromIntent(Intent intent)
        {
            var text = intent?.GetStringExtra(ExtrasKey);
            return text == null ? null : Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(text);
        }

        protected virtual void AdjustIntentForPresentation(Intent intent, MvxViewModelRequest request)
        {
        }
    }

    public interface IMvxSingleViewModelCache
    {
        void Cache(IMvxViewModel toCache, Bundle bundle);
        IMvxViewModel GetAndClear(Bundle bundle);
    }

    public interface IMvxMultipleViewModelCache
    {
        void Cache(IMvxViewModel toCache, string viewModelTag = "singleInstanceCache");
        IMvxViewModel GetAndClear(Type viewModelType, string viewModelTag = "singleInstanceCache");
    }

    /// <summary>View models kept by type and tag until taken.</summary>
    public class MvxMultipleViewModelCache : IMvxMultipleViewModelCache
    {
        private readonly Dictionary<KeyValuePair<Type, string>, IMvxViewModel> _cache = new Dictionary<KeyValuePair<Type, string>, IMvxViewModel>();

        public void Cache(IMvxViewModel toCache, string viewModelTag = "singleInstanceCache")
        {
            if (toCache != null)
            {
                _cache[new KeyValuePair<Type, string>(toCache.GetType(), viewModelTag)] = toCache;
            }
        }

        public IMvxViewModel GetAndClear(Type viewModelType, string viewModelTag = "singleInstanceCache")
        {
            IMvxViewModel viewModel;
            var key = new KeyValuePair<Type, string>(viewModelType, viewModelTag);
            if (viewModelType == null || !_cache.TryGetValue(key, out viewModel))
            {
                return null;
            }
            _cache.Remove(key);
            return viewModel;
        }
    }
}
