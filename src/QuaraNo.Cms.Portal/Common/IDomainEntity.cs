namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// A domain (site) as the request pipeline needs it.
    /// </summary>
    public interface IDomainEntity
    {
        uint? Id { get; set; }
        string Label { get; set; }
        uint? FkDefaultDns { get; set; }
        bool ForcePrimaryDns { get; set; }
        /// <summary>Lifetime of a persistent session cookie in seconds.</summary>
        uint? CookiePersistentTimeout { get; set; }
    }

    /// <summary>
    /// One host name of a domain.
    /// </summary>
    public interface IDomainDnsEntity
    {
        uint? Id { get; set; }
        uint? FkDomain { get; set; }
        string Dns { get; set; }
    }

    public enum DomainRole
    {
        Primary,
        Secondary
    }
}
