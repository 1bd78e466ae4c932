/*
 * Starts a monitored background job and checks that Url.Content resolves "~/" to "/" in two
 * places. One is the request itself; the other is a fresh scope whose local request context is
 * built from the captured domain. Three ManualResetEvents form a handshake: the action waits up to
 * 10 s for the job to start. The job then waits on WaitForReturn, checks the URL and sets
 * WaitForTaskDone for the other side.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using QuaraNo.Cms.Requests;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Threading
{
    public class BackgroundRunController : Controllers.CmsControllerBase
    {
        public BackgroundRunController(CmsRequestContext requestContext) : base(requestContext)
        {
        }

        public IActionResult Run()
        {
            var serviceScopeFactory = RequestContext.GetService<IServiceScopeFactory>();
            var cmsMonitorExecutionService = RequestContext.GetService<MonitorExecution.ICmsMonitorExecutionService>();

            var waitForTaskToStart = new ManualResetEvent(false);

            // Domain and DNS are read here, inside the request, because the job runs outside it
            // and rebuilds its own request context from these two values.
            var domain = RequestContext.Domain;
            var domainDns = RequestContext.DomainDns;

            Assert.Equal("/", Url.Content("~/"));

            cmsMonitorExecutionService.ExecuteAsync(new MonitorExecution.CmsMonitorExecutionSettings()
            {
                Identifier = "export_inspectie_pdf",
                UniqueExecution = true,
                MaxExecutionTime = TimeSpan.FromHours(1),
                Action = () =>
                {
                    using var serviceScope = serviceScopeFactory.CreateScope();
                    using var requestScope = serviceScope.CreateLocalRequestContext(domain, domainDns);
                    using var entityHelper = Orm.Entities.EntityHelper.Create();

                    // Setting this first lets the action return while the job is still running.
                    waitForTaskToStart.Set();
                    // The boolean from WaitOne is ignored, so after a 10 s timeout the job
                    // continues anyway.
                    BackgroundExecutionInController.WaitForReturn.WaitOne(10000);

                    var urlHelper = requestScope.GetService<IUrlHelper>();

                    Assert.Equal("/", urlHelper.Content("~/"));

                    BackgroundExecutionInController.WaitForTaskDone.Set();
                }
            });

            // WaitOne returns false on timeout without throwing, so Ok() comes after the job
            // starts or after at most 10 s.
            waitForTaskToStart.WaitOne(10000);

            return Ok();
        }
    }
}
