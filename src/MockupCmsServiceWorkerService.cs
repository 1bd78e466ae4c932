/*
 * Test stub for ICmsServiceWorkerService that builds a cache name from the domain id and returns
 * null from every other member, with the null-forgiving operator silencing nullability warnings.
 */
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Portal.Common.ServiceWorker;

public class MockupCmsServiceWorkerService : ICmsServiceWorkerService
{
    public string CacheName(IDomainEntity domain)
    {
        // Example: a domain whose Id is 7 gives "mockup-7".
        return $"mockup-{domain.Id}";
    }

    public DomainServiceWorkerModel DomainServiceWorkerSettingsModel(CmsRequestContext requestContext, uint fkDomain)
    {
        return null!;
    }

    public DomainServiceWorkerModel Save(CmsRequestContext requestContext, uint fkDomain, DomainServiceWorkerModel model)
    {
        return null!;
    }

    public DomainServiceWorkerCacheModel ServiceWorkerDomainCache(CmsRequestContext requestContext)
    {
        return null!;
    }
}
