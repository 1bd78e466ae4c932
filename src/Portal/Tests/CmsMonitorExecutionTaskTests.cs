/*
 * Checks that a monitored execution whose action throws ends in the Failed state and does not let
 * the exception escape, first without and then with an Error callback. The service comes from a
 * new DI scope of the shared portal test host, and both runs use the same source and identifier.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests
{
    public class CmsMonitorExecutionTaskTests : IClassFixture<PortalTestHostContext>
    {
        /// <summary>
        /// The fixture is stored through its UnitTestWebHost&lt;PortalTestStartup&gt; base type.
        /// </summary>
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public CmsMonitorExecutionTaskTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void CmsMonitorExecutionTaskErrorTests()
        {
            var host = _webhost.Host;

            using (var scope = _webhost.CreateNewScope())
            {
                var svc = scope.ServiceProvider;
                var executionService = svc.GetService<ICmsMonitorExecutionService>();

                var source = GetType().FullName;
                // A timestamp keeps the identifier distinct between test runs.
                var identifier = $"{DateTime.Now.ToTimestamp()}";

                var task = executionService!.Execute(new CmsMonitorExecutionSettings
                {
                    Source = source!,
                    Identifier = identifier,
                    Action = () =>
                    {
                        throw new Exception("An error occured");
                    },
                });

                Assert.NotNull(task);
                // Even without an Error handler the exception is absorbed and shows only as the
                // Failed state.
                Assert.Equal(MonitorExecutionState.Failed, task.State);

                bool hadException = false;

                // Second run with the same source and identifier adds an Error handler; the flag
                // shows that the handler was called for the thrown exception.
                task = executionService.Execute(new CmsMonitorExecutionSettings
                {
                    Source = source!,
                    Identifier = identifier,
                    Action = () =>
                    {
                        throw new Exception("An error occured");
                    },
                    Error = (ex) =>
                    {
                        hadException = true;
                    }
                });

                Assert.NotNull(task);
                Assert.True(hadException);
                Assert.Equal(MonitorExecutionState.Failed, task.State);
            }
        }
    }
}
