/*
 * Tests HTML URL rewriting and BBCode parsing inside a scope of the test web host. ParseHtmlTests
 * feeds an app-relative link through ContentParser.FixUrlsInHtml using the scope's IUrlHelper.
 * BBCodeParsingTest uses the "default" and "cms" configurations from BBCodeConfigurationContainer
 * with a context that wraps a local request context, and checks the exact HTML produced.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using QuaraNo.Cms.Html;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;


namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class ContentParserTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public ContentParserTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void ParseHtmlTests()
        {
            // The "~/" prefix marks an app-relative URL. The expected output shows it resolved by
            // the url helper to "/test-url".
            var testContent = "<p><a href=\"~/test-url\">click me</a></p>";
            using (var serviceScope = _webhost.CreateNewScope())
            {
                var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                var urlHelper = serviceScope.ServiceProvider.GetService<IUrlHelper>();
                Assert.NotNull(urlHelper);
                var parser = new ContentParser(null);
                var fixedHtml = parser.FixUrlsInHtml(urlHelper, testContent);
                var expected = "<p><a href=\"/test-url\">click me</a></p>";
                Assert.Equal(expected, fixedHtml);
            }
        }

        [Fact]
        public void BBCodeParsingTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            using (var cms = serviceScope.CreateLocalRequestContext())
            {
                var conf = BBCode.BBCodeConfigurationContainer.Instance["default"];
                Assert.NotNull(conf);
                var contexts = new BBCode.TagSets.CmsTagset.BBCodeCmsContext()
                {
                    RequestContext = cms
                };
                var parse = new BBCode.BBCodeProgressiveParser();
                // With the "default" configuration, each newline becomes "<br />" and [b] becomes
                // <strong>, so "test\n\n[b]…" gives two breaks before the bold text.
                var result = parse.Parse("test\n\n[b]Some bold text[/b]".AsSpan(), conf, contexts);
                Assert.NotNull(result);
                Assert.Equal("test<br /><br /><strong>Some bold text</strong>", result);

                conf = BBCode.BBCodeConfigurationContainer.Instance["cms"];
                Assert.NotNull(conf);
                // With the "cms" configuration, [class=…] becomes a div with that class. The
                // expected output has no <br /> for the single newline after [/class].
                result = parse.Parse("[class=my class]test[/class]\n[b]Some bold text[/b]".AsSpan(), conf, contexts);
                Assert.NotNull(result);
                Assert.Equal("<div class=\"my class\">test</div><strong>Some bold text</strong>", result);

                // The expected output keeps the two leading spaces, resolves "~/test" to "/test"
                // for src, uses "test" for alt and title, and turns the two newlines into breaks.
                result = parse.Parse("  [img align=\"left\"]~/test[/img]\n\n[b]Some bold text[/b]".AsSpan(), conf, contexts);
                Assert.NotNull(result);
                Assert.Equal("  <img align=\"left\" src=\"/test\" alt=\"test\" title=\"test\"/><br /><br /><strong>Some bold text</strong>", result);
            }

        }
    }
}
