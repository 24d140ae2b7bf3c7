/*
 * Turns a tracking event into one flat JSON object and posts it to an event hub endpoint,
 * authorized by a shared access signature. SendEventToBackend maps the event to a backend model
 * and serializes it. It then replaces the serialized EventParameter property with the top-level
 * keys of that parameter's own JSON text, and hands the result to Post. Post signs, builds and
 * sends the request. A non-success status surfaces as an EventTrackingException, so callers see a
 * failed send as a faulted task.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaDex.Network.Core.Http;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class TrackingBackendService : ITrackingBackendService
    {
        private readonly ISasTokenService _sasTokenService;
        private readonly IUrlProviderService _urlProviderService;
        private readonly IConfigurationService _configurationService;

        private readonly INMHttpClientPool _httpClientPool;

        public TrackingBackendService(ISasTokenService sasTokenService,
            IUrlProviderService urlProviderService,
            IConfigurationService configurationService,
            INMHttpClientPool httpClientPool)
        {
            _sasTokenService = sasTokenService;
            _urlProviderService = urlProviderService;
            _configurationService = configurationService;

            _httpClientPool = httpClientPool;
        }

        public Task SendEventToBackend(TrackingEvent trackingEvent)
        {
            // The whole conversion and send runs as a thread-pool work item. Any exception from
            // parsing, merging or Post faults the returned task.
            return Task.Run(async () =>
                {
                    var trackingEventBackendModel = CreateTrackingEventBackendModelFromTrackingEvent(trackingEvent);

                    JObject completeJson = JObject.FromObject(trackingEventBackendModel);

                    // Flattening example: an EventParameter of {"screen":"home"} ends up as a
                    // top-level "screen":"home" next to the model fields, rather than as a nested
                    // JSON string.
                    completeJson.Remove("EventParameter");
                    if (trackingEventBackendModel.EventParameter != null)
                        {
                        // The parameter text must parse as a JSON object; anything else throws
                        // here and faults the send.
                        var parameters = JObject.Parse(trackingEventBackendModel.EventParameter);
                        foreach (var parameter in parameters)
                            {
                            // JObject.Add throws when the property already exists, so a parameter
                            // key equal to a serialized model field name faults the send.
                            completeJson.Add(parameter.Key, parameter.Value);
                        }
                    }

                    var jsonContent = completeJson.ToString();

                    await Post(jsonContent);
                });
        }

        private async Task Post(string jsonContent)
        {
            string tokenUrl = _urlProviderService.GetEventHubResourceUrl();
            // A new token is generated for every request. It is signed for the resource URL, which
            // is obtained separately from the request URL used below.
            string token = _sasTokenService.GenerateToken(tokenUrl, _configurationService.SasKeyName,
                _configurationService.SasKey);

            // The client comes from the shared pool and is not disposed here; only the response
            // is.
            var httpClient = _httpClientPool.GetOrCreateHttpClient();

            var request = new HttpRequestMessage();
            request.Headers.Authorization = new AuthenticationHeaderValue("SharedAccessSignature", token);
            request.Method = HttpMethod.Post;
            request.RequestUri = new Uri(_urlProviderService.GetEventHubRequestUrl());
            var httpContent = new StringContent(jsonContent, Encoding.UTF8);
            // StringContent defaults to text/plain, so the content type is replaced with
            // application/json.
            httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            request.Content = httpContent;

            using (var response = await httpClient.SendAsync(request))
            {
                // Any status outside 200–299 counts as a failure, even though the request itself
                // completed.
                if (!response.IsSuccessStatusCode)
                {
                    throw new EventTrackingException(response.StatusCode, response.ReasonPhrase);
                }
            }
        }

        /// <summary>
        /// Both Guids are turned into strings for the backend model; the remaining fields are
        /// passed through unchanged.
        /// </summary>
        private TrackingEventBackendModel CreateTrackingEventBackendModelFromTrackingEvent(TrackingEvent trackingEvent)
        {
            return new TrackingEventBackendModel(trackingEvent.EventId.ToString(),
                trackingEvent.EventName,
                trackingEvent.EventParameter,
                trackingEvent.CreatedAt,
                trackingEvent.DeviceId.ToString(),
                trackingEvent.WasInternetConnectionAvailable);
        }
    }

    /// <summary>
    /// Carries the HTTP status code and reason phrase of a rejected send, so callers can tell a
    /// backend refusal apart from other exceptions.
    /// </summary>
    public class EventTrackingException : NMException
    {
        public HttpStatusCode HttpStatusCode { get; private set; }

        public string ReasonPhrase { get; private set; }

        public EventTrackingException(HttpStatusCode httpStatusCode, string reasonPhrase)
        {
            HttpStatusCode = httpStatusCode;
            ReasonPhrase = reasonPhrase;
        }
    }
}
