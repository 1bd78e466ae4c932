using System.Text;

namespace QuaraNo.Common
{
    /// <summary>
    /// One event of a server-sent event stream (<c>text/event-stream</c>).
    /// </summary>
    public class SseMessage
    {
        /// <summary>
        /// The event's name; "message" when the stream names none.
        /// </summary>
        public string Event { get; set; }

        /// <summary>
        /// The event's data lines, joined with "\n".
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// The last id the stream set, up to this event.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Reads the stream until it ends (or the token fires) and hands each event to
        /// <paramref name="dispatch"/> at the blank line that ends it. Lines are "field: value";
        /// lines that start with ':' are comments; an event without data is not dispatched, nor is
        /// one the stream cuts off.
        /// </summary>
        public static async Task ReadAllAsync(Stream stream, Action<SseMessage> dispatch, CancellationToken token)
        {
            using var reader = new StreamReader(stream, Encoding.UTF8);
            var data = new StringBuilder();
            string name = null, id = null, line;
            while ((line = await reader.ReadLineAsync(token)) != null)
            {
                if (line.Length == 0)
                {
                    if (data.Length > 0)
                    {
                        dispatch(new SseMessage { Event = name ?? "message", Data = data.ToString(0, data.Length - 1), Id = id });
                    }
                    data.Clear();
                    name = null;
                    continue;
                }
                if (line[0] == ':')
                {
                    continue;
                }
                var colon = line.IndexOf(':');
                var value = colon < 0 ? "" : line[(colon + 1)..];
                if (value.StartsWith(' '))
                {
                    value = value[1..];
                }
                switch (colon < 0 ? line : line[..colon])
                {
                    case "event":
                        name = value;
                        break;
                    case "data":
                        data.Append(value).Append('\n');
                        break;
                    case "id" when !value.Contains('\0'):
                        id = value;
                        break;
                }
            }
        }
    }
}
