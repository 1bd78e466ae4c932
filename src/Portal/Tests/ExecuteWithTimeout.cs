/*
 * Tests CmsExecutionMonitoringService's timeout execution with three actions. One that returns at
 * once ends Finished. One that throws ends Failed and keeps the exception on the task. One that
 * blocks forever ends Cancelled once its timeout passes. The in-memory logger's history must then
 * hold three inactive entries, each with an identifier.
 */
using System;
using System.Linq;
using System.Threading;
using QuaraNo.Cms.MonitorExecution;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests
{
    public class ExecuteWithTimeout
    {
        /// <summary>
        /// Its own exception type lets the assertion tell the action's throw apart from any other
        /// exception.
        /// </summary>
        public class KnownException : Exception { }

        [Fact]
        public void ExecuteWithTimeoutTest()
        {
            CmsExecutionMonitoringService monitoringService = new CmsExecutionMonitoringService(new CmsMonitorMemoryLogger(), null);

            CmsMonitorExecutionTask task;

            var now = DateTime.Now;
            EmptyAction();

            var raisetime = (DateTime.Now - now).TotalMilliseconds;

            // Call action with 20ms timeout. should finish, not be cancelled
            task = monitoringService.Execute("test1", TimeSpan.FromMilliseconds(20), EmptyAction);
            Assert.Equal(MonitorExecutionState.Finished, task.State);

            // call action with an exception. should stop with exception
            task = monitoringService.Execute("test1", TimeSpan.FromMilliseconds(100), ExceptionAction);
            Assert.Equal(MonitorExecutionState.Failed, task.State);
            Assert.IsType<KnownException>(task.Exception);

            // wait 40ms for the action to complete. but just let it run 20ms.
            int wait = 40;
            // The first argument is null here, yet the history check below still expects every
            // entry to carry a non-empty Identifier.
            task = monitoringService.Execute(null, TimeSpan.FromMilliseconds(wait / 2), WaitToBeCancelledAction);

            Assert.Equal(MonitorExecutionState.Cancelled, task.State);

            if (monitoringService.MonitorLogger != null)
            {
                var history = monitoringService.MonitorLogger.Overview();
                // One entry per Execute call above, and none may still be marked Active.
                Assert.Equal(3, history.Count());
                Assert.Equal(3, history.Where(h => h.Active == false).Count());
                var emptyIdentifier = history.Where(h => string.IsNullOrEmpty(h.Identifier));
                Assert.Empty(emptyIdentifier);
            }
        }


        protected void EmptyAction()
        {
           
        }

        protected void ExceptionAction()
        {
            throw new KnownException();
        }

        protected void WaitToBeCancelledAction()
        {

            // Never set, so WaitOne does not return by itself; only the 20ms timeout ends this
            // task.
            ManualResetEvent resetEvent = new ManualResetEvent(false);
            // this will get cancelled but we wait anyway
            resetEvent.WaitOne();
        }
    }
}
