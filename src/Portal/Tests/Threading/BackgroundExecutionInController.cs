/*
 * Runs one request to /BackgroundRun/Run and expects 200. It then signals WaitForReturn and waits
 * up to ten seconds for WaitForTaskDone. The two events are public and static, so code running
 * inside the request can reach them. The test only sets the first event and only waits on the
 * second.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Threading;

// ReSharper disable InconsistentNaming
public class BackgroundExecutionInController : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public BackgroundExecutionInController(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    /// <summary>
    /// Static events outlive each test run and are never reset automatically, so RunTest resets
    /// both before it starts.
    /// </summary>
    public static ManualResetEvent WaitForReturn = new ManualResetEvent(false);
    public static ManualResetEvent WaitForTaskDone = new ManualResetEvent(false);

    [Fact]
    public void RunTest()
    {
        using var scope = _webhost.CreateNewScope();
        WaitForReturn.Reset();
        WaitForTaskDone.Reset();

        var response = _webhost.GetResponse("/BackgroundRun/Run");
        Assert.Equal(HttpStatusCode.OK, response.Item1);
        // Signalled only after the response has arrived, so anything blocked on this event resumes
        // after the request has returned.
        WaitForReturn.Set();

        // Wait for 10 seconds
        Assert.True(WaitForTaskDone.WaitOne(10000));
    }
}
