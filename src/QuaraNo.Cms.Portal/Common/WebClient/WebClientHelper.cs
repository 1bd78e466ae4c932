using Microsoft.Extensions.Logging;

namespace QuaraNo.Common.WebClient
{
    /// <summary>
    /// HTTP calls against one base address; <see cref="EventStream"/> reads a server-sent event
    /// stream.
    /// </summary>
    public class WebClientHelper : IDisposable
    {
        private readonly ILogger _logger;
        private readonly Uri _baseAddress;
        private HttpClient _client;

        public WebClientHelper(ILogger logger, Uri baseAddress)
        {
            _logger = logger;
            _baseAddress = baseAddress;
        }

        public enum SseStateChange
        {
            Connecting,
            Connected,
            /// <summary>The request or the reading failed; the object is the exception.</summary>
            Error,
            Disconnected
        }

        public enum SseEventTypes
        {
            /// <summary>An event's data.</summary>
            Message,
            /// <summary>The name of the event whose data follows, when it is not "message".</summary>
            Event,
            /// <summary>The stream's last event id, before the data of the event that has it.</summary>
            Id
        }

        /// <summary>
        /// The client requests go through; by default one of this helper's own.
        /// </summary>
        protected virtual HttpClient Client => _client ??= new HttpClient();

        /// <summary>
        /// Sends the request (the url relative to the base address) and reads the event stream it
        /// answers until it ends or the token fires: state changes Connecting (the object is the
        /// address), Connected (the status code), Error (on failure, instead of throwing; the
        /// exception) and finally Disconnected.
        /// </summary>
        public Task EventStream(string url, HttpMethod method, HttpContent content, CancellationToken token,
            Action<HttpRequestMessage> configure, Action<SseStateChange, object> stateChange, Action<SseEventTypes, string> message)
        {
            return ReadEventStream(() => Client, () =>
            {
                var request = new HttpRequestMessage(method, new Uri(_baseAddress, url)) { Content = content };
                request.Headers.Accept.ParseAdd("text/event-stream");
                configure?.Invoke(request);
                return request;
            }, token, stateChange, e =>
            {
                if (e.Id != null)
                    message?.Invoke(SseEventTypes.Id, e.Id);
                if (e.Event != "message")
                    message?.Invoke(SseEventTypes.Event, e.Event);
                message?.Invoke(SseEventTypes.Message, e.Data);
            }, _logger);
        }

        /// <summary>
        /// What both event stream clients do: sends the request, reads the events into
        /// <paramref name="dispatch"/> and reports the states as <see cref="EventStream"/> does.
        /// </summary>
        internal static async Task ReadEventStream(Func<HttpClient> client, Func<HttpRequestMessage> createRequest, CancellationToken token,
            Action<SseStateChange, object> stateChange, Action<SseMessage> dispatch, ILogger logger)
        {
            try
            {
                using var request = createRequest();
                stateChange?.Invoke(SseStateChange.Connecting, request.RequestUri);
                using var response = await client().SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
                response.EnsureSuccessStatusCode();
                stateChange?.Invoke(SseStateChange.Connected, response.StatusCode);
                await using var stream = await response.Content.ReadAsStreamAsync(token);
                await SseMessage.ReadAllAsync(stream, dispatch, token);
            }
            catch (Exception) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "Event stream failed");
                stateChange?.Invoke(SseStateChange.Error, ex);
            }
            finally
            {
                stateChange?.Invoke(SseStateChange.Disconnected, null);
            }
        }

        public void Dispose() => _client?.Dispose();
    }
}
