using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuasaDex.Misc.Core.ExtensionMethods
{
    public static class UriExtensionMethods
    {
        /// <summary>
        /// Adds a query parameter to an Uri if it doesn't exist yet or replaces it if it already exists
        /// </summary>
        public static Uri AddOrReplaceQueryParameter(this Uri url, string key, string value)
        {
            // A null url, key or value returns the url unchanged. Key and value are inserted
            // without escaping.
            return url == null || key == null || value == null ? url : new Uri(AddOrReplaceQueryParameter(url.GetLeftPart(UriPartial.Query), key, value) + url.Fragment);
        }

        /// <summary>
        /// Gets the parameters with which the url is invoked 
        /// </summary>
        public static Dictionary<string, string> GetParameters(this Uri url)
        {
            var parms = new Dictionary<string, string>();

            // Query holds the leading "?", so a present query splits at it into two parts (a "?"
            // inside a value stays in the value); an empty query gives one part and the method
            // returns null instead of an empty dictionary.
            var split = url.Query.Split(new[] { '?' }, 2);

            if (split.Length == 2)
            {
                var parmString = split[1];
                var entries = parmString.Split('&');
                foreach (var entry in entries)
                {
                    var parts = entry.Split('=');
                    // Entries without exactly one "=" are skipped. A repeated key keeps its last
                    // value.
                    if (parts.Length == 2)
                    {
                        var key = Uri.UnescapeDataString(parts[0]);
                        var value = Uri.UnescapeDataString(parts[1]);

                        parms[key] = value;
                    }
                }
            }
            else
            {
                parms = null;
            }

            return parms;
        }

        /// <summary>
        /// Gets a list of paths of which the url is comprised (split by '/' and without trailing '/')
        /// </summary>
        public static IList<string> GetPaths(this Uri url)
        {
            var absolutePath = url.AbsolutePath;
            var path = absolutePath.Split('/');

            return path.Where(path1 => path1 != string.Empty).ToList();
        }

        private static string AddOrReplaceQueryParameter(string url, string key, string value)
        {
            if (url.Contains("?" + key + "=") || url.Contains("&" + key + "="))
            {
                // Replaces the existing value, empty or not, up to the next "&" (a "?" inside a
                // value belongs to the value).
                return Regex.Replace(url, "([?&]" + Regex.Escape(key) + ")=[^&]*", "$1=" + value.Replace("$", "$$"));
            }

            return url + (url.Contains("?") ? "&" : "?") + key + "=" + value;
        }
    }
}
