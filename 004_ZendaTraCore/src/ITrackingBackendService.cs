/*
 * Sends one TrackingEvent to the backend asynchronously.
 */
using System.Threading.Tasks;

namespace ZendaTra.Core
{
	public interface ITrackingBackendService
	{
		Task SendEventToBackend(TrackingEvent trackingEvent);
	}
}
