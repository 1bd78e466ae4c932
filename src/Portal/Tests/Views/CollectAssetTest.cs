/*
 * Calls CollectRegisteredAsset on a system-account request context and renders the SessionTest
 * view inside its callback. After that render, the callback's second argument must hold at least
 * one entry in FetchedList.
 */
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Views;

public class CollectAssetTest : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public CollectAssetTest(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }


    [Fact]
    public void CollectScriptRegisteredTest()
    {
        using var scoped = _webhost.CreateNewScope();
        using var ctx = scoped.CreateLocalRequestSystemAccountContext();

        // Call trought generated action
        ctx.CollectRegisteredAsset((r, s, c, m) =>
        {
            // The render service comes from the callback's first argument, not from the outer
            // request context.
            var viewRenderService = r.GetRenderService();
            Assert.NotNull(viewRenderService);
            var html = viewRenderService.RenderToString("~/Portal/Views/CmsTest/SessionTest.cshtml", null);
            Assert.NotNull(html);

            // Checked inside the callback, right after the render.
            Assert.True(s.FetchedList.Count > 0);
        });
    }
}
