using System.Net;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Portal.Common.ServiceWorker;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    /// <summary>
    /// What the test start wires in: canonical addresses and a view over HTTP through the
    /// UnitTest controller, and the service-worker service it swaps in.
    /// </summary>
    public class PortalTestStartupTests : IClassFixture<PortalTestHostContext>
    {
        private readonly UnitTestWebHost<PortalTestStartup> _webhost;

        public PortalTestStartupTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void UrlCanonicalTest()
        {
            Assert.Equal("https://www.example.com/a/b", _webhost.GetResponseString("/UnitTest/UrlCanonical?virtualPath=/a/b&protocol=Https&host=www.example.com"));
            // Without a host the request's own host name (the default domain's) is taken.
            Assert.Equal("http://localhost/a", _webhost.GetResponseString("/UnitTest/UrlCanonical?virtualPath=~/a"));
        }

        [Fact]
        public void RenderServiceUnitTestViewTest()
        {
            var (status, body) = _webhost.GetResponse("/UnitTest/RenderServiceUnitTest");
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains("RenderServiceUnitTest", body);
        }

        [Fact]
        public void ServiceWorkerCacheNameTest()
        {
            using var scope = _webhost.CreateNewScope();
            using var helper = EntityHelper.Create();
            var domain = helper.FetchCollection<DomainEntity>().First();
            Assert.Equal($"mockup-{domain.Id}", scope.ServiceProvider.GetRequiredService<ICmsServiceWorkerService>().CacheName(domain));
        }
    }
}
