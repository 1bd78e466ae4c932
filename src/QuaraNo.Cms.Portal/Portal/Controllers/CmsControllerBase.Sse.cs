/*
 * Runs a synchronous piece of work on its own thread and streams its progress to the client as
 * server-sent events. HandleWithSseMessages only packs its arguments into an SseResult, and MVC
 * calls ExecuteResultAsync later. A CmsClientTaskChannel is the state both sides share: the worker
 * thread pushes updates into it, and the request thread reads its events and writes each one to
 * the response. Both sides call Complete. On the worker side this ends the read loop; on the
 * request side it runs when the loop stops for any reason.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using QuaraNo.Cms.Signals;
using QuaraNo.Cms.Signals.Models;

namespace QuaraNo.Cms.Portal.Controllers
{
    public abstract partial class CmsControllerBase
    {
        /// <summary>
        /// Answers with a <c>text/event-stream</c> that carries the updates <paramref name="work"/>
        /// pushes, each sent at once. The work runs on a background thread of its own; the stream
        /// opens with <see cref="CmsClientTaskState.Started"/> (message: <paramref name="id"/>) and
        /// ends when the work returns (<see cref="CmsClientTaskState.Done"/>) or throws (the
        /// exception goes to <paramref name="error"/>, the client gets
        /// <see cref="CmsClientTaskState.Failed"/>). When <paramref name="cancellationToken"/> fires
        /// (the client went away) the response ends at once, even while the work goes on.
        /// </summary>
        protected IActionResult HandleWithSseMessages(CancellationToken cancellationToken, string id, Action<CmsClientTaskChannel> work, Action<Exception> error)
            => new SseResult(cancellationToken, id, work, error);

        private sealed class SseResult : IActionResult
        {
            private readonly CancellationToken _cancellationToken;
            private readonly string _id;
            private readonly Action<CmsClientTaskChannel> _work;
            private readonly Action<Exception> _error;

            public SseResult(CancellationToken cancellationToken, string id, Action<CmsClientTaskChannel> work, Action<Exception> error)
            {
                _cancellationToken = cancellationToken;
                _id = id;
                _work = work;
                _error = error;
            }

            public async Task ExecuteResultAsync(ActionContext context)
            {
                var services = context.HttpContext.RequestServices;
                var logger = services.GetService<ILogger<CmsControllerBase>>();
                var channel = new CmsClientTaskChannel(services.GetService<IOptions<MvcNewtonsoftJsonOptions>>()?.Value.SerializerSettings);
                var response = context.HttpContext.Response;
                response.ContentType = "text/event-stream";
                response.Headers.CacheControl = "no-cache";
                // Turns off response buffering so each event reaches the client when it is
                // written. The feature may be missing, hence the null check.
                context.HttpContext.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();

                // Pushed before the thread starts, so Started is queued ahead of any update the
                // work pushes.
                channel.PushUpdate(CmsClientTaskState.Started, _id);
                // IsBackground means a long-running piece of work does not keep the process alive
                // at shutdown.
                new Thread(() =>
                {
                    try
                    {
                        _work(channel);
                        channel.PushUpdate(CmsClientTaskState.Done, null);
                    }
                    catch (Exception ex)
                    {
                        // Failed and the exception message are pushed before the error callback
                        // runs, so the client is told even if the callback throws.
                        channel.PushUpdate(CmsClientTaskState.Failed, ex.Message);
                        try
                        {
                            _error?.Invoke(ex);
                        }
                        catch (Exception callbackException)
                        {
                            // The callback's own exception is logged and swallowed, so the finally
                            // block still completes the channel.
                            logger?.LogError(callbackException, "Error callback of event stream {Id} failed", _id);
                        }
                    }
                    finally
                    {
                        channel.Complete();
                    }
                }) { IsBackground = true, Name = $"Event stream {_id}" }.Start();

                try
                {
                    // Cancelling the token stops the read, and the filter below swallows only that
                    // cancellation. Other exceptions propagate to the caller.
                    await foreach (var text in channel.Events.ReadAllAsync(_cancellationToken))
                    {
                        await response.WriteAsync(text, _cancellationToken);
                        // Flushing after every write pushes the event out at once instead of
                        // waiting for more data.
                        await response.Body.FlushAsync(_cancellationToken);
                    }
                }
                catch (OperationCanceledException) when (_cancellationToken.IsCancellationRequested)
                {
                }
                finally
                {
                    channel.Complete();
                }
            }
        }
    }
}
