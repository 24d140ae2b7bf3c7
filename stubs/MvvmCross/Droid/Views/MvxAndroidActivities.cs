// Stand-in for MvvmCross 5's Android activity support (not served here): the view contracts of
// activities, the lifetime monitor and the top-activity tracking that MvvmCross's activities
// drive from their lifecycle, and the splash screen that runs the setup and then the app start.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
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

    public interface IMvxAndroidActivityLifetimeListener
    {
        void OnCreate(Activity activity);
        void OnStart(Activity activity);
        void OnResume(Activity activity);
        void OnPause(Activity activity);
        void OnStop(Activity activity);
        void OnDestroy(Activity activity);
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

        public virtual void OnResume(Activity activity)
        {
        }

        public virtual void OnPause(Activity activity)
        {
        }

        public virtual void OnStop(Activity activity)
        {
        }

        public virtual void OnDestroy(Activity activity)
        {
        }
    }

    internal enum MvxActivityEvent
    {
        Create,
        Start,
        Resume,
        Pause,
        Stop,
        Destroy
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

        /// <summary>Tells the tracker and the lifetime listener (when the setup has made them).</summary>
        public static void Report(Activity activity, MvxActivityEvent activityEvent)
        {
            IMvxAndroidCurrentTopActivity current;
            var tracker = Mvx.TryResolve(out current) ? current as MvxAndroidActivityTracker : null;
            tracker?.Track(activity, activityEvent);
            IMvxAndroidActivityLifetimeListener listener;
            if (!Mvx.TryResolve(out listener))
            {
                return;
            }
            switch (activityEvent)
            {
                case MvxActivityEvent.Create: listener.OnCreate(activity); break;
                case MvxActivityEvent.Start: listener.OnStart(activity); break;
                case MvxActivityEvent.Resume: listener.OnResume(activity); break;
                case MvxActivityEvent.Pause: listener.OnPause(activity); break;
                case MvxActivityEvent.Stop: listener.OnStop(activity); break;
                default: listener.OnDestroy(activity); break;
            }
        }

        private void Track(Activity activity, MvxActivityEvent activityEvent)
        {
            if (activityEvent == MvxActivityEvent.Destroy)
            {
                _live.Remove(activity);
                if (Activity == activity)
                {
                    Activity = _live.LastOrDefault(a => !a.IsFinishing);
                }
                return;
            }
            if (!_live.Contains(activity))
            {
                _live.Add(activity);
            }
            if (activityEvent == MvxActivityEvent.Create || activityEvent == MvxActivityEvent.Start || activityEvent == MvxActivityEvent.Resume)
            {
                Activity = activity;
            }
        }
    }

    /// <summary>
    /// The launcher: shows its layout, runs the app's Setup (once per process) and, when it is
    /// resumed, the app start (IMvxAppStart).
    /// </summary>
    public abstract class MvxSplashScreenActivity : Activity, IMvxAndroidSplashScreenActivity
    {
        private readonly int _resourceId;
        private bool _appStarted;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (_resourceId != 0)
            {
                SetContentView(_resourceId);
            }
            MvxAndroidSetupSingleton.EnsureInitialized(this);
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Create);
        }

        protected override void OnStart()
        {
            base.OnStart();
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Start);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Resume);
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

        protected override void OnPause()
        {
            base.OnPause();
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Stop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MvxAndroidActivityTracker.Report(this, MvxActivityEvent.Destroy);
        }
    }
}
