using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Portal.TestHelper
{
    /// <summary>
    /// A host name that is not stored, for building addresses in tests.
    /// </summary>
    public class MockupDomainDnsModel : IDomainDnsEntity
    {
        public uint? Id { get; set; }
        public uint? FkDomain { get; set; }
        public string Dns { get; set; }
    }
}
