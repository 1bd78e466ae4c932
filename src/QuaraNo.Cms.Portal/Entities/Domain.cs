/*
 * Maps sites (domain) and their host names (domain_dns). The classes implement IDomainEntity and
 * IDomainDnsEntity so the request context can hand them out through CmsDomainContext.
 * DomainRequestService matches request host names against DomainDnsEntity.Dns and, for the
 * fallback domain, uses FkDefaultDns to pick its host name. The Relation classes join a domain and
 * its host names in both directions.
 */
using QuaraNo.Cms.Common;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Entities
{
    /// <summary>A site: its label, role and default host name.</summary>
    [EntityTable("domain")]
    public class DomainEntity : EntityBase, IDomainEntity
    {
        public string Label { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Stored through Get and Set as the DomainRole enum rather than a raw number.
        /// </summary>
        public DomainRole? Role { get => Get<DomainRole?>(); set => Set(value); }
        /// <summary>
        /// The only non-nullable column of this entity.
        /// </summary>
        public bool ForcePrimaryDns { get => Get<bool>(); set => Set(value); }
        /// <summary>
        /// Read by DetectAndSetDomain when this domain is the fallback. If it matches no DNS row,
        /// the domain's lowest-Id DNS row is used instead.
        /// </summary>
        public uint? FkDefaultDns { get => Get<uint?>(); set => Set(value); }
        public string SiteOwnerDescription { get => Get<string>(); set => Set(value); }
        public int? LanguageCode { get => Get<int?>(); set => Set(value); }
        public uint? CookiePersistentTimeout { get => Get<uint?>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class DomainFields
    {
        /// <summary>
        /// Must precede the field lookups, since static initializers run in textual order.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<DomainEntity>();

        public static readonly EntityField Id = Table[nameof(DomainEntity.Id)];
        public static readonly EntityField Label = Table[nameof(DomainEntity.Label)];
        public static readonly EntityField Role = Table[nameof(DomainEntity.Role)];
        public static readonly EntityField ForcePrimaryDns = Table[nameof(DomainEntity.ForcePrimaryDns)];
        public static readonly EntityField FkDefaultDns = Table[nameof(DomainEntity.FkDefaultDns)];
        public static readonly EntityField SiteOwnerDescription = Table[nameof(DomainEntity.SiteOwnerDescription)];
        public static readonly EntityField LanguageCode = Table[nameof(DomainEntity.LanguageCode)];
        public static readonly EntityField CookiePersistentTimeout = Table[nameof(DomainEntity.CookiePersistentTimeout)];
        public static readonly EntityField DateCreated = Table[nameof(DomainEntity.DateCreated)];

        public static class Relation
        {
            /// <summary>
            /// Joins domain.Id to domain_dns.FkDomain, the host names that belong to a domain.
            /// </summary>
            public static readonly EntityRelation Dns = new(Id, DomainDnsFields.FkDomain);
        }
    }

    /// <summary>A host name of a domain.</summary>
    [EntityTable("domain_dns")]
    public class DomainDnsEntity : EntityBase, IDomainDnsEntity
    {
        public uint? FkDomain { get => Get<uint?>(); set => Set(value); }
        /// <summary>
        /// Compared with the request host ignoring case and without a port, so differences in case
        /// do not matter.
        /// </summary>
        public string Dns { get => Get<string>(); set => Set(value); }
    }

    public static class DomainDnsFields
    {
        public static readonly EntityTable Table = EntityTable.Get<DomainDnsEntity>();

        public static readonly EntityField Id = Table[nameof(DomainDnsEntity.Id)];
        public static readonly EntityField FkDomain = Table[nameof(DomainDnsEntity.FkDomain)];
        public static readonly EntityField Dns = Table[nameof(DomainDnsEntity.Dns)];

        public static class Relation
        {
            /// <summary>
            /// The reverse join, from a host name's FkDomain to its domain's Id.
            /// </summary>
            public static readonly EntityRelation Domain = new(FkDomain, DomainFields.Id);
        }
    }
}
