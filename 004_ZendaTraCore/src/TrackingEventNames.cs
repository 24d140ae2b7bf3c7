/*
 * Event name strings used by TrackingService. EV_ names mark user actions, MD_ names facts about
 * the phone, and LC_ names level-control info and measurements. These values end up in the
 * recorded events, so changing one changes the recorded data.
 */
namespace ZendaTra.Core
{
	public static class TrackingEventNames
	{
		public const string EVTrackingStatistics = "EV_TrackingStatistics";
		public const string EVAddLevelControl = "EV_AddLC";
		public const string EVSaveConfig = "EV_SaveConfig";
		public const string EVConfigFailedAction = "EV_ConfigFailedAction";
		public const string EVMeasureRefresh = "EV_MeasureRefresh";
		public const string EVMeasureInitialize = "EV_MeasureInitialize";
		public const string EVDeleteLevelControl = "EV_DeleteLevelControl";
        public const string MDNumberConnectedLevelControls = "MD_NumberConnectedLC";
		public const string MDInfo = "MD_Info";
		public const string MDFDB = "MD_FDB";
		public const string LCInfo = "LC_Info";
		public const string LCMeasure = "LC_Measure";
	}
}
