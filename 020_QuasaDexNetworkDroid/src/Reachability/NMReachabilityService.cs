using System.Net.NetworkInformation;
using System.Threading.Tasks;
using QuasaDex.Network.Core.Reachability;

namespace QuasaDex.Network.Droid.Reachability
{
	/// <summary>
	/// Online when a network interface other than loopback is up.
	/// </summary>
	public class NMReachabilityService : INMReachabilityService
	{
		public Task<bool> IsInternetConnectionAvailableAsync()
		{
			return Task.FromResult(NetworkInterface.GetIsNetworkAvailable());
		}
	}
}
