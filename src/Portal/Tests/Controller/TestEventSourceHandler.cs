/*
 * Event-source client that sends its requests to the in-memory test server of the assigned Webhost
 * instead of the network. It logs each received event's data before the base handling. Webhost
 * must be set before any request is built or any client is created.
 */
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using QuaraNo.Cms;
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class TestEventSourceHandler : EventSourceHandler
    {
        public TestEventSourceHandler(string uri) : base(uri)
        {
        }
        public TestEventSourceHandler(Uri uri) : base(uri)
        {
        }


        public virtual UnitTestWebHost<PortalTestStartup> Webhost { get; set; }

        protected override HttpRequestMessage GetRequestMessage(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(url).PathAndQuery);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
            // The default user agent is replaced by one built from the host's user agent name with
            // version 1.0.0.
            request.Headers.UserAgent.Clear();
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue(Webhost.GetUserAgent(), "1.0.0"));
            return request;
        }

        protected override HttpRequestMessage GetRequestMessagePost(string url, object payload)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(url).PathAndQuery);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
            request.Headers.UserAgent.Clear();
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue(Webhost.GetUserAgent(), "1.0.0"));

            if (payload != null)
            {
                request.Content = GetPostPayload(payload);
            }

            return request;
        }

        protected override HttpClient GetClient()
        {
            return Webhost.Host.GetTestServer().CreateClient();
        }


        protected override void PublishData(SseMessage sseEvent)
        {
            Logger?.LogInformation(sseEvent.Data);
            base.PublishData(sseEvent);
        }
    }
}
