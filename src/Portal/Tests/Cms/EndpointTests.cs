/*
 * Smoke test: ICmsEndpointHelper.GetEndpoints, given a system-account local request context and
 * that context's url helper, must return a non-null model.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;


namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class EndpointTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public EndpointTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void GetEndpointsTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            using (var context = serviceScope.CreateLocalRequestSystemAccountContext())
            {
                var endpoint = serviceScope.ServiceProvider.GetService<ICmsEndpointHelper>();
                Assert.NotNull(endpoint);
                var model = endpoint.GetEndpoints(context,context.UrlHelper());
                Assert.NotNull(model);
            }
        }
    }
}
