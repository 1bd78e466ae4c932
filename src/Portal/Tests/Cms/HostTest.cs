/*
 * Sends "/RequestStack/hello" to the test host with the current culture and UI culture set to
 * nl-NL, and expects the body to be the text "Hello".
 */
using System.Globalization;
using QuaraNo.Cms.Portal.Tests.Mvc;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class HostTest : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public HostTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void UnitTestWebHostHelloResponseTest()
        {

            // Culture is set on the test thread before the request, so the request path runs under
            // Dutch culture settings.
            CultureInfo language = new CultureInfo("nl-NL");
            CultureInfo.CurrentUICulture = language;
            CultureInfo.CurrentCulture = language;


            var result = _webhost.GetResponseString("/RequestStack/hello");
            Assert.Equal(nameof(RequestStackController.Hello), result);
        }
    }
}
