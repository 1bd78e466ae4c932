/*
 * Requests a URL that contains spaces and a non-ASCII dash through the test host client, with
 * redirects turned off. It expects a plain 404 rather than a redirect or an error while the URL is
 * handled. The test is currently skipped.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Net;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class RedirectControllerTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public RedirectControllerTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact(Skip = "Not implemented correctly at the moment")]
        public void RedirectHeaderTest()
        {
            //Url has spaces and invalid characters, this should not be parsed into an uri, but this still needs to work
            string url = "http://www.training-site.example/be/course/1303/Basisopleiding voor interventieploegen – hotel/";

            using (IServiceScope scope = _webhost.CreateNewScope())
            {
                using (CmsRequestContext requestContext = scope.CreateLocalRequestSystemAccountContext())
                {
                    HttpWebHostClient client = new HttpWebHostClient(_webhost);
                    // Redirects are not followed, so the status checked belongs to the first
                    // response and not to a redirect target.
                    client.FollowRedirects = false;

                    var response = client.Get(url);
                    Assert.Equal(HttpStatusCode.NotFound, response.Status);
                }
            }
        }
    }
}
