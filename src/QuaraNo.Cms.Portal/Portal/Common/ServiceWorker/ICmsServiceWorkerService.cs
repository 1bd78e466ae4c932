using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Portal.Common.ServiceWorker
{
    /// <summary>
    /// The offline cache (service worker) settings of a domain.
    /// </summary>
    public interface ICmsServiceWorkerService
    {
        /// <summary>
        /// The name of the domain's browser cache.
        /// </summary>
        string CacheName(IDomainEntity domain);

        DomainServiceWorkerModel DomainServiceWorkerSettingsModel(CmsRequestContext requestContext, uint fkDomain);

        DomainServiceWorkerModel Save(CmsRequestContext requestContext, uint fkDomain, DomainServiceWorkerModel model);

        DomainServiceWorkerCacheModel ServiceWorkerDomainCache(CmsRequestContext requestContext);
    }

    /// <summary>
    /// Whether a domain's pages are cached for offline use.
    /// </summary>
    public class DomainServiceWorkerModel
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The cache a domain's service worker fills.
    /// </summary>
    public class DomainServiceWorkerCacheModel
    {
        public string CacheName { get; set; }
    }
}
