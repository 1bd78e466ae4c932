/*
 * Works out which site (domain) and host-name entry serve a request. It matches the request's host
 * name against the DNS rows and, when nothing matches, falls back to the domain with the lowest Id
 * and that domain's default or first host name. GetDomain reads both tables from the request
 * scope's caches when there is an HTTP context. Otherwise, and in GetDefault, it fetches them
 * through an EntityHelper that is disposed when the method returns. Both paths fill their result
 * in place through DetectAndSetDomain. CmsDomainContext exposes what the scope's request context
 * holds.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Requests;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.DomainResolver
{
    /// <summary>
    /// Resolves host names to domains through their DNS entries.
    /// </summary>
    public class DomainRequestService : IDomainRequestService
    {
        /// <summary>
        /// A request's domain is read from its scope's cached tables, which later steps of the
        /// request share.
        /// </summary>
        public CmsRequestedDomainResult GetDomain(HttpContext httpContext)
        {
            // IsLocal is true only when there is no HTTP context. Host.Host leaves out any port,
            // so the port never takes part in matching.
            var result = new CmsRequestedDomainResult
            {
                IsLocal = httpContext == null,
                RequestedHostname = httpContext?.Request.Host.Host
            };
            if (httpContext != null)
            {
                var services = httpContext.RequestServices;
                // GetRequiredService throws if either cache is not registered in the request's
                // services.
                DetectAndSetDomain(result, services.GetRequiredService<EntityCollectionCache<DomainEntity>>().Collection, services.GetRequiredService<EntityCollectionCache<DomainDnsEntity>>().Collection);
                return result;
            }
            // Without a context, both tables are fetched in full on every call.
            using var helper = EntityHelper.Create();
            DetectAndSetDomain(result, helper.FetchCollection<DomainEntity>(), helper.FetchCollection<DomainDnsEntity>());
            return result;
        }

        public DomainRequestResult GetDefault()
        {
            using var helper = EntityHelper.Create();
            // IsLocal is set, so host lookup is skipped, IsUnknownHost ends false and the fallback
            // domain is returned.
            return DetectAndSetDomain(new DomainRequestResult { IsLocal = true }, helper.FetchCollection<DomainEntity>(), helper.FetchCollection<DomainDnsEntity>());
        }

        public DomainRequestResult DetectAndSetDomain(DomainRequestResult result, List<DomainEntity> domains, List<DomainDnsEntity> domainDns)
        {
            // The match ignores case and takes the first matching row in list order. A local
            // request or an empty host name leaves dns null.
            var dns = result.IsLocal || string.IsNullOrEmpty(result.RequestedHostname)
                ? null
                : domainDns.FirstOrDefault(d => string.Equals(d.Dns, result.RequestedHostname, StringComparison.OrdinalIgnoreCase));
            // A DNS row whose FkDomain names no listed domain is treated as if the host were not
            // found.
            var domain = dns == null ? null : domains.FirstOrDefault(d => d.Id == dns.FkDomain);
            // Local requests also take the fallback but are never flagged as unknown hosts.
            result.IsUnknownHost = !result.IsLocal && domain == null;
            if (domain == null)
            {
                // Example: with domains 3 and 5 and no match, domain 3 is used. Its dns is the row
                // whose Id equals its FkDefaultDns, else its lowest-Id DNS row. With no domains,
                // domain stays null.
                domain = domains.OrderBy(d => d.Id).FirstOrDefault();
                dns = domainDns.FirstOrDefault(d => d.Id == domain?.FkDefaultDns)
                      ?? domainDns.Where(d => d.FkDomain == domain?.Id).OrderBy(d => d.Id).FirstOrDefault();
            }
            result.Domain = domain;
            result.DomainDns = dns;
            return result;
        }
    }

    /// <summary>
    /// Scoped: the domain of the scope's request context.
    /// </summary>
    public class CmsDomainContext : ICmsDomainContext
    {
        private readonly CmsRequestContext _requestContext;

        public CmsDomainContext(CmsRequestContext requestContext)
        {
            _requestContext = requestContext;
        }

        /// <summary>
        /// Both values are read from the request context on each access, not captured at
        /// construction.
        /// </summary>
        public IDomainEntity Domain => _requestContext.Domain;
        public IDomainDnsEntity DomainDns => _requestContext.DomainDns;
    }
}
