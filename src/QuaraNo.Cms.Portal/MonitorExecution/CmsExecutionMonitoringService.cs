/*
 * Each call builds a Run and asks the monitor logger for a history entry. When the logger grants
 * one, a background thread signals Started, calls the action and settles the outcome through End.
 * Both Execute variants wait for Started, race Done against the limit, cancel on a timeout, then
 * wait for Done before returning the run's task. End claims an atomic flag, so the first of the
 * action's finish and the timeout sets the state and the history entry, and the later one changes
 * nothing. When the logger refuses a unique run, the run is marked Skipped and both signals
 * complete at once.
 */
using Microsoft.Extensions.Logging;

namespace QuaraNo.Cms.MonitorExecution
{
    /// <summary>
    /// Runs each action on a dedicated background thread. The caller waits until the action ends or,
    /// with a maximum time, until that time has passed since the action started: the run is then
    /// Cancelled and the action goes on unobserved.
    /// </summary>
    public class CmsExecutionMonitoringService : ICmsMonitorExecutionService
    {
        private readonly ILogger<CmsExecutionMonitoringService> _logger;

        public CmsExecutionMonitoringService(ICmsMonitorLogger monitorLogger, ILogger<CmsExecutionMonitoringService> logger)
        {
            // A missing logger fails here; the host logger may be null, which is why every use of
            // _logger goes through ?.
            MonitorLogger = monitorLogger ?? throw new ArgumentNullException(nameof(monitorLogger));
            _logger = logger;
        }

        public ICmsMonitorLogger MonitorLogger { get; }

        public CmsMonitorExecutionTask Execute(string identifier, Action action) =>
            Execute(new CmsMonitorExecutionSettings { Identifier = identifier, Action = action });

        public CmsMonitorExecutionTask Execute(string identifier, TimeSpan maxExecutionTime, Action action) =>
            Execute(new CmsMonitorExecutionSettings { Identifier = identifier, MaxExecutionTime = maxExecutionTime, Action = action });

        public Task<CmsMonitorExecutionTask> ExecuteAsync(string identifier, TimeSpan maxExecutionTime, Action action) =>
            ExecuteAsync(new CmsMonitorExecutionSettings { Identifier = identifier, MaxExecutionTime = maxExecutionTime, Action = action });

        public CmsMonitorExecutionTask Execute(CmsMonitorExecutionSettings settings)
        {
            var run = Start(settings);
            run.Started.Task.Wait();
            // With no maximum the limit is Timeout.InfiniteTimeSpan, which never times out, so
            // only the action's end releases this wait.
            if (!run.Done.Task.Wait(run.Limit))
                Cancel(run);
            // Needed when the action's own End wins the race just after the timeout: Cancel then
            // changes nothing, and this waits until that End has set the state and completed Done.
            run.Done.Task.Wait();
            return run.Task;
        }

        public async Task<CmsMonitorExecutionTask> ExecuteAsync(CmsMonitorExecutionSettings settings)
        {
            var run = Start(settings);
            await run.Started.Task;
            // Task.Delay(Timeout.InfiniteTimeSpan) never completes, so without a limit only Done
            // can win this race.
            if (await Task.WhenAny(run.Done.Task, Task.Delay(run.Limit)) != run.Done.Task)
                Cancel(run);
            await run.Done.Task;
            return run.Task;
        }

        private Run Start(CmsMonitorExecutionSettings settings)
        {
            // A null settings also lands here, through ?., and throws naming Action.
            ArgumentNullException.ThrowIfNull(settings?.Action, nameof(settings.Action));
            // A null or empty identifier becomes a fresh GUID of 32 hex digits with no hyphens.
            var identifier = string.IsNullOrEmpty(settings.Identifier) ? Guid.NewGuid().ToString("N") : settings.Identifier;
            var run = new Run(identifier, settings.MaxExecutionTime ?? Timeout.InfiniteTimeSpan);
            run.Entry = MonitorLogger.Start(identifier, settings.Source, settings.UniqueExecution);
            // A null entry means a unique run under this identifier is still active; completing
            // both signals lets the caller's waits return at once with Skipped, and End is never
            // called.
            if (run.Entry == null)
            {
                run.Task.State = MonitorExecutionState.Skipped;
                run.Started.SetResult();
                run.Done.SetResult();
                return run;
            }
            new Thread(() =>
            {
                // The limit counts from here: waiting for a thread is not the action's time.
                run.Started.SetResult();
                try
                {
                    settings.Action();
                    End(run, MonitorExecutionState.Finished, null);
                }
                catch (Exception ex)
                {
                    _logger?.LogError(ex, "Monitored execution {Identifier} ({Source}) failed", identifier, settings.Source);
                    // Exceptions from the error callback are logged and swallowed so End still
                    // runs; otherwise Done would never complete and a caller with no limit would
                    // wait forever.
                    try
                    {
                        settings.Error?.Invoke(ex);
                    }
                    catch (Exception callbackException)
                    {
                        _logger?.LogError(callbackException, "Error callback of {Identifier} failed", identifier);
                    }
                    End(run, MonitorExecutionState.Failed, ex);
                }
            }) { IsBackground = true, Name = $"Monitored {identifier}" }.Start();
            return run;
        }

        private void Cancel(Run run)
        {
            if (End(run, MonitorExecutionState.Cancelled, null))
                _logger?.LogWarning("Monitored execution {Identifier} passed {Limit} and goes on unobserved", run.Identifier, run.Limit);
        }

        /// <summary>
        /// Sets the outcome once: the first of the action's end and its timeout counts.
        /// </summary>
        private bool End(Run run, MonitorExecutionState state, Exception exception)
        {
            // Exchange returns the old value, so only the first caller sees 0 and goes on to
            // record the outcome.
            if (Interlocked.Exchange(ref run.Ended, 1) != 0)
                return false;
            run.Task.Exception = exception;
            run.Task.State = state;
            // The task and the history name two outcomes differently: Failed is recorded as Error,
            // Cancelled as Canceled, and Finished stays as it is.
            MonitorLogger.End(run.Entry, state switch
            {
                MonitorExecutionState.Failed => MonitorExecutionState.Error,
                MonitorExecutionState.Cancelled => MonitorExecutionState.Canceled,
                _ => state
            });
            run.Done.SetResult();
            return true;
        }

        private sealed class Run
        {
            public readonly string Identifier;
            public readonly TimeSpan Limit;
            public readonly CmsMonitorExecutionTask Task = new() { State = MonitorExecutionState.Running };
            /// <summary>
            /// Continuations run asynchronously, so a caller awaiting Started or Done does not
            /// resume on the worker thread inside SetResult and hold up the action.
            /// </summary>
            public readonly TaskCompletionSource Started = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public readonly TaskCompletionSource Done = new(TaskCreationOptions.RunContinuationsAsynchronously);
            public CmsMonitorExecutionHistory Entry;
            /// <summary>
            /// Stays 0 until End claims the run; written only through Interlocked.Exchange.
            /// </summary>
            public int Ended;

            public Run(string identifier, TimeSpan limit)
            {
                Identifier = identifier;
                Limit = limit;
            }
        }
    }
}
