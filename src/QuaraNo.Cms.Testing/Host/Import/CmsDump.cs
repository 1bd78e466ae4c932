using QuaraNo.Cms.Authentication;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Testing.Host.Import
{
    /// <summary>
    /// Seed data for an empty database: domains with their host names, authorizations and
    /// accounts, and cultures.
    /// </summary>
    public class CmsDump
    {
        public List<CmsDumpDomain> Domains { get; set; }
        public List<CmsDumpCulture> Culture { get; set; }
    }

    public class CmsDumpDomain
    {
        public string label { get; set; }
        public DomainRole Role { get; set; }
        public bool ForcePrimaryDns { get; set; }
        public List<CmsDumpDomainDns> Dns { get; set; }
        public CmsDumpSiteOwner SiteOwner { get; set; }
        public AvailableCultures? LanguageCode { get; set; }
        public List<CmsDumpDomainAuthorization> Authorization { get; set; }
        public List<CmsDumpAccount> Accounts { get; set; }
    }

    public class CmsDumpDomainDns
    {
        public string Dns { get; set; }

        /// <summary>
        /// Becomes the domain's default host name.
        /// </summary>
        public bool Default { get; set; }
    }

    public class CmsDumpSiteOwner
    {
        public string Description { get; set; }
    }

    public class CmsDumpDomainAuthorization
    {
        public string Label { get; set; }
        public List<CmsAuthorizationRoles> Roles { get; set; }
    }

    public class CmsDumpAccount
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// Labels of the domain's authorizations the account gets.
        /// </summary>
        public List<string> Authorizations { get; set; }
    }

    public class CmsDumpCulture
    {
        public string Culture { get; set; }
        public string Language { get; set; }
        public AvailableCultures LanguageCode { get; set; }
    }
}
