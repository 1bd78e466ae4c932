using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Portal.TestHelper;
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class UnitTestController : CmsControllerBase
    {
        public UnitTestController(CmsRequestContext requestContext) : base(requestContext)
        {
        }

        /// <summary>
        /// A non-empty host builds a mock DNS entry with Id 1 and FkDomain 1 instead of using the
        /// current domain. Protocol defaults to Http.
        /// </summary>
        public ContentResult UrlCanonical(string virtualPath, HttpProtocols? protocol, string host)
        {
            IDomainDnsEntity domainDns;
            if (!string.IsNullOrEmpty(host))
            {
                domainDns = new MockupDomainDnsModel()
                {
                    Id = 1,
                    Dns = host,
                    FkDomain = 1
                };
            }
            else
            {
                var domainContext = RequestContext.GetService<ICmsDomainContext>();
                domainDns = domainContext.DomainDns;
            }
            return new ContentResult()
            {
                Content = Url.Canonical(RequestContext, protocol ?? HttpProtocols.Http, domainDns, virtualPath)
            };
        }

        public IActionResult RenderServiceUnitTest()
        {
            // "~" makes the view path relative to the application root.
            var path = "~/Portal/Views/Xunit/RenderServiceUnitTest.cshtml";
            return View(path);
        }

        /// <summary>
        /// Lets tests call GetRouteValuesFromUri with any Uri.
        /// </summary>
        public virtual RouteValueDictionary CallGetRouteValuesFromUriTest(Uri uri)
        {
            return GetRouteValuesFromUri(uri);
        }
    }
}
