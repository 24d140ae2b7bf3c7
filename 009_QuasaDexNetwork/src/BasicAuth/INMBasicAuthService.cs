using System.Net.Http;

namespace QuasaDex.Network.Core.BasicAuth
{
    public interface INMBasicAuthService
    {
        /// <summary>
        /// Moves credentials written into the request's URL ("https://user:password@host/...")
        /// into a Basic Authorization header.
        /// </summary>
        void PrepareHttpRequestMessageWithInlineBasicAuth(HttpRequestMessage httpRequestMessage);
    }
}
