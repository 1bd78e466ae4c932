/*
 * Tests the platform's dependency-injection lifetimes and the per-scope CmsRequestContextStack,
 * both directly and through the RequestStack test controller. A plain ServiceCollection with
 * counting factories shows when transient, scoped and singleton instances get built. Scopes from
 * the shared PortalTestHostContext fixture show that each scope has its own stack and that each
 * CreateLocalRequestContext call pushes a new context onto it. The last two tests call controller
 * actions over the test host and check the JSON they return, so they cover the same rules inside a
 * real request pipeline.
 */
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.Net;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Cms
{

    /// <summary>
    /// Every test gets the same web host through the xUnit class fixture, so state kept in
    /// singletons is shared across these tests.
    /// </summary>
    public class CmsRequestContextStackTest : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public CmsRequestContextStackTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        /// <summary>
        /// Each factory increments a counter, so the asserts show how many instances the container
        /// built after each scope.
        /// </summary>
        [Fact]
        static void TestServiceScope()
        {
            var sc = new ServiceCollection();
            int transientCount = 0;
            int scopedCount = 0;
            int singletonCount = 0;

            // Interlocked keeps the counts correct even if the container calls a factory from
            // another thread.
            sc.AddTransient<ATransientModel>((s) =>
            {
                Interlocked.Increment(ref transientCount);
                return new ATransientModel();
            });
            sc.AddScoped((s) =>
            {
                Interlocked.Increment(ref scopedCount);
                return new AScopedModel();
            });
            sc.AddSingleton<ASingletonModel>((s) =>
            {
                Interlocked.Increment(ref singletonCount);
                return new ASingletonModel();
            });

            var services = sc.BuildServiceProvider();

            using (var scope1 = services.CreateScope())
            {
                var s1_t1 = scope1.ServiceProvider.GetService<ATransientModel>();
                var s1_s1 = scope1.ServiceProvider.GetService<AScopedModel>();
                var s1_ss1 = scope1.ServiceProvider.GetService<ASingletonModel>();
            }
            // First scope: each service is resolved once, so each factory has run once (1, 1, 1).
            Assert.Equal(1, transientCount);
            Assert.Equal(1, scopedCount);
            Assert.Equal(1, singletonCount);
            using (var scope1 = services.CreateScope())
            {
                var s1_t1 = scope1.ServiceProvider.GetService<ATransientModel>();
                var s1_s1 = scope1.ServiceProvider.GetService<AScopedModel>();
                var s1_ss1 = scope1.ServiceProvider.GetService<ASingletonModel>();
            }
            // Second scope: the transient and scoped counts rise to 2, while the singleton is
            // reused from the root provider and stays at 1.
            Assert.Equal(2, transientCount);
            Assert.Equal(2, scopedCount);
            Assert.Equal(1, singletonCount);
            using (var scope1 = services.CreateScope())
            {
                // Resolving each service twice in one scope builds two transients (2 + 2 = 4) but
                // only one scoped instance (2 + 1 = 3).
                var s1_t1 = scope1.ServiceProvider.GetService<ATransientModel>();
                s1_t1 = scope1.ServiceProvider.GetService<ATransientModel>();
                var s1_s1 = scope1.ServiceProvider.GetService<AScopedModel>();
                s1_s1 = scope1.ServiceProvider.GetService<AScopedModel>();
                var s1_ss1 = scope1.ServiceProvider.GetService<ASingletonModel>();
            }
            Assert.Equal(4, transientCount);
            Assert.Equal(3, scopedCount);
            Assert.Equal(1, singletonCount);
        }

        /// <summary>
        /// Test services are distinct from eachother
        /// </summary>
        [Fact]
        public void CmsRequestContextStackInScopeTest()
        {
            // The two scopes are live at the same time, so instances from one can be compared with
            // the other.
            using (var scope1 = _webhost.CreateNewScope())
            using (var scope2 = _webhost.CreateNewScope())
            {
                var s1_t1 = scope1.ServiceProvider.GetService<ATransientModel>();
                var s2_t1 = scope2.ServiceProvider.GetService<ATransientModel>();
                Assert.NotEqual(s1_t1, s2_t1);
                var s1_s1 = scope1.ServiceProvider.GetService<AScopedModel>();
                var s2_s1 = scope2.ServiceProvider.GetService<AScopedModel>();
                Assert.NotEqual(s1_s1, s2_s1);
                // CmsRequestContextStack is resolved per scope, so each scope gets its own stack
                // and its own Count.
                var s1_cs = scope1.ServiceProvider.GetService<CmsRequestContextStack>();
                var s2_cs = scope2.ServiceProvider.GetService<CmsRequestContextStack>();
                Assert.NotEqual(s1_cs, s2_cs);
                // Each CreateLocalRequestContext call pushes onto the stack it is called on, so
                // Count becomes 1 on both stacks.
                var s1_cs2_rc1 = s1_cs.CreateLocalRequestContext();
                var s2_cs2_rc1 = s2_cs.CreateLocalRequestContext();
                Assert.NotEqual(s1_cs2_rc1, s2_cs2_rc1);
                Assert.Equal(1, s1_cs.Count);
                Assert.Equal(1, s2_cs.Count);
                //Add a new request
                var s1_cs2_rc2 = s1_cs.CreateLocalRequestContext();
                Assert.NotEqual(s1_cs2_rc1, s1_cs2_rc2);
                Assert.NotEqual(s2_cs2_rc1, s1_cs2_rc2);
                Assert.Equal(2, s1_cs.Count);
                Assert.Equal(1, s2_cs.Count);
                //Test singleton values for the same request context, should be the same
                var s1_cs2_rc1_s1 = s1_cs2_rc1.GetService<ASingletonModel>();
                var s1_cs2_rc2_s1 = s2_cs2_rc1.GetService<ASingletonModel>();
                var s1_cs2_rc3_s1 = s1_cs2_rc2.GetService<ASingletonModel>();
                Assert.Equal(s1_cs2_rc1_s1, s1_cs2_rc2_s1);
                Assert.Equal(s1_cs2_rc2_s1, s1_cs2_rc3_s1);
                //Test transient values for the same request context, should be different
                var s1_cs2_rc1_t1 = s1_cs2_rc1.GetService<ATransientModel>();
                var s1_cs2_rc2_t1 = s2_cs2_rc1.GetService<ATransientModel>();
                var s1_cs2_rc3_t1 = s1_cs2_rc2.GetService<ATransientModel>();
                Assert.NotEqual(s1_cs2_rc1_t1, s1_cs2_rc2_t1);
                Assert.NotEqual(s1_cs2_rc2_t1, s1_cs2_rc3_t1);
                Assert.NotEqual(s1_cs2_rc1_t1, s1_cs2_rc3_t1);
            }
        }

        [Fact]
        public void CmsRequestContextStackLocalServiceProviderTest()
        {
            using (var scope1 = _webhost.CreateNewScope())
            {
                // The URL is built from an expression over the controller action, which keeps the
                // test tied to the route the controller really exposes.
                var url = scope1.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>()!;
                var apiPath = url.Action<QuaraNo.Cms.Portal.Tests.Mvc.RequestStackController>(c => c.CreateLocal());
                Assert.Equal("/RequestStack/CreateLocal", apiPath);
                // GetResponse returns a tuple: Item1 is the HTTP status and Item2 is the response
                // body, which is deserialized below.
                var result = _webhost.GetResponse(apiPath);
                var response = JsonConvert.DeserializeObject<CreateLocalResponse>(result.Item2);
                Assert.NotNull(response);
                Assert.Equal("sc2", response.Key);
                Assert.False(response.IsRequestHelper);
            }
        }

        [Fact]
        public void TestScopes()
        {
            using (var scope1 = _webhost.CreateNewScope())
            {
                var url = scope1.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>()!;
                // The controller's TestScopes action repeats the scope checks inside a live
                // request and returns the results as flags and counts.
                var apiPath = url.Action<QuaraNo.Cms.Portal.Tests.Mvc.RequestStackController>(c => c.TestScopes());
                Assert.Equal("/RequestStack/TestScopes", apiPath);
                var result = _webhost.GetResponse(apiPath);
                Assert.Equal(System.Net.HttpStatusCode.OK, result.Item1);
                var response = JsonConvert.DeserializeObject<ScopeTestModel>(result.Item2);
                Assert.NotNull(response);
                Assert.False(response.ScopedModelEqual);
                Assert.False(response.CmsRequestContextStackEqual);
                Assert.False(response.CreateLocalRequestContextEqual);
                // The expected counts match the direct test above: one context on each stack, then
                // a second push onto the first stack only (2 and 1).
                Assert.Equal(1, response.Count1);
                Assert.Equal(1, response.Count2);
                Assert.False(response.localRequestOnStackEqual);
                Assert.False(response.localRequestOnStackEqual2);
                Assert.Equal(2, response.localRequestOnStack1Count);
                Assert.Equal(1, response.localRequestOnStack2Count);
                Assert.True(response.SingletonEqual1);
                Assert.True(response.SingletonEqual2);
                Assert.False(response.TransientEqual1);
                Assert.False(response.TransientEqual2);
                Assert.False(response.TransientEqual3);
            }
        }
    }
}
