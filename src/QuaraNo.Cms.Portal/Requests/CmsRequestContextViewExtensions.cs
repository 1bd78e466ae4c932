using QuaraNo.Cms.CSP;

namespace QuaraNo.Cms
{
    /// <summary>
    /// View rendering and the page's Content-Security-Policy of a request context.
    /// </summary>
    public static class CmsRequestContextViewExtensions
    {
        public static IViewRenderService GetRenderService(this CmsRequestContext context) => context.GetService<IViewRenderService>();

        /// <summary>
        /// The context's policy: one per context, created on first use and kept in its storage.
        /// </summary>
        public static ContentSecurityPolicyDirective ContentSecurityPolicy(this CmsRequestContext context)
        {
            lock (context)
            {
                return context.Storage<ContentSecurityPolicyDirective>() ?? context.Storage(new ContentSecurityPolicyDirective());
            }
        }
    }
}
