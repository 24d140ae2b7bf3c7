using System.Collections.Generic;
using System.Net.Http;

namespace QuasaDex.Network.Core.Http
{
    public class NMHttpClientPool : INMHttpClientPool
    {
        private const string DefaultIdentifier = "default";

        private readonly Dictionary<string, HttpClient> _clients = new Dictionary<string, HttpClient>();

        public HttpClient GetOrCreateHttpClient(string identifier = null)
        {
            lock (_clients)
            {
                HttpClient client;
                if (!_clients.TryGetValue(identifier ?? DefaultIdentifier, out client))
                {
                    client = new HttpClient();
                    _clients[identifier ?? DefaultIdentifier] = client;
                }
                return client;
            }
        }
    }
}
