using System;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using ZendaTra.Core;

namespace ZendaTra.Shared
{
    /// <summary>
    /// Event hub shared access signature: HMAC-SHA256 with the key over the URL-encoded resource
    /// URI, a line feed and the expiry in Unix seconds. The token is the bare
    /// "sr=…&amp;sig=…&amp;se=…&amp;skn=…" string, without the "SharedAccessSignature" scheme name.
    /// </summary>
    public class SasTokenService : ISasTokenService
    {
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        public string GenerateToken(string resourceUri, string keyName, string key)
        {
            var expiry = DateTimeOffset.UtcNow.Add(TokenLifetime).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            var encodedResourceUri = WebUtility.UrlEncode(resourceUri);
            var stringToSign = encodedResourceUri + "\n" + expiry;

            string signature;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }

            return string.Format(CultureInfo.InvariantCulture, "sr={0}&sig={1}&se={2}&skn={3}",
                encodedResourceUri, WebUtility.UrlEncode(signature), expiry, keyName);
        }
    }
}
