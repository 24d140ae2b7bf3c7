/*
 * Makes sure a device id exists, accepts events to track, and processes the pending ones.
 */
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface ITrackingProcessService
	{
		Task GenerateAndStoreDeviceIdIfNecessary();
		Task TrackEvent(TrackingEvent trackingEvent);
		Task ProcessPendingEvents();
	}
}
