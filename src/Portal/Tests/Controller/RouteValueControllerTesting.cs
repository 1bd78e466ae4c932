/*
 * Resolves a URI into route values by calling UnitTestController directly with a request context
 * from a fresh service scope. No HTTP request is made. It expects the path /UnitTest/UrlNormalize
 * to map to controller "UnitTest" and action "UrlNormalize".
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using QuaraNo.Cms.Testing.Host;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class RouteValueControllerTesting : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public RouteValueControllerTesting(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Xunit.Fact]
        public void GetRouteValuesFromUriTest()
        {
            // The scope owns the request context, and both are disposed when the test ends.
            using (IServiceScope scope = _webhost.CreateNewScope())
            {
                //Get the requestcontext from the servicescope
                using (CmsRequestContext requestContext = scope.ServiceProvider.GetService<CmsRequestContext>())
                {

                    Uri uri = new Uri("http://localhost/UnitTest/UrlNormalize");
                    // The controller is constructed by hand, so only its own route parsing runs
                    // and no request pipeline is involved.
                    UnitTestController controller = new UnitTestController(requestContext);
                    var result = controller.CallGetRouteValuesFromUriTest(uri);
                    Assert.NotNull(result);
                    // Both keys are checked before indexing, so a missing key fails the assertion
                    // instead of throwing.
                    Assert.True(result.ContainsKey("controller"));
                    Assert.True(result.ContainsKey("action"));
                    Assert.Equal("UnitTest", result["controller"]);
                    Assert.Equal("UrlNormalize", result["action"]);
                }
            }
        }

    }

}
