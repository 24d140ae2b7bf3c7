/*
 * Counts started activities to report whether the app is in the foreground or background, and
 * publishes messenger messages at launch, on entering the foreground and on entering the
 * background. OnStart and OnStop are expected in pairs for each activity, and a flag skips the
 * stop and start of a configuration-change restart so the count stays steady. When an activity
 * starts while the count is zero and it asks to prevent resume, it is finished and replaced by the
 * splash screen activity, which is found by scanning the loaded assemblies. Activities marked as
 * sensitive get the secure window flag when they are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Plugins.Messenger;
using QuasaDex.Core.Core;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;

namespace QuasaDex.Core.Droid
{
	public class NMAndroidLifetimeMonitor : MvxAndroidLifetimeMonitor, INMAndroidApplicationStateMonitor
	{
		/// <summary>
		/// Set when a splash screen activity starts and cleared by the first non-splash activity
		/// after it; while it is set, starts do not publish the foreground message.
		/// </summary>
		private bool _isLaunchingViaSplashScreen;

		private int _numberOfStartedActivities;

		/// <summary>
		/// True from the stop of an activity that a configuration change, such as a rotation,
		/// restarts until its new instance starts; neither changes the count.
		/// </summary>
		private bool _isChangingConfigurations;

		/// <summary>
		/// The state is Foreground while at least one activity has started and not stopped; a
		/// configuration-change restart leaves the count unchanged.
		/// </summary>
		public NMAndroidApplicationState ApplicationState
		{
			get
			{
				if (_numberOfStartedActivities > 0)
				{
					return NMAndroidApplicationState.Foreground;
				}
				return NMAndroidApplicationState.Background;
			}
		}

		public override void OnCreate(Activity activity)
		{
			base.OnCreate(activity);
			if (ContainsSensitiveContent(activity))
			{
				activity.Window.AddFlags(WindowManagerFlags.Secure);
			}
		}

		public override void OnStart(Activity activity)
		{
			base.OnStart(activity);
			if (_isChangingConfigurations)
			{
				_isChangingConfigurations = false;
				return;
			}
			// The resume check runs only when the app returns from the background with a count of
			// zero, so reopening the app onto a sensitive screen lands on the splash screen
			// instead. The count is still incremented below for the activity being replaced.
			if (_numberOfStartedActivities == 0 && ShouldPreventActivityResume(activity))
			{
				PreventActivityResume(activity);
			}
			else
			{
				// Only the first splash start publishes will-finish-launching; further splash
				// starts while the flag is set publish nothing.
				if (activity is IMvxAndroidSplashScreenActivity && !_isLaunchingViaSplashScreen)
				{
					_isLaunchingViaSplashScreen = true;
					NotifyAppWillFinishLaunching();
				}
				if (_isLaunchingViaSplashScreen)
				{
					// The first non-splash activity after the splash screen ends the launch phase
					// and publishes finished-launching instead of the foreground message.
					if (!(activity is IMvxAndroidSplashScreenActivity))
					{
						_isLaunchingViaSplashScreen = false;
						NotifyDidFinishLaunching();
					}
				}
				else if (_numberOfStartedActivities == 0)
				{
					// A count of zero outside the launch phase means the app is coming back from
					// the background.
					NotifyWillEnterForegroundBackground();
				}
			}
			_numberOfStartedActivities++;
		}

		protected virtual bool ContainsSensitiveContent(Activity activity)
		{
			INMPreventResumeView nMPreventResumeView = activity as INMPreventResumeView;
			return nMPreventResumeView != null && nMPreventResumeView.ContainsSensitiveContent;
		}

		protected virtual bool ShouldPreventActivityResume(Activity activity)
		{
			INMConditionalPreventResumeView nMConditionalPreventResumeView = activity as INMConditionalPreventResumeView;
			// Three things must hold: a splash screen type exists to redirect to, the activity
			// implements the prevent-resume interface, and its ShouldPreventResume is true if it
			// also implements the conditional interface.
			return GetSplashScreenType() != null && activity is INMPreventResumeView && (nMConditionalPreventResumeView == null || nMConditionalPreventResumeView.ShouldPreventResume);
		}

		private void PreventActivityResume(Activity activity)
		{
			Type splashScreenType = GetSplashScreenType();
			Intent intent = new Intent(activity, splashScreenType);
			// ClearTask, which works only with NewTask, drops the existing task so the user cannot
			// go back to the sensitive screen.
			intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
			activity.StartActivity(intent);
			activity.Finish();
		}

		/// <summary>
		/// Returns the first creatable type that implements the splash screen interface, taking
		/// assemblies in the order they are listed, or null if there is none. The search runs again
		/// on every call.
		/// </summary>
		protected virtual Type GetSplashScreenType()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly assembly in assemblies)
			{
				List<Type> list = assembly.CreatableTypes().Inherits<IMvxAndroidSplashScreenActivity>().ToList();
				if (list.Any())
				{
					return list.FirstOrDefault();
				}
			}
			return null;
		}

		public override void OnStop(Activity activity)
		{
			base.OnStop(activity);
			// A configuration-change stop leaves the count as it is, so a rotation neither reports
			// the background nor counts the restarted instance twice.
			if (activity.IsChangingConfigurations)
			{
				_isChangingConfigurations = true;
				return;
			}
			_numberOfStartedActivities--;
			// Only the stop of the last started activity reports the background.
			if (_numberOfStartedActivities == 0)
			{
				NotifyDidEnterBackground();
			}
		}

		private void NotifyAppWillFinishLaunching()
		{
			IMvxMessenger mvxMessenger = Mvx.Resolve<IMvxMessenger>();
			mvxMessenger.Publish(new NMAppWillFinishLaunchingMessage(this));
		}

		private void NotifyDidFinishLaunching()
		{
			IMvxMessenger mvxMessenger = Mvx.Resolve<IMvxMessenger>();
			mvxMessenger.Publish(new NMAppFinishedLaunchingMessage(this));
		}

		private void NotifyWillEnterForegroundBackground()
		{
			IMvxMessenger mvxMessenger = Mvx.Resolve<IMvxMessenger>();
			mvxMessenger.Publish(new NMAppWillEnterForegroundMessage(this));
		}

		private void NotifyDidEnterBackground()
		{
			IMvxMessenger mvxMessenger = Mvx.Resolve<IMvxMessenger>();
			mvxMessenger.Publish(new NMAppDidEnterBackgroundMessage(this));
		}
	}
}
