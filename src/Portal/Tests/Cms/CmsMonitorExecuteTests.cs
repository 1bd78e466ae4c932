/*
 * Exercises the monitor execution service through three outcomes (finished, error and canceled) by
 * running an action under an identifier, then looking that identifier up in the monitor logger's
 * overview to check the recorded state. Each test takes a new scope from the shared host and
 * resolves both services there. The asserts right after Execute rely on the action having started
 * by the time Execute returns.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Cms;

public class CmsMonitorExecuteTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public CmsMonitorExecuteTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void ExecuteFinishedTest()
    {
        using var scope = _webhost.CreateNewScope();
        var executed = false;
        var executionService = scope.ServiceProvider.GetService<ICmsMonitorExecutionService>();
        var logger = scope.ServiceProvider.GetService<ICmsMonitorLogger>();
        // The identifier is the only link to this run's log entry; if two entries share it,
        // FirstOrDefault below returns the first.
        var handleIdentifier = $"HandleExecution{DateTime.Now.ToTimestamp()}";
        executionService.Execute(
            handleIdentifier, 
            () =>
            {
                executed = true;
            });
        Assert.True(executed);
        var executionLog = logger.Overview().FirstOrDefault((h)=> h.Identifier == handleIdentifier);
        Assert.NotNull(executionLog);
        // Finished is the state expected for an action that returned without throwing.
        Assert.Equal(MonitorExecutionState.Finished, executionLog.State);
    }
    
    [Fact]
    public void ExecuteErrorHandlingTest()
    {
        using var scope = _webhost.CreateNewScope();
        var executed = false;
        var errorHandlerExecuted = false;
        var executionService = scope.ServiceProvider.GetService<ICmsMonitorExecutionService>();
        var logger = scope.ServiceProvider.GetService<ICmsMonitorLogger>();
        var handleIdentifier = $"HandleExecution{DateTime.Now.ToTimestamp()}";
        var exceptionMessage = $"Execution failed for {handleIdentifier}";
        executionService.Execute(new CmsMonitorExecutionSettings()
        {
            Identifier = handleIdentifier,
            Action = () =>
            {
                executed = true;
                // The throw makes the expected state Error rather than Finished, and its message
                // is compared inside the error handler.
                throw new Exception(exceptionMessage);
            },
            Error = (ex) =>
            {
                errorHandlerExecuted = true;
                Assert.Equal(exceptionMessage, ex.Message);
            }
        });
        Assert.True(executed);
        Assert.True(errorHandlerExecuted);
        var executionLog = logger.Overview().FirstOrDefault((h)=> h.Identifier == handleIdentifier);
        Assert.NotNull(executionLog);
        Assert.Equal(MonitorExecutionState.Error, executionLog.State);
    }
    
    [Fact]
    public void ExecuteCanceledTest()
    {
        using var scope = _webhost.CreateNewScope();
        var executed = false;
        var executionService = scope.ServiceProvider.GetService<ICmsMonitorExecutionService>();
        var logger = scope.ServiceProvider.GetService<ICmsMonitorLogger>();
        var handleIdentifier = $"HandleExecution{DateTime.Now.ToTimestamp()}";
        executionService.Execute(new CmsMonitorExecutionSettings()
        {
            Identifier = handleIdentifier,
            MaxExecutionTime = new TimeSpan(0, 0, 0, 0, 20),
            Action = () =>
            {
                executed = true;
                Thread.Sleep(1000);
            }
        });
        // executed is set before the sleep, so this passes however the timeout is handled.
        Assert.True(executed);
        var executionLog = logger.Overview().FirstOrDefault((h)=> h.Identifier == handleIdentifier);
        Assert.NotNull(executionLog);
        Assert.Equal(MonitorExecutionState.Canceled, executionLog.State);
    }
}
