using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace QuasaDex.Network.Core.BasicAuth
{
    public class NMBasicAuthService : INMBasicAuthService
    {
        public void PrepareHttpRequestMessageWithInlineBasicAuth(HttpRequestMessage httpRequestMessage)
        {
            var uri = httpRequestMessage.RequestUri;
            if (uri == null || !uri.IsAbsoluteUri || string.IsNullOrEmpty(uri.UserInfo))
            {
                return;
            }

            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(Uri.UnescapeDataString(uri.UserInfo)));
            httpRequestMessage.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            httpRequestMessage.RequestUri = new UriBuilder(uri) { UserName = "", Password = "" }.Uri;
        }
    }
}
