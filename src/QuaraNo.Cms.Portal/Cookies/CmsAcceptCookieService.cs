using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace QuaraNo.Cms.Cookies.AcceptCookie
{
    /// <summary>
    /// The visitor's cookie consent: whether it was given and which optional categories it allows.
    /// Without consent analytics is disabled and social media is not allowed.
    /// </summary>
    public class CmsAcceptCookieModel
    {
        public bool HasAcceptCookie { get; set; }

        /// <summary>
        /// Further consents by name (e.g. <c>ad_user_data</c>).
        /// </summary>
        public List<string> AdditionalSettings { get; set; } = new List<string>();

        public bool DisableAnalytics { get; set; } = true;

        public bool AllowSocialMedia { get; set; }
    }

    /// <summary>
    /// Reads and writes the consent cookie of a request context.
    /// </summary>
    public interface ICmsAcceptCookieService
    {
        /// <summary>
        /// The consent from the context's request cookie; no consent without a request or cookie.
        /// </summary>
        CmsAcceptCookieModel Read(CmsRequestContext context);

        /// <summary>
        /// Writes the consent to the response's cookie.
        /// </summary>
        void Write(CmsRequestContext context, CmsAcceptCookieModel settings);
    }

    /// <inheritdoc />
    public class CmsAcceptCookieService : ICmsAcceptCookieService
    {
        /// <summary>
        /// The name of the consent cookie.
        /// </summary>
        public const string CookieName = "cookie-consent";

        public CmsAcceptCookieModel Read(CmsRequestContext context)
        {
            var value = context.HttpContext?.Request.Cookies[CookieName];
            if (string.IsNullOrEmpty(value))
                return new CmsAcceptCookieModel();
            try
            {
                var settings = JsonConvert.DeserializeObject<CmsAcceptCookieModel>(value) ?? new CmsAcceptCookieModel();
                settings.HasAcceptCookie = true;
                return settings;
            }
            catch (JsonException)
            {
                return new CmsAcceptCookieModel();
            }
        }

        public void Write(CmsRequestContext context, CmsAcceptCookieModel settings)
        {
            var httpContext = context.HttpContext;
            httpContext?.Response.Cookies.Append(CookieName, JsonConvert.SerializeObject(settings), new CookieOptions
            {
                Path = "/",
                Expires = DateTimeOffset.UtcNow.AddYears(1),
                IsEssential = true,
                SameSite = SameSiteMode.Lax,
                Secure = httpContext.Request.IsHttps,
            });
        }
    }
}
