/*
 * Checks how IDomainRequestService resolves domains against rows read directly from the database.
 * The default domain is taken as the DomainEntity with the lowest Id. The test checks that a
 * request from the scope's HttpContext counts as local and maps to that domain's default DNS, that
 * GetDefault agrees, and that DetectAndSetDomain maps hostname "localhost" to the default domain's
 * "localhost" DNS row using the context's domain caches.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests.Cms
{
    public class DomainRequestServiceTest : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _host;

        public DomainRequestServiceTest(PortalTestHostContext fixture)
        {
            _host = fixture;
        }

        [Fact]
        public void TestDefaultDomain()
        {
            using var scope = _host.CreateNewScope();
            // The context is disposed at the end of the method, after the domain service has used
            // its caches.
            using var context = scope.ServiceProvider.GetService<CmsRequestContext>()!;
            //get information outside of scope
            using var entityHelper = EntityHelper.Create();
            var domains = entityHelper.FetchCollection<DomainEntity>();
            // Ordering by Id and taking the first row fixes which domain counts as default for the
            // expected values below.
            var defaultDomain = domains.OrderBy(d => d.Id).FirstOrDefault();

            var domainService = scope.ServiceProvider.GetService<IDomainRequestService>()!;
            var cache = context.DomainCache();
            var cacheDns = context.DomainDnsCache();

            // The HttpContext comes through ?., so GetDomain may receive null when no accessor is
            // registered. The test expects a local result either way.
            var resultLocal = domainService.GetDomain(context.GetService<IHttpContextAccessor>()?.HttpContext);
            Assert.True(resultLocal.IsLocal);
            var resultDefault = domainService.GetDefault();
            Assert.Equal(defaultDomain.FkDefaultDns, resultDefault.DomainDns.Id);
            // Entity filter combining two field predicates with &: the DNS row that belongs to the
            // default domain and has Dns "localhost".
            var defaultDns = entityHelper.FetchEntity<DomainDnsEntity>((DomainDnsFields.FkDomain == defaultDomain.Id) & (DomainDnsFields.Dns == "localhost")); //should be default
            // IsLocal is false, so the service has to match on RequestedHostname through the
            // domain and DNS caches instead of treating the request as local.
            var testResult1 = domainService.DetectAndSetDomain(new DomainRequestResult()
            {
                IsLocal = false,
                RequestedHostname = "localhost"
            }, cache, cacheDns);
            Assert.Equal(defaultDomain.Id, testResult1.DomainDns.FkDomain);
            Assert.Equal(defaultDns.Id, testResult1.DomainDns.Id);
            Assert.Equal(defaultDomain.FkDefaultDns, resultLocal.DomainDns.Id);
        }
    }
}
