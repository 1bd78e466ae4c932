using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Requests;

namespace QuaraNo.Cms.CSP
{
    /// <summary>
    /// Writes the current request context's Content-Security-Policy into a page.
    /// </summary>
    public static class CspHtmlHelperExtensions
    {
        /// <summary>
        /// <c>&lt;meta http-equiv="Content-Security-Policy" content="..."&gt;</c> from the policy of
        /// the current context (the newest local one of the view's scope, else the request's);
        /// nothing when the policy sets no directive.
        /// </summary>
        public static IHtmlContent CspMetaTag(this IHtmlHelper html)
        {
            var services = html.ViewContext.HttpContext.RequestServices;
            var context = services.GetService<CmsRequestContextStack>()?.Current ?? services.GetRequiredService<CmsRequestContext>();
            var policy = new StringBuilder();
            context.ContentSecurityPolicy().Render(policy);
            var content = policy.ToString().TrimEnd();
            return content.Length == 0
                ? HtmlString.Empty
                : new HtmlString($"<meta http-equiv=\"Content-Security-Policy\" content=\"{HtmlEncoder.Default.Encode(content)}\">");
        }
    }
}
