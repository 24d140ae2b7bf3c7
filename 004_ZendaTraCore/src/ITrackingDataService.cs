/*
 * Persists the tracking device id and a store of tracking events. Events are saved plain or with a
 * send-failure timestamp, taken out oldest first from either group, counted, listed, or deleted in
 * bulk by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using QuasaDex.Data.Core.UserPreferences;

namespace ZendaTra.Core
{
	public interface ITrackingDataService
	{
		Task<Guid?> GetDeviceId();
		Task SetDeviceId(Guid deviceId);

		Task InsertOrReplaceEvent(TrackingEvent trackingEvent);
		Task InsertOrReplaceEventWithFailureTimeStamp(TrackingEvent trackingEvent, DateTime sendFailureTimeStamp);

		Task<TrackingEvent> GetAndRemoveOldestEventWithoutSendFailure();
		Task<TrackingEvent> GetAndRemoveEventWithOldestSendFailureTimeStamp();

		Task<int> GetEventCount();
		Task<IList<TrackingEvent>> GetAllEvents();
		Task DeleteAllById(IList<Guid> eventIds);
	}
}
