/*
 * Record of one tracking event: its own id, name, parameter, creation time, device id and whether
 * an internet connection was available. Every value comes from the constructor, and the private
 * setters keep them from being changed outside the class.
 */
using System;

namespace ZendaTra.Core
{
    public class TrackingEvent
    {
        public TrackingEvent(Guid eventId, string eventName, string eventParameter, DateTime createdAt, Guid deviceId, bool wasInternetConnectionAvailable)
        {
            EventId = eventId;
            EventName = eventName;
            EventParameter = eventParameter;
            CreatedAt = createdAt;
            DeviceId = deviceId;
            WasInternetConnectionAvailable = wasInternetConnectionAvailable;
        }

        public Guid EventId { private set; get; }

        public string EventName { private set; get; }

        public string EventParameter { private set; get; }

        public DateTime CreatedAt { private set; get; }

        public Guid DeviceId { private set; get; }

        public bool WasInternetConnectionAvailable { private set; get; }
    }
}
