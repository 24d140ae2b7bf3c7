/*
 * Shared string keys and an event name for logging analytics events and screen views.
 */
namespace QuasaDex.FirebaseAnalytics.Core
{
    public static class Constants
    {
        public const string EventActionKey = "action";
        public const string EventLabelKey = "label";
        public const string ScreenNameParameterKey = "screen_name";
        public const string ScreenLogEventName = "nm_screen_view";
    }
}
