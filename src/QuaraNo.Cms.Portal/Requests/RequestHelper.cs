using Microsoft.AspNetCore.Http;

namespace QuaraNo.Cms.Requests
{
    /// <summary>
    /// The context of an HTTP request: the domain comes from the requested host.
    /// </summary>
    public class RequestHelper : CmsRequestContext
    {
        private readonly HttpContext _httpContext;

        public RequestHelper(IServiceProvider services, CmsRequestContextStack stack, HttpContext httpContext) : base(services, stack)
        {
            _httpContext = httpContext;
        }

        public override HttpContext HttpContext => _httpContext;
    }

    /// <summary>
    /// Scoped: holds the HTTP context when the scope is a request's scope.
    /// </summary>
    public class CmsRequestScope
    {
        public HttpContext HttpContext { get; set; }
    }
}
