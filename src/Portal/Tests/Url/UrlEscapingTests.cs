/*
 * Checks how the IUrlHelper from a test host scope handles spaces in paths. A file under the
 * public cache path must come back without a literal space. A URL built by escaping the whole path
 * with Uri.EscapeDataString must not match one where only the spaces are encoded.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Media;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;

namespace QuaraNo.Cms.Portal.Tests.Url;

// ReSharper disable InconsistentNaming
public class UrlEscapingTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public UrlEscapingTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void UrlContentWithFileTests()
    {
        using var scoped = _webhost.CreateNewScope();
        var applicationInfo = scoped.ServiceProvider.GetService<QuaraNo.Cms.Common.CmsApplicationInfo>();
        // The file name contains spaces, which the URL helper must escape.
        var file = PathHelpers.FileInfo(applicationInfo.PublicCachePath, "eiken houten vloer.jpg");

        var urlHelper = scoped.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>();

        var content = urlHelper.Content(file);

        Assert.NotNull(content);

        // Only the absence of a raw space is checked, not the exact escaped form.
        Assert.DoesNotContain(" ", content);
    }

    [Fact]
    public void EscapeSpacesFailsWithEscapeDataStringTest()
    {
        using var scoped = _webhost.CreateNewScope();

        var urlHelper = scoped.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>();

        var domain = "https://www.example.com";
        var file = "/folder/file with space.txt";
        // Uri.EscapeDataString also escapes '/', so the path becomes
        // "%2Ffolder%2Ffile%20with%20space.txt". The result therefore cannot equal the expected
        // string, which keeps its slashes literal.
        var content = urlHelper.Content(domain + Uri.EscapeDataString(file));
        Assert.NotEqual("https://www.example.com/folder/file%20with%20space.txt", content);
    }
}
