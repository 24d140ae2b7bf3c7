// Stand-in for MvvmCross 5's Android activity support (not served here): the view contracts of
// activities, the lifetime monitor and the top-activity tracking that MvvmCross's activities
// drive from their lifecycle through one base, and the splash screen that runs the setup and then
// the app start.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Views
{
    public interface IMvxAndroidView : IMvxView, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
    }

    public interface IMvxAndroidView<TViewModel> : IMvxAndroidView, IMvxView<TViewModel> where TViewModel : class, IMvxViewModel
    {
    }

    public interface IMvxAndroidSplashScreenActivity
    {
    }

    /// <summary>The lifecycle events of MvvmCross's activities that the app's lifetime monitor hears.</summary>
    public interface IMvxAndroidActivityLifetimeListener
    {
        void OnCreate(Activity activity);
        void OnStart(Activity activity);
        void OnStop(Activity activity);
    }

    /// <summary>Hears the lifecycle of every MvvmCross activity once the setup has run.</summary>
    public class MvxAndroidLifetimeMonitor : IMvxAndroidActivityLifetimeListener
    {
        public virtual void OnCreate(Activity activity)
        {
        }

        public virtual void OnStart(Activity activity)
        {
        }

        public virtual void OnStop(Activity activity)
        {
        }
    }

    /// <summary>
    /// The activity on top (the one last created, started or resumed) and the live activities,
    /// as MvvmCross's activities report them.
    /// </summary>
    internal sealed class MvxAndroidActivityTracker : IMvxAndroidCurrentTopActivity
    {
        private readonly List<Activity> _live = new List<Activity>();

        public Activity Activity { get; private set; }

        public IList<Activity> LiveActivities => _live.ToList();

        public void OnShown(Activity activity)
        {
            if (!_live.Contains(activity))
            {
                _live.Add(activity);
            }
            Activity = activity;
        }

        public void OnDestroyed(Activity activity)
        {
            _live.Remove(activity);
            if (Activity == activity)
            {
                Activity = _live.LastOrDefault(a => !a.IsFinishing);
            }
        }
    }

    /// <summary>
    /// The base of MvvmCross's activities (the splash screen and MvxAppCompatActivity): it tells
    /// the top-activity tracking and the lifetime listener, once the setup has made them, of its
    /// lifecycle.
    /// </summary>
    public abstract class MvxLifecycleReportingActivity : AppCompatActivity
    {
        protected MvxLifecycleReportingActivity()
        {
        }

        protected MvxLifecycleReportingActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        private static MvxAndroidActivityTracker Tracker
        {
            get
            {
                IMvxAndroidCurrentTopActivity current;
                return Mvx.TryResolve(out current) ? current as MvxAndroidActivityTracker : null;
            }
        }

        private static IMvxAndroidActivityLifetimeListener Listener
        {
            get
            {
                IMvxAndroidActivityLifetimeListener listener;
                return Mvx.TryResolve(out listener) ? listener : null;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Tracker?.OnShown(this);
            Listener?.OnCreate(this);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Tracker?.OnShown(this);
            Listener?.OnStart(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Tracker?.OnShown(this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Listener?.OnStop(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Tracker?.OnDestroyed(this);
        }
    }

    /// <summary>
    /// The launcher: shows its layout, runs the app's Setup (once per process) and, when it is
    /// resumed, the app start (IMvxAppStart).
    /// </summary>
    public abstract class MvxSplashScreenActivity : MvxLifecycleReportingActivity, IMvxAndroidSplashScreenActivity
    {
        private readonly int _resourceId;
        private bool _appStarted;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        /// <summary>The setup runs before the base reports the creation, so that the tracking it makes hears of it.</summary>
        protected override void OnCreate(Bundle bundle)
        {
            if (_resourceId != 0)
            {
                SetContentView(_resourceId);
            }
            MvxAndroidSetupSingleton.EnsureInitialized(this);
            base.OnCreate(bundle);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_appStarted)
            {
                _appStarted = true;
                IMvxAppStart appStart;
                if (Mvx.TryResolve(out appStart))
                {
                    appStart.Start();
                }
                else
                {
                    MvxTrace.Warning("No IMvxAppStart registered: the app registers no start view model");
                }
            }
        }
    }
}
