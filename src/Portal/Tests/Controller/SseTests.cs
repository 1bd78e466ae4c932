/*
 * Tests a server-sent events endpoint on a test controller through the in-process test host, and
 * times requests to live web pages. Each event test opens a scope and a system-account request
 * context, builds the endpoint URL from a controller expression, and connects a client. The
 * client's callbacks log events, collect what arrives and set a ManualResetEvent. The test thread
 * then blocks on that event with a timeout and checks what was collected. The POST variants send a
 * three-step program and expect one received item per step, so the step list and the final count
 * assertion must change together.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Portal.Tests.Models;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Xunit;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Html;
using System.Linq.Expressions;
using QuaraNo.Cms.Validation;
using QuaraNo.Cms.Signals.Models;

namespace QuaraNo.Cms.Portal.Tests.Controller;

/// <summary>
/// The class fixture gives every test in this class one shared host instance instead of starting a
/// host per test.
/// </summary>
public class SseTests : IClassFixture<PortalTestHostContext>
{
    private readonly UnitTestWebHost<PortalTestStartup> _webhost;
    private readonly ILogger _logger;

    public SseTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
        // GetService returns null when no logger is registered, which is why the event callbacks
        // log through the null-conditional operator.
        _logger = _webhost.Host.Services.GetService<ILogger<SseTests>>();
    }

    [Fact]
    public async Task ConnectTestGet()
    {
        using (var scope = _webhost.CreateNewScope())
        using (CmsRequestContext context = scope.CreateLocalRequestSystemAccountContext())
        {
            var urlHelper = context.UrlHelper();
            Assert.NotNull(urlHelper);
            var url = urlHelper.Action<SseTestController>(c => c.ConnectSseGet());
            Assert.NotNull(url);

            // The callbacks fill this list and the test thread reads it after the wait, so the
            // event marks the point where reading it is meaningful.
            var messages = new List<string>();
            ManualResetEvent wait = new ManualResetEvent(false);
            using (TestEventSourceHandler handler = new TestEventSourceHandler("http://localhost" + url) { Webhost = _webhost })
            {
                handler.StateChange += (sender, args) =>
                {
                    _logger?.LogInformation("StateChange: {ArgsNewState}", args.NewState);
                };
                handler.Message += (sender, args) =>
                {
                    _logger?.LogInformation("Message: {ArgsData}", args.Data);
                    messages.Add(args.Data);
                    // Using greater-or-equal means messages after the second only set an
                    // already-set event, which has no further effect.
                    if (messages.Count >= 2)
                    {
                        wait.Set();
                    }
                };
                handler.Error += (sender, args) =>
                {
                    _logger?.LogInformation("Error: {ArgsException}", args.Exception);
                    // An error also releases the wait early; the message count checked after the
                    // wait then fails the test.
                    wait.Set();
                };
                // All handlers are attached before connecting, so events raised right after the
                // connection opens are not missed.
                handler.Connect();

                // Yielding lets the rest of the method run as a continuation. The WaitOne below
                // still blocks whichever thread runs it.
                await Task.Yield();

                // WaitOne returns false once 10 seconds pass without a signal, which fails the
                // test instead of hanging it.
                Assert.True(wait.WaitOne(10000));
                Assert.True(messages.Count >= 2);
            }
        }
    }

    [Fact]
    public async Task ConnectTestPost()
    {
        using (var scope = _webhost.CreateNewScope())
        using (CmsRequestContext context = scope.CreateLocalRequestSystemAccountContext())
        {

            // The delays add up to 3 + 1 + 1 = 5 seconds before the close step, which leaves room
            // inside the 10-second non-debug wait below.
            var programModel = new SseProgramModel()
            {
                Program = new List<SseProgramModel.WhatToDo>()
                {
                    new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 3,
                        Action = SseProgramModel.WhatToDo.Execution.Message,
                        Message = "message 1"
                    },
                                         new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 1,
                        Action = SseProgramModel.WhatToDo.Execution.Message,
                        Message = "message 2"
                    },
                    new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 1,
                        Action = SseProgramModel.WhatToDo.Execution.Close
                    },
                }
            };

            var urlHelper = context.UrlHelper();
            Assert.NotNull(urlHelper);
            // The null argument only satisfies the expression used to build the URL. The actual
            // request body is the model passed to Connect.
            var url = urlHelper.Action<SseTestController>(c => c.ConnectSsePost(null));
            Assert.NotNull(url);

            var received = new List<SseProgramModel.WhatToDo>();
            ManualResetEvent wait = new ManualResetEvent(false);
            using TestEventSourceHandler handler = new TestEventSourceHandler("http://localhost" + url) { Webhost = _webhost, Logger = context.GetService<ILogger<TestEventSourceHandler>>() };
            handler.StateChange += (sender, args) =>
            {
                _logger?.LogInformation("StateChange: {ArgsNewState}", args.NewState);
            };
            handler.Message += (sender, args) =>
            {
                // Events without data are ignored, so they neither count toward the total nor
                // release the wait.
                if (args == null || args.Data == null)
                {
                    return;
                }
                _logger?.LogInformation("Message: {ArgsData}", args.Data);
                // Each data payload is JSON for a CmsClientTaskResult that wraps one program step.
                // Payloads with no Action are not counted.
                var response = JsonConvert.DeserializeObject<CmsClientTaskResult<SseProgramModel.WhatToDo>>(args.Data);
                if (response != null && response.Data?.Action != null)
                {
                    received.Add(response.Data);
                }
                // The close step is recorded before it releases the wait, so the expected total is
                // 3: two messages plus the close.
                if (response != null && response.Data?.Action == SseProgramModel.WhatToDo.Execution.Close)
                {
                    wait.Set();
                }
            };
            handler.Error += (sender, args) =>
            {
                _logger?.LogInformation("Error: {ArgsException}", args.Exception);
                wait.Set();
            };
            handler.Connect(programModel);

            await Task.Yield();

            // With a debugger attached the wait has no limit, so pausing at breakpoints cannot
            // time the test out.
            if (Debugger.IsAttached)
            {
                Assert.True(wait.WaitOne());
            }
            else
            {
                Assert.True(wait.WaitOne(10000));
            }
            Assert.Equal(received.Count, programModel.Program.Count);
        }
    }

    [Fact]
    public async Task ConnectWebClientHelperTest()
    {
        using (var scope = _webhost.CreateNewScope())
        using (CmsRequestContext context = scope.CreateLocalRequestSystemAccountContext())
        {
            var urlHelper = context.UrlHelper();
            Assert.NotNull(urlHelper);

            var programModel = new SseProgramModel()
            {
                Program = new List<SseProgramModel.WhatToDo>()
                {
                    new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 3,
                        Action = SseProgramModel.WhatToDo.Execution.Message,
                        Message = "message 1"
                    },
                    new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 1,
                        Action = SseProgramModel.WhatToDo.Execution.Message,
                        Message = "message 2"
                    },
                    new SseProgramModel.WhatToDo()
                    {
                        WaitForSeconds = 1,
                        Action = SseProgramModel.WhatToDo.Execution.Close
                    },
                }
            };

            var url = urlHelper.Action<SseTestController>(c => c.ConnectSsePost(null));
            Assert.NotNull(url);
            var received = new List<SseProgramModel.WhatToDo>();
            ManualResetEvent wait = new ManualResetEvent(false);
            // The helper is given only the base address; the relative endpoint URL goes to each
            // EventStream call.
            using (var client = new TestWebClientHelper(_logger, new Uri("http://localhost")) { Webhost = _webhost })
            {
                StringContent httpContent = new StringContent(JsonConvert.SerializeObject(programModel), Encoding.UTF8, "application/json");
                // The body is the serialized program, the same JSON shape the handler-based POST
                // test sends. The callbacks that follow customize the request, react to state
                // changes and receive events.
                await client.EventStream(url, HttpMethod.Post, httpContent, CancellationToken.None, request =>
                {
                    // Clearing the header first leaves exactly one user-agent product: the host's
                    // agent name with version 1.0.0.
                    request.Headers.UserAgent.Clear();
                    request.Headers.UserAgent.Add(new ProductInfoHeaderValue(_webhost.GetUserAgent(), "1.0.0"));
                }, (change, o) =>
                {
                    _logger?.LogInformation($"StateChange: {change}");
                    switch (change)
                    {
                        // A disconnect also releases the wait. If it happens before all steps
                        // arrive, the count assertion below fails.
                        case QuaraNo.Common.WebClient.WebClientHelper.SseStateChange.Disconnected:
                            wait.Set();
                            break;
                    }
                }, (eventType, data) =>
                {
                    // Only Message events are parsed. Any other event type is dropped before it
                    // reaches the list.
                    if (eventType != QuaraNo.Common.WebClient.WebClientHelper.SseEventTypes.Message)
                    {
                        return;
                    }
                    if (data == null)
                    {
                        return;
                    }
                    _logger?.LogInformation("Message: {ArgsData}", data);
                    var response = JsonConvert.DeserializeObject<CmsClientTaskResult<SseProgramModel.WhatToDo>>(data);
                    if (response != null && response.Data?.Action != null)
                    {
                        received.Add(response.Data);
                    }
                    if (response != null && response.Data?.Action == SseProgramModel.WhatToDo.Execution.Close)
                    {
                        wait.Set();
                    }
                });

                if (Debugger.IsAttached)
                {
                    Assert.True(wait.WaitOne());
                }
                else
                {
                    // This path allows 60 seconds, six times the limit of the handler-based tests.
                    Assert.True(wait.WaitOne(60000));
                }
                Assert.Equal(received.Count, programModel.Program.Count);
            }
        }
    }

    /// <summary>
    /// Each message goes to the test logger and also to the console.
    /// </summary>
    protected void LogInformation(string msg)
    {
        _logger.LogInformation(msg);
        Console.WriteLine(msg);
    }

    /// <summary>
    /// Each row pairs a live URL with its expected status code. One row expects Forbidden and the
    /// rest expect OK. These requests go over the real network, not through the test host.
    /// </summary>
    [Theory]
    [InlineData("https://www.maker-site.example/", System.Net.HttpStatusCode.OK)]
    [InlineData("https://cloud.customer-one.example/", System.Net.HttpStatusCode.OK)]
    [InlineData("https://www.customer-two.example", System.Net.HttpStatusCode.OK)]
    [InlineData("https://www.customer-one.example/", System.Net.HttpStatusCode.OK)]
    [InlineData("https://restricted.customer-one.example/", System.Net.HttpStatusCode.Forbidden)]
    public async Task GetWebPageTest(string url, System.Net.HttpStatusCode statusCode)
    {
        Uri uri = new Uri(url);
        using HttpClient client = new HttpClient();
        // The stopwatch covers only GetAsync. With default options that call returns after the
        // response body is read, so the body transfer counts toward the limit.
        Stopwatch watch = Stopwatch.StartNew();
        var result = await client.GetAsync(uri);
        watch.Stop();
        Assert.Equal(result.StatusCode, statusCode);
        // Every page, including the forbidden one, must answer within 5000 milliseconds.
        Assert.True(watch.ElapsedMilliseconds < 5000);
    }
}
