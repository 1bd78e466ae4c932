using System.Threading.Channels;
using Newtonsoft.Json;
using QuaraNo.Cms.Signals.Models;

namespace QuaraNo.Cms.Signals
{
    /// <summary>
    /// What a task that streams to its client pushes its updates into: each update becomes one
    /// server-sent event whose data line is a <see cref="CmsClientTaskResult{T}"/> as JSON. Safe to
    /// use from any thread; once the stream has ended updates are dropped.
    /// </summary>
    public class CmsClientTaskChannel
    {
        private readonly Channel<string> _events = Channel.CreateUnbounded<string>(new UnboundedChannelOptions { SingleReader = true });
        private readonly JsonSerializerSettings _settings;

        public CmsClientTaskChannel(JsonSerializerSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// The events in the order they were pushed, until <see cref="Complete"/>.
        /// </summary>
        internal ChannelReader<string> Events => _events.Reader;

        public void PushUpdate(CmsClientTaskState state, string message) =>
            Push(new CmsClientTaskResult<object> { State = state, Message = message });

        /// <summary>
        /// Sends the data with the state <see cref="CmsClientTaskState.InProgress"/>.
        /// </summary>
        public void PushUpdate<T>(T data) =>
            Push(new CmsClientTaskResult<T> { State = CmsClientTaskState.InProgress, Data = data });

        /// <summary>
        /// Ends the events: later updates are dropped.
        /// </summary>
        internal void Complete() => _events.Writer.TryComplete();

        private void Push<T>(CmsClientTaskResult<T> result) =>
            _events.Writer.TryWrite($"data: {JsonConvert.SerializeObject(result, _settings)}\n\n");
    }
}
