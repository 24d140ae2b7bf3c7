/*
 * Forwards analytics events from an MvvmCross Android app to Firebase Analytics, copying string
 * parameters into an Android Bundle for each call. No state is held: every call resolves the
 * application context through MvvmCross and gets the Firebase instance again, and Initialize only
 * sets whether collection is enabled.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;
using QuasaDex.FirebaseAnalytics.Core;

namespace QuasaDex.FirebaseAnalytics.Droid
{
    public class NMFirebaseAnalyticsService : INMFirebaseAnalyticsService
	{
        /// <summary>
        /// Evaluated on every access, so MvvmCross must have IMvxAndroidGlobals registered before
        /// the first call.
        /// </summary>
        private global::Firebase.Analytics.FirebaseAnalytics FirebaseAnalyticsInstance => global::Firebase.Analytics.FirebaseAnalytics.GetInstance(Context);
        private Context Context => Mvx.Resolve<IMvxAndroidGlobals>().ApplicationContext;

        public void Initialize(bool initiallyEnabled) => SetFirebaseAnalyticsEnabled(initiallyEnabled);

        public void SetFirebaseAnalyticsEnabled(bool enabled) => FirebaseAnalyticsInstance.SetAnalyticsCollectionEnabled(enabled);

        public void LogEvent(string category, IDictionary<string, string> parameters)
        {
            var bundle = new Bundle();

            // A null dictionary throws here, and each key becomes one string entry.
            foreach(var parameter in parameters)
            {
                bundle.PutString(parameter.Key, parameter.Value);
            }

            FirebaseAnalyticsInstance.LogEvent(category, bundle);
        }

        public void LogEvent(string category, string action, string label = null)
        {
            var bundle = new Bundle();
            bundle.PutString("action", action);
            bundle.PutString("label", label);

            FirebaseAnalyticsInstance.LogEvent(category, bundle);
        }

        public void LogScreenView(string screenName)
        {
            var bundle = new Bundle();
            bundle.PutString("screen_name", screenName);
            
            // Screen views are sent as an ordinary custom event named here.
            FirebaseAnalyticsInstance.LogEvent("nm_screen_view", bundle);
		}
    }
}
