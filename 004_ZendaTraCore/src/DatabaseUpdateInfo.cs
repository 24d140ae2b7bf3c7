/*
 * Shape of one entry in the database-update JSON feed; the JsonProperty attributes map the feed's
 * lowercase keys onto these properties.
 */
using Newtonsoft.Json;

namespace ZendaTra.Core
{
    public class DatabaseUpdateInfo
    {
        [JsonProperty(PropertyName = "version")]
        public int AvailableDatabaseVersion
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "url")]
        public string DatabaseDownloadUrl
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as the raw string from the feed; nothing here parses it into a date.
        /// </summary>
        [JsonProperty(PropertyName = "date")]
        public string DatabaseReleaseDateInGermanFormat
        {
            get;
            set;
        }
    }
}
