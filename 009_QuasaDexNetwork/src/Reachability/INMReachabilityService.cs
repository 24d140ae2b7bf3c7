using System.Threading.Tasks;

namespace QuasaDex.Network.Core.Reachability
{
    /// <summary>
    /// Tells whether the device can reach the internet now.
    /// </summary>
    public interface INMReachabilityService
    {
        Task<bool> IsInternetConnectionAvailableAsync();
    }
}
