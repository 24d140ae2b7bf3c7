using System.Net.Http;

namespace QuasaDex.Network.Core.Http
{
    /// <summary>
    /// Hands out one shared HttpClient per identifier; callers without an identifier share the
    /// default client.
    /// </summary>
    public interface INMHttpClientPool
    {
        HttpClient GetOrCreateHttpClient(string identifier = null);
    }
}
