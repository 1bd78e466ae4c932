/*
 * Test controller that streams server-sent events. Each action passes HandleWithSseMessages the
 * request's abort token, a new GUID string, a callback that pushes updates and a second callback
 * that logs exceptions. The GET action only announces the connection. The POST action replays a
 * client-supplied script of waits, messages, a close or an error, and SseProgramModel is the shape
 * of that script.
 */
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Signals;
using QuaraNo.Cms.Signals.Models;
using QuaraNo.Common.WebClient;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Common;
using static QuaraNo.Cms.Portal.Controllers.CmsControllerBase;
using Microsoft.AspNetCore.Http;
using QuaraNo.Cms.Session;
using JWT;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class SseTestController : CmsControllerBase
    {
        public readonly ILogger Logger;

        public SseTestController(CmsRequestContext requestContext, ILogger<SseTestController> logger) : base(requestContext)
        {
            Logger = logger;
        }



        public IActionResult ConnectSseGet()
        {
            return this.HandleWithSseMessages(HttpContext.RequestAborted, Guid.NewGuid().ToString(), action =>
            {
                Logger?.LogInformation("ConnectSseGet connected");
                action?.PushUpdate(CmsClientTaskState.InProgress, "Connected");

                Logger?.LogInformation("ConnectSseGet WaitOne");

                // The event is local and never set, so the callback does not return from here.
                var waitEvent = new ManualResetEvent(false);
                waitEvent.WaitOne();
                
                return;
            }, exception =>
            {
                Logger.LogError(exception, exception.Message);
            });
        }

        [HttpPost]
        public IActionResult ConnectSsePost([FromBody] SseProgramModel payload)
        {
            // A missing body, or a body without Program, is rejected before any stream is opened.
            if (payload?.Program == null)
            {
                throw new InvalidRequestException();
            }

            return this.HandleWithSseMessages(HttpContext.RequestAborted, Guid.NewGuid().ToString(), action =>
            {
                Logger?.LogInformation("ConnectSseGet connected");
                action?.PushUpdate(CmsClientTaskState.InProgress, "Connected");

                var isClosed = false;
                foreach (var whatToDo in payload.Program)
                {
                    // The delay runs before the step's action and blocks the callback's thread.
                    // For example, 2 gives 2000 ms and 0 gives none. A step with only
                    // WaitForSeconds just pauses.
                    if (whatToDo.WaitForSeconds != null)
                    {
                        Task.Delay(whatToDo.WaitForSeconds.Value * 1000).Wait();
                    }

                    if (whatToDo.Action == null)
                    {
                        continue;
                    }

                    switch (whatToDo.Action)
                    {
                        case SseProgramModel.WhatToDo.Execution.Message:
                            action?.PushUpdate(whatToDo);
                            break;
                        // Close is still pushed to the client, and then the loop ends, so later
                        // steps never run.
                        case SseProgramModel.WhatToDo.Execution.Close:
                            action?.PushUpdate(whatToDo);
                            isClosed = true;
                            break;
                        case SseProgramModel.WhatToDo.Execution.Exception:
                            // This aborts the script. The step's Message becomes the exception
                            // text, with a fixed fallback when it is null.
                            throw new Exception(whatToDo.Message ?? "WatToDo");
                        default:
                            continue;
                    }

                    if (isClosed) {
                        return;
                    }
                }

            }, exception =>
            {
                Logger.LogError(exception, exception.Message);
            });
        }
    }

    public class SseProgramModel
    {
        public List<WhatToDo> Program { get; set; }

        public class WhatToDo
        {
            /// <summary>
            /// The members have no explicit values, so Exception is 0, Message 1 and Close 2.
            /// Reordering them changes any numeric form of these values.
            /// </summary>
            public enum Execution
            {
                Exception,
                Message,
                Close
            }

            public int? WaitForSeconds { get; set; }
            public string? Message { get; set; }

            public Execution? Action { get; set; }
        }
    }
}
