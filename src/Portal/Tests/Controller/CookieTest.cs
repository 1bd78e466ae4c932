/*
 * Calls the SetCookieAccepted endpoint on the shared portal test host and parses the JSON reply
 * into a VerboseResponseResult wrapping CookieSettingsModel. It expects the call to succeed and
 * both analytics and social media to be allowed afterwards.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System.Text.Json;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Cookies;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class CookieTest : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public CookieTest(PortalTestHostContext fixture)
        {
            // xUnit creates one fixture per test class, so every test in this class shares this
            // host.
            _webhost = fixture;
        }

        [Xunit.Fact]
        public void DefaultCookieAcceptTest()
        {
            string resultstring = _webhost.GetResponseString("/CookieTest/SetCookieAccepted");
            Assert.NotNull(resultstring);
            VerboseResponseResult<QuaraNo.Cms.Cookies.CookieSettingsModel> result = JsonConvert.DeserializeObject<VerboseResponseResult<QuaraNo.Cms.Cookies.CookieSettingsModel>>(resultstring);
            Assert.NotNull(result);
            Assert.True(result.Succes);
            Assert.True(result.Data.AllowAnalytics);
            Assert.True(result.Data.AllowSocialMedia);
        }


    }

}
