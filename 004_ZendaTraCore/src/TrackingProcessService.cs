/*
 * Coordinates storing and delivering tracking events. Each tracked event is stored, the store is
 * trimmed to a cap, and then pending events are sent. The drain first sends never-failed events,
 * oldest first, and then retries failed ones, oldest failure first. Each event is removed from
 * storage before its send and written back with a failure stamp if the send throws. A lock-guarded
 * flag keeps a single drain running per instance, so a concurrent call returns at once.
 */
using System;
using System.Threading.Tasks;

namespace ZendaTra.Core
{
    public class TrackingProcessService : ITrackingProcessService
    {
        /// <summary>
        /// Upper bound on stored events; anything beyond it is deleted in
        /// RemoveOldEntriesIfLimitIsReached.
        /// </summary>
        private const int MaxStoredEvents = 1000;

        private readonly ITrackingDataService _trackingDataService;
        private readonly ITrackingBackendService _trackingBackendService;

        /// <summary>
        /// Set and cleared only under the lock. The flag, not the lock, spans the awaits, because
        /// await cannot appear inside a lock block.
        /// </summary>
        private bool _isProcessingPendingEvents;
        private readonly object _isProcessingPendingEventsLock = new object();

        public TrackingProcessService(ITrackingDataService trackingDataService,
            ITrackingBackendService trackingBackendService)
        {
            _trackingDataService = trackingDataService;
            _trackingBackendService = trackingBackendService;
        }

        /// <summary>
        /// A device id is created only when none is stored, so an existing id is kept on later
        /// calls.
        /// </summary>
        public async Task GenerateAndStoreDeviceIdIfNecessary()
        {
            var storedGuid = await _trackingDataService.GetDeviceId();
            if (!storedGuid.HasValue)
            {
                await _trackingDataService.SetDeviceId(Guid.NewGuid());
            }
        }

        public async Task TrackEvent(TrackingEvent trackingEvent)
        {
            await _trackingDataService.InsertOrReplaceEvent(trackingEvent);
            await RemoveOldEntriesIfLimitIsReached();

            // If another drain is already running, this returns at once. That loop queries the
            // store again after each successful send, so it can still pick up the new event.
            await ProcessPendingEvents();
        }

        public async Task ProcessPendingEvents()
        {
            lock (_isProcessingPendingEventsLock)
            {
                if (_isProcessingPendingEvents)
                {
                    return;
                }

                _isProcessingPendingEvents = true;
            }

            TrackingEvent oldestUnsentEvent = await _trackingDataService.GetAndRemoveOldestEventWithoutSendFailure();
            while (oldestUnsentEvent != null)
            {
                try
                {
                    await _trackingBackendService.SendEventToBackend(oldestUnsentEvent);
                    // Sent: if reading the next event fails, there is nothing to write back.
                    oldestUnsentEvent = null;

                    oldestUnsentEvent = await _trackingDataService.GetAndRemoveOldestEventWithoutSendFailure();
                }
                catch (Exception)
                {
                    // An event that was removed from storage but not sent must be written back
                    // here or it would be lost.
                    if (oldestUnsentEvent != null)
                    {
                        // The failure stamp moves the event into the retry queue, so the next
                        // run's first phase no longer picks it.
                        await _trackingDataService.InsertOrReplaceEventWithFailureTimeStamp(oldestUnsentEvent,
                            DateTime.UtcNow);
                    }

                    lock (_isProcessingPendingEventsLock)
                    {
                        _isProcessingPendingEvents = false;
                    }
                    // After a first-phase failure, the run ends here and the retry phase is
                    // skipped.
                    return;
                }
            }

            TrackingEvent nextFailedSentEvent =
                await _trackingDataService.GetAndRemoveEventWithOldestSendFailureTimeStamp();
            while (nextFailedSentEvent != null)
            {
                try
                {
                    await _trackingBackendService.SendEventToBackend(nextFailedSentEvent);
                    nextFailedSentEvent = null;

                    nextFailedSentEvent = await _trackingDataService.GetAndRemoveEventWithOldestSendFailureTimeStamp();
                }
                catch (Exception)
                {
                    if (nextFailedSentEvent != null)
                    {
                        // The fresh stamp makes this the newest failure, so the next run retries
                        // the other failed events before it.
                        await _trackingDataService.InsertOrReplaceEventWithFailureTimeStamp(nextFailedSentEvent,
                            DateTime.UtcNow);
                    }

                    break; // we need to break here to not create an endless loop
                }
            }

            lock (_isProcessingPendingEventsLock)
            {
                _isProcessingPendingEvents = false;
            }
        }

        private async Task RemoveOldEntriesIfLimitIsReached()
        {
            var allEvents = await _trackingDataService.GetAllEvents();
            if (allEvents.Count > MaxStoredEvents)
            {
                var eventsToDelete = new System.Collections.Generic.List<Guid>();
                // Worked example: with 1003 events, i runs 1002, 1001, 1000, so three events are
                // listed and 1000 remain. Which events these are depends on the order returned by
                // GetAllEvents.
                for (int i = allEvents.Count - 1; i >= MaxStoredEvents; --i)
                {
                    eventsToDelete.Add(allEvents[i].EventId);
                }

                // All ids are removed in one transaction, so the trim never leaves the store
                // partly cut.
                await _trackingDataService.DeleteAllById(eventsToDelete);
            }
        }
    }
}
