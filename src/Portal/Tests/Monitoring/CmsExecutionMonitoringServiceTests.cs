/*
 * Runs an action through the execution monitoring service with a one-second timeout. It checks
 * that the action really executes and that the awaited result reports the Finished state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using QuaraNo.Cms.MonitorExecution;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Monitoring
{
    public class CmsExecutionMonitoringServiceTests
    {
        [Fact]
        public async Task AsyncExecuteTest()
        {
            CmsMonitorMemoryLogger logger = new CmsMonitorMemoryLogger();
            CmsExecutionMonitoringService service = new CmsExecutionMonitoringService(logger, null);

            TimeSpan timeout = TimeSpan.FromSeconds(1);

            // The first event shows the delegate started, and the second that it reached its end
            // after setting hasRun. Each wait is bounded by the timeout, so a delegate that never
            // runs fails the test instead of hanging it.
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            ManualResetEvent resetEventInThread = new ManualResetEvent(false);

            bool hasRun = false;
            var task = service.ExecuteAsync("execute", timeout, () =>
            {
                resetEventInThread.Set();
                hasRun = true;
                resetEvent.Set();
            });

            Assert.True(resetEventInThread.WaitOne(timeout));
            Assert.True(resetEvent.WaitOne(timeout));
            Assert.True(hasRun);

            var result = await task;

            Assert.Equal(MonitorExecutionState.Finished, result.State);
        }
    }
}
