using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaraNo.Common.WebClient;

namespace QuaraNo.Common
{
    /// <summary>
    /// A client of a server-sent event stream, like a browser's EventSource without reconnects:
    /// <see cref="Connect()"/> returns at once and reads the stream on a background task, raising
    /// <see cref="StateChange"/>, <see cref="Message"/> and <see cref="Error"/>. Disposing it stops
    /// the reading and drops the connection.
    /// </summary>
    public class EventSourceHandler : IDisposable
    {
        private readonly string _url;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private HttpClient _client;

        public EventSourceHandler(string url)
        {
            _url = url;
        }

        public EventSourceHandler(Uri uri) : this(uri.ToString())
        {
        }

        public ILogger Logger { get; set; }

        public event EventHandler<StateChangeEventArgs> StateChange;

        public event EventHandler<MessageEventArgs> Message;

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Reads the stream that a GET of the address answers.
        /// </summary>
        public void Connect() => Start(() => GetRequestMessage(_url));

        /// <summary>
        /// Reads the stream that a POST of the payload to the address answers.
        /// </summary>
        public void Connect(object payload) => Start(() => GetRequestMessagePost(_url, payload));

        protected virtual HttpRequestMessage GetRequestMessage(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Accept.ParseAdd("text/event-stream");
            return request;
        }

        protected virtual HttpRequestMessage GetRequestMessagePost(string url, object payload)
        {
            var request = GetRequestMessage(url);
            request.Method = HttpMethod.Post;
            request.Content = payload == null ? null : GetPostPayload(payload);
            return request;
        }

        /// <summary>
        /// The payload as JSON.
        /// </summary>
        protected virtual HttpContent GetPostPayload(object payload) =>
            new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");

        /// <summary>
        /// The client of this handler, asked for at its first connection and disposed with it.
        /// </summary>
        protected virtual HttpClient GetClient() => new HttpClient();

        /// <summary>
        /// Raises <see cref="Message"/> for an event the stream sent.
        /// </summary>
        protected virtual void PublishData(SseMessage message) => Message?.Invoke(this, new MessageEventArgs(message));

        private void Start(Func<HttpRequestMessage> createRequest)
        {
            var token = _cancel.Token;
            _ = Task.Run(() => WebClientHelper.ReadEventStream(() => _client ??= GetClient(), createRequest, token, (state, value) =>
            {
                if (state == WebClientHelper.SseStateChange.Error)
                    Error?.Invoke(this, new ErrorEventArgs((Exception)value));
                else
                    StateChange?.Invoke(this, new StateChangeEventArgs(state));
            }, PublishData, Logger));
        }

        public void Dispose()
        {
            _cancel.Cancel();
            _client?.Dispose();
        }

        public class StateChangeEventArgs : EventArgs
        {
            public StateChangeEventArgs(WebClientHelper.SseStateChange newState) => NewState = newState;

            public WebClientHelper.SseStateChange NewState { get; }
        }

        public class MessageEventArgs : EventArgs
        {
            public MessageEventArgs(SseMessage message) => Message = message;

            public SseMessage Message { get; }

            public string Data => Message.Data;
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception) => Exception = exception;

            public Exception Exception { get; }
        }
    }
}
