/*
 * The shape of a tracking event for the backend: string event id, name and parameter text, log
 * time with offset, mobile device id, and whether the network was reachable when the event was
 * created.
 */
using System;

using Newtonsoft.Json;

namespace ZendaTra.Core
{
    public class TrackingEventBackendModel
    {
		public TrackingEventBackendModel(
			string eventId,
			string eventName,
			string eventParameter,
			DateTimeOffset logDate,
			string mobileDeviceId,
			bool reachable)
		{
			EventId = eventId;
			EventName = eventName;
			EventParameter = eventParameter;
			LogDate = logDate;
			MobileDeviceId = mobileDeviceId;
			Reachable = reachable;
		}
	
        public string EventId { get; set; }
        public string EventName { get; set; }
        public string EventParameter { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset together with the timestamp, which DateTime alone
        /// does not.
        /// </summary>
        public DateTimeOffset LogDate { get; set; }
        public string MobileDeviceId { get; set; }
        public bool Reachable { get; set; }
    }
}
