using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Template;
using QuaraNo.Cms.Controllers;

namespace QuaraNo.Cms.Portal.Controllers
{
    /// <summary>
    /// Base of the CMS's controllers: the request context and JSON answers.
    /// </summary>
    public abstract partial class CmsControllerBase : Controller
    {
        /// <summary>
        /// The conventional route of the CMS.
        /// </summary>
        public const string DefaultRouteTemplate = "{controller}/{action}/{id?}";

        protected CmsControllerBase(CmsRequestContext requestContext)
        {
            RequestContext = requestContext;
        }

        public CmsRequestContext RequestContext { get; }

        protected VerboseResponseResult CreateResponse() => new VerboseResponseResult();

        protected VerboseResponseResult<T> CreateResponse<T>() => new VerboseResponseResult<T>();

        /// <summary>
        /// The route values the conventional route reads from the address's path, with its query
        /// values.
        /// </summary>
        protected RouteValueDictionary GetRouteValuesFromUri(Uri uri)
        {
            var values = new RouteValueDictionary();
            var matcher = new TemplateMatcher(TemplateParser.Parse(DefaultRouteTemplate), new RouteValueDictionary());
            if (!matcher.TryMatch(uri.AbsolutePath, values))
            {
                return null;
            }
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);
            foreach (var item in query)
            {
                values.TryAdd(item.Key, item.Value.ToString());
            }
            return values;
        }
    }

    /// <summary>
    /// Base of the portal's controllers: every action asks for a signed-in account.
    /// </summary>
    [AuthorizationRequired]
    public abstract class PortalControllerBase : CmsControllerBase
    {
        protected PortalControllerBase(CmsRequestContext requestContext) : base(requestContext)
        {
        }
    }
}
