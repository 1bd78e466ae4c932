using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;

namespace QuaraNo.Cms
{
    /// <summary>
    /// Services of a request context.
    /// </summary>
    public static class CmsRequestContextExtensions
    {
        public static IUrlHelper UrlHelper(this CmsRequestContext context) => context.GetService<IUrlHelper>();

        public static CmsSettingsHelper Settings(this CmsRequestContext context) => context.GetService<CmsSettingsHelper>();

        /// <summary>
        /// All domains.
        /// </summary>
        public static List<DomainEntity> DomainCache(this CmsRequestContext context) => context.GetService<EntityCollectionCache<DomainEntity>>().Collection;

        /// <summary>
        /// All host names of all domains.
        /// </summary>
        public static List<DomainDnsEntity> DomainDnsCache(this CmsRequestContext context) => context.GetService<EntityCollectionCache<DomainDnsEntity>>().Collection;
    }
}
