// Stand-in for Xamarin.Firebase.Analytics (not to be had here): a plain analytics service that keeps
// every event it is given as one line ("name key=value ...") and prints that line. While collection
// is switched off events are dropped, as Firebase drops them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public class FirebaseAnalytics : Java.Lang.Object
	{
		private static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();
		private static readonly List<string> _loggedEvents = new List<string>();
		private static bool _isCollectionEnabled = true;

		/// <summary>The events kept so far, oldest first, one line each.</summary>
		public static IList<string> LoggedEvents
		{
			get
			{
				lock (_loggedEvents)
				{
					return _loggedEvents.ToList();
				}
			}
		}

		public static bool IsCollectionEnabled => _isCollectionEnabled;

		public static FirebaseAnalytics GetInstance(Context context) => _instance;

		public void SetAnalyticsCollectionEnabled(bool enabled) => _isCollectionEnabled = enabled;

		public void LogEvent(string name, Bundle parameters)
		{
			if (!_isCollectionEnabled)
			{
				return;
			}
			var line = name;
			if (parameters != null)
			{
				foreach (var key in parameters.KeySet().OrderBy(k => k, StringComparer.Ordinal))
				{
					line += " " + key + "=" + parameters.GetString(key);
				}
			}
			lock (_loggedEvents)
			{
				_loggedEvents.Add(line);
			}
			Console.WriteLine("Analytics: " + line);
		}
	}
}
