using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;

namespace QuaraNo.Cms.Requests
{
    /// <summary>
    /// The domain and host name a request (or local work) is for.
    /// </summary>
    public class DomainRequestResult
    {
        /// <summary>
        /// No HTTP request: the default domain was taken.
        /// </summary>
        public bool IsLocal { get; set; }

        public string RequestedHostname { get; set; }

        public DomainEntity Domain { get; set; }

        public DomainDnsEntity DomainDns { get; set; }

        /// <summary>
        /// The requested host name is not a known name of any domain.
        /// </summary>
        public bool IsUnknownHost { get; set; }
    }

    /// <summary>
    /// What the domain resolution gave for the current request, kept in the request context's storage.
    /// </summary>
    public class CmsRequestedDomainResult : DomainRequestResult
    {
    }

    /// <summary>
    /// Finds the domain of a request from its host name.
    /// </summary>
    public interface IDomainRequestService
    {
        /// <summary>
        /// The domain of the request; the default domain's default host name when there is no
        /// request or its host is unknown.
        /// </summary>
        CmsRequestedDomainResult GetDomain(HttpContext httpContext);

        /// <summary>
        /// The default domain (the lowest id) with its default host name.
        /// </summary>
        DomainRequestResult GetDefault();

        /// <summary>
        /// Fills the result's domain and host name from its requested host name.
        /// </summary>
        DomainRequestResult DetectAndSetDomain(DomainRequestResult result, List<DomainEntity> domains, List<DomainDnsEntity> domainDns);
    }

    /// <summary>
    /// The domain and host name of the current request context.
    /// </summary>
    public interface ICmsDomainContext
    {
        IDomainEntity Domain { get; }
        IDomainDnsEntity DomainDns { get; }
    }

    public static class HttpRequestExtensions
    {
        /// <summary>
        /// The full address of the request, or null without a request.
        /// </summary>
        public static Uri Uri(this HttpRequest request)
        {
            return request == null ? null : new Uri(request.GetEncodedUrl());
        }
    }
}
