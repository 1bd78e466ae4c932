/*
 * Checks how a failing step is reported over server-sent events. A three-step program is posted as
 * JSON to the SSE test endpoint through a TestWebClientHelper given the fixture host. Each event's
 * data is deserialized into a result list, and each connection state change goes to a second list.
 * Both lists are only read after the stream task has finished.
 */
using System.Text;
using Newtonsoft.Json;
using QuaraNo.Cms.Signals.Models;
using QuaraNo.Common.WebClient;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    /// <summary>
    /// A program whose step throws: the client gets what came before, then the failure, and the
    /// stream ends.
    /// </summary>
    public class SseFailureTests : IClassFixture<PortalTestHostContext>
    {
        /// <summary>
        /// One fixture instance is shared by the tests of this class through IClassFixture.
        /// </summary>
        private readonly PortalTestHostContext _webhost;

        public SseFailureTests(PortalTestHostContext fixture) => _webhost = fixture;

        [Fact]
        public async Task StepThatThrowsEndsStreamWithFailedState()
        {
            // The third step comes after the throwing one, so "after" must never reach the client;
            // the message filter below checks this.
            var program = new SseProgramModel
            {
                Program = new()
                {
                    new() { Action = SseProgramModel.WhatToDo.Execution.Message, Message = "before" },
                    new() { Action = SseProgramModel.WhatToDo.Execution.Exception, Message = "step failed" },
                    new() { Action = SseProgramModel.WhatToDo.Execution.Message, Message = "after" }
                }
            };
            var results = new List<CmsClientTaskResult<SseProgramModel.WhatToDo>>();
            var states = new List<WebClientHelper.SseStateChange>();
            // The fixture host is handed to the client through Webhost, and the base address is
            // localhost.
            using var client = new TestWebClientHelper(null, new Uri("http://localhost")) { Webhost = _webhost };
            var content = new StringContent(JsonConvert.SerializeObject(program), Encoding.UTF8, "application/json");
            var stream = client.EventStream("/SseTest/ConnectSsePost", HttpMethod.Post, content, CancellationToken.None, null,
                (state, _) => states.Add(state),
                (type, data) => results.Add(JsonConvert.DeserializeObject<CmsClientTaskResult<SseProgramModel.WhatToDo>>(data)));

            // Racing the stream against a 10-second delay keeps a stream that never ends from
            // hanging the test: WhenAny then returns the delay task and Assert.Same fails.
            Assert.Same(stream, await Task.WhenAny(stream, Task.Delay(10000)));
            // Only results carrying Data count as step messages, so the failure result is left out
            // and exactly "before" must remain.
            Assert.Equal(new[] { "before" }, results.Where(r => r.Data != null).Select(r => r.Data.Message));
            Assert.Equal(CmsClientTaskState.Failed, results.Last().State);
            Assert.Equal("step failed", results.Last().Message);
            // The failure travels as data: the connection ends as a plain disconnect, and no Error
            // state is reported at any point.
            Assert.Equal(WebClientHelper.SseStateChange.Disconnected, states.Last());
            Assert.DoesNotContain(WebClientHelper.SseStateChange.Error, states);
        }
    }
}
