/*
 * Declares the analytics operations an implementation must provide: initializing with a starting
 * enabled state, toggling collection, logging events by category with string parameters, and
 * logging screen views.
 */
using System.Collections.Generic;


namespace QuasaDex.FirebaseAnalytics.Core
{
    public interface INMFirebaseAnalyticsService
    {
        void Initialize(bool initiallyEnabled);
        void SetFirebaseAnalyticsEnabled(bool enabled);
        void LogEvent(string category, IDictionary<string, string> parameters);

        /// <summary>
        /// The label parameter defaults to null, so callers may pass only a category and an action.
        /// </summary>
        [System.Obsolete("Should be used only when upgrading existing projects from Google Analytics to Firebase Analytics.")]
        void LogEvent(string category, string action, string label = null);
        void LogScreenView(string screenName);
    }
}
