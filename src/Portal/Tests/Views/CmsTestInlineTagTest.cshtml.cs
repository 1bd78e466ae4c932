/*
 * Renders the InlineTagTest view in a system-account request context. The output must be exactly "
 * < ", with its surrounding spaces and the less-than sign not HTML-encoded.
 */
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Views;


public class CmsTestInlineTagTest : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public CmsTestInlineTagTest(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void LiteralTextTagTests()
    {
        using var scoped = _webhost.CreateNewScope();
        using var ctx = scoped.CreateLocalRequestSystemAccountContext();
        var viewRenderService = ctx.GetRenderService();
        Assert.NotNull(viewRenderService);
        var html = viewRenderService.RenderToString("~/Portal/Views/CmsTest/InlineTagTest.cshtml", null);
        Assert.NotNull(html);
        // Assert.Equal is exact, so any added whitespace or an encoded "&lt;" fails the test.
        Assert.Equal(" < ", html);
    }
}
