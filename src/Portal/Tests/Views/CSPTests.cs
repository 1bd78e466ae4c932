/*
 * Renders the same CSP view twice in one system-account request context. Between the two renders
 * it changes that context's ContentSecurityPolicy: it makes sure MediaSrc exists, clears its
 * Source and enables Blob. The second render must then contain "media-src blob:", so the policy is
 * read from the request context at render time.
 */
using QuaraNo.Cms.CSP;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Views;

public class CSPTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public CSPTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void RenderCSPTags()
    {
        using var scoped = _webhost.CreateNewScope();
        using var ctx = scoped.CreateLocalRequestSystemAccountContext();
        var viewRenderService = ctx.GetRenderService();
        Assert.NotNull(viewRenderService);
        var html = viewRenderService.RenderToString("~/Views/PortalTests/CspRender.cshtml", null);
        Assert.NotNull(html);

        // ??= creates MediaSrc only when it is null, so the non-null assertions on the next lines
        // hold.
        ctx.ContentSecurityPolicy().MediaSrc ??= new();
        // With Source cleared and Blob set, blob is what the directive is expected to carry.
        ctx.ContentSecurityPolicy().MediaSrc!.Source = null;
        ctx.ContentSecurityPolicy().MediaSrc!.Blob = true;

        html = viewRenderService.RenderToString("~/Views/PortalTests/CspRender.cshtml", null);
        Assert.NotNull(html);

        Assert.Contains("media-src blob:", html);
    }
}
