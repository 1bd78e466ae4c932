using Microsoft.Extensions.Primitives;
using QuaraNo.Cms.Cookies.AcceptCookie;
using QuaraNo.Cms.Portal.Controllers;

namespace QuaraNo.Cms
{
    /// <summary>
    /// Cookie consent of a request context and of a controller's request.
    /// </summary>
    public static class CmsCookieExtensions
    {
        /// <summary>
        /// The consent of the context: the choice made earlier in this request, else the consent cookie's.
        /// </summary>
        public static CmsAcceptCookieModel CookieSettings(this CmsRequestContext context)
        {
            return context.Storage<CmsAcceptCookieModel>()
                   ?? context.Storage(context.GetService<ICmsAcceptCookieService>().Read(context));
        }

        /// <summary>
        /// Takes the visitor's choice from the request (values <c>AllowAnalytics</c>,
        /// <c>AllowSocialMedia</c>, <c>AdditionalSettings</c> in query or form; a category not
        /// given is allowed), writes it to the consent cookie and keeps it for this request.
        /// </summary>
        public static CmsAcceptCookieModel SetCookieSettings(this CmsControllerBase controller)
        {
            var request = controller.Request;
            StringValues Value(string key) => request.HasFormContentType && request.Form.TryGetValue(key, out var form) ? form : request.Query[key];
            bool Allowed(string key) => !bool.TryParse(Value(key).FirstOrDefault(), out var allowed) || allowed;

            var settings = new CmsAcceptCookieModel
            {
                HasAcceptCookie = true,
                DisableAnalytics = !Allowed("AllowAnalytics"),
                AllowSocialMedia = Allowed("AllowSocialMedia"),
                AdditionalSettings = Value("AdditionalSettings").Where(s => !string.IsNullOrEmpty(s)).ToList(),
            };
            var context = controller.RequestContext;
            context.GetService<ICmsAcceptCookieService>().Write(context, settings);
            return context.Storage(settings);
        }
    }
}
