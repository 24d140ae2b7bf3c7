/*
 * A Realm-persisted row for one tracking event, keyed by the event's Guid in string form. Realm
 * uses the parameterless constructor to materialize stored rows; the other constructor copies the
 * event fields, leaving no failure stamp.
 */
using System;
using Realms;

namespace ZendaTra.Core
{
    public class TrackingEventEntry : RealmObject
    {
        [PrimaryKey]
        public string EventId { get; set; }

        public string EventName { get; set; }

        public string EventParameter { get; set; }

        public DateTimeOffset CreatedAt { get; set; }

        public string DeviceId { get; set; }

        public bool WasInternetConnectionAvailable { get; set; }

        /// <summary>
        /// Null means the event has not failed to send. Any value moves the row into the retry
        /// queue, which is ordered by this stamp.
        /// </summary>
        public DateTimeOffset? LastSendFailureTimeStamp { get; set; }

        public TrackingEventEntry()
        { }

        public TrackingEventEntry(string eventId, string eventName, string eventParameter, DateTimeOffset createdAt, string deviceId, bool wasInternetConnectionAvailable)
        {
            EventId = eventId;
            EventName = eventName;
            EventParameter = eventParameter;
            CreatedAt = createdAt;
            DeviceId = deviceId;
            WasInternetConnectionAvailable = wasInternetConnectionAvailable;
        }
    }
}
