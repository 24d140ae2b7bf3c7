/*
 * Stores tracking events in a Realm database and the device id in secure user preferences, and
 * runs every operation as a thread-pool task. Events are TrackingEventEntry rows, and one table
 * serves two queues. The first holds entries without a failure stamp, ordered by creation time.
 * The second holds entries with a stamp, ordered by that stamp. The GetAndRemove methods copy the
 * chosen entry into a TrackingEvent and then delete it. From then on, the caller holds the only
 * copy and must write it back if delivery fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using QuasaDex.Security.Core.SecureStorage;
using Realms;

namespace ZendaTra.Core
{
    public class TrackingDataService : ITrackingDataService
    {
        private const string DeviceIdKey = "DeviceId";

        private readonly INMSecureUserPreferencesService _secureUserPreferencesService;

        public TrackingDataService(INMSecureUserPreferencesService secureUserPreferencesService)
        {
            _secureUserPreferencesService = secureUserPreferencesService;
        }

        public Task<Guid?> GetDeviceId()
        {
            return Task.Run<Guid?>(() =>
                {
                    string storedGuid = _secureUserPreferencesService.GetString(DeviceIdKey);
                    if (storedGuid == null)
                    {
                        return null;
                    }

                    // Guid.Parse throws on text that is not a GUID, which faults the task instead
                    // of returning null.
                    return Guid.Parse(storedGuid);
                });
        }

        public Task SetDeviceId(Guid guid)
        {
            // The id is stored in Guid's default hyphenated format, which Guid.Parse in
            // GetDeviceId reads back.
            return Task.Run(() => _secureUserPreferencesService.PutString(DeviceIdKey, guid.ToString()));
        }

        public Task InsertOrReplaceEvent(TrackingEvent trackingEvent)
        {
            return Task.Run(() =>
            {
                // A fresh Realm instance is opened inside the work item because Realm instances
                // are tied to the thread that opened them, and the pool thread is arbitrary.
                Realm realm = Realm.GetInstance();
                realm.Write(() => realm.Add(CreateTrackingEventEntryFromTrackingEvent(trackingEvent)));
            });
        }

        public Task InsertOrReplaceEventWithFailureTimeStamp(TrackingEvent trackingEvent, DateTime failureTimeStamp)
        {
            return Task.Run(() =>
                {
                    Realm realm = Realm.GetInstance();
                    var eventEntry = CreateTrackingEventEntryFromTrackingEvent(trackingEvent);
                    // The DateTime converts implicitly to DateTimeOffset. A UTC value, as
                    // TrackingProcessService passes, gets offset zero.
                    eventEntry.LastSendFailureTimeStamp = failureTimeStamp; // entry could be a new one, therefore set here the send failure stamp

                    realm.Write(() => realm.Add(eventEntry));
                });
        }

        public Task<TrackingEvent> GetAndRemoveOldestEventWithoutSendFailure()
        {
            return Task.Run(() =>
                {
                    Realm realm = Realm.GetInstance();
                    // A null failure stamp means the event has never failed to send, and the
                    // oldest such event is chosen by CreatedAt. On an empty queue this yields
                    // null; the conversion then returns null and the delete is skipped.
                    TrackingEventEntry nextLastUnsentEventEntry =
                        realm.All<TrackingEventEntry>().Where(e => e.LastSendFailureTimeStamp == null)
                            .OrderBy(e => e.CreatedAt)
                            .FirstOrDefault();
                    // The entry is copied before DeleteTrackingEvent runs, because a removed Realm
                    // object can no longer be read.
                    var result = CreateTrackingEventFromTrackingEventEntry(nextLastUnsentEventEntry);

                    // The read above happens outside the write transaction opened in
                    // DeleteTrackingEvent, so selecting and removing are two separate steps.
                    DeleteTrackingEvent(realm, nextLastUnsentEventEntry);

                    return result;
                });
        }

        public Task<TrackingEvent> GetAndRemoveEventWithOldestSendFailureTimeStamp()
        {
            return Task.Run(() =>
                {
                    Realm realm = Realm.GetInstance();
                    // The stalest failure is retried first. With stamps t1 earlier than t2, the t1
                    // entry comes back first, and an event re-stored with a new stamp moves to the
                    // back.
                    TrackingEventEntry nextFailedEventEntry =
                        realm.All<TrackingEventEntry>()
                            .Where(e => e.LastSendFailureTimeStamp != null)
                            .OrderBy(e => e.LastSendFailureTimeStamp)
                            .FirstOrDefault();
                    var result = CreateTrackingEventFromTrackingEventEntry(nextFailedEventEntry);

                    DeleteTrackingEvent(realm, nextFailedEventEntry);

                    return result;
                });
        }

        public Task<int> GetEventCount()
        {
            return Task.Run(() =>
                {
                    Realm realm = Realm.GetInstance();
                    // Counts both queues together, failed and never-failed.
                    return realm.All<TrackingEventEntry>().Count();
                });
        }

        public Task<IList<TrackingEvent>> GetAllEvents()
        {
            return Task.Run(() =>
                {
                    Realm realm = Realm.GetInstance();
                    // No ordering is applied, so the list follows the store's own order.
                    // TrackingProcessService trims from the end of this list, so this order
                    // decides which events it drops.
                    var resultRealmList = realm.All<TrackingEventEntry>().ToList();

                    IList<TrackingEvent> result = new List<TrackingEvent>();
                    foreach (var trackingEventEntry in resultRealmList)
                    {
                        result.Add(CreateTrackingEventFromTrackingEventEntry(trackingEventEntry));
                    }

                    return result;
                });
        }

        /// <summary>
        /// All removals share one transaction, so either every listed entry is deleted or none is;
        /// an id with no stored entry (already removed) is skipped.
        /// </summary>
        public Task DeleteAllById(IList<Guid> eventIds)
        {
            return Task.Run(() =>
                {
                    var realm = Realm.GetInstance();
                    using (var transaction = realm.BeginWrite())
                    {
                        foreach (var eventId in eventIds)
                        {
                            var trackingEventEntry =
                                realm.All<TrackingEventEntry>()
                                    .Where(e => e.EventId == eventId.ToString())
                                    .FirstOrDefault();
                            if (trackingEventEntry != null)
                            {
                                realm.Remove(trackingEventEntry);
                            }
                        }
                        transaction.Commit();
                    }
                });
        }

        /// <summary>
        /// A null event maps to a null entry.
        /// </summary>
        private TrackingEventEntry CreateTrackingEventEntryFromTrackingEvent(TrackingEvent trackingEvent)
        {
            if (trackingEvent == null)
            {
                return null;
            }

            return new TrackingEventEntry(trackingEvent.EventId.ToString(),
                trackingEvent.EventName,
                trackingEvent.EventParameter,
                trackingEvent.CreatedAt,
                trackingEvent.DeviceId.ToString(),
                trackingEvent.WasInternetConnectionAvailable);
        }

        private TrackingEvent CreateTrackingEventFromTrackingEventEntry(TrackingEventEntry trackingEventEntry)
        {
            if (trackingEventEntry == null)
            {
                return null;
            }

            return new TrackingEvent(Guid.Parse(trackingEventEntry.EventId),
                trackingEventEntry.EventName,
                trackingEventEntry.EventParameter,
                trackingEventEntry.CreatedAt.UtcDateTime,
                Guid.Parse(trackingEventEntry.DeviceId),
                trackingEventEntry.WasInternetConnectionAvailable);
        }

        /// <summary>
        /// Does nothing for null, so the GetAndRemove methods can call it on an empty queue without
        /// checking first.
        /// </summary>
        private void DeleteTrackingEvent(Realm realm, TrackingEventEntry trackingEventEntry)
        {
            if (trackingEventEntry == null)
            {
                return;
            }

            using (var transaction = realm.BeginWrite())
            {
                realm.Remove(trackingEventEntry);
                transaction.Commit();
            }
        }
    }
}
