using System.Text;

namespace QuaraNo.Cms.CSP
{
    /// <summary>
    /// The directives of a page's Content-Security-Policy; a directive left null is not written.
    /// </summary>
    public class ContentSecurityPolicyDirective
    {
        public ContentSecurityPolicy DefaultSrc { get; set; }
        public ContentSecurityPolicy ScriptSrc { get; set; }
        public ContentSecurityPolicy StyleSrc { get; set; }
        public ContentSecurityPolicy ImgSrc { get; set; }
        public ContentSecurityPolicy FontSrc { get; set; }
        public ContentSecurityPolicy ConnectSrc { get; set; }
        public ContentSecurityPolicy MediaSrc { get; set; }
        public ContentSecurityPolicy FrameSrc { get; set; }

        /// <summary>
        /// Appends every set directive under its CSP name.
        /// </summary>
        public void Render(StringBuilder output)
        {
            DefaultSrc?.Render("default-src", output);
            ScriptSrc?.Render("script-src", output);
            StyleSrc?.Render("style-src", output);
            ImgSrc?.Render("img-src", output);
            FontSrc?.Render("font-src", output);
            ConnectSrc?.Render("connect-src", output);
            MediaSrc?.Render("media-src", output);
            FrameSrc?.Render("frame-src", output);
        }

        /// <summary>
        /// The source of an address: its scheme (or a leading <c>//</c>), host and port, ending in <c>/</c>;
        /// null when the address has no host.
        /// </summary>
        public static string GetDomainNameAndPort(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;
            var schemeRelative = url.StartsWith("//", StringComparison.Ordinal);
            if (!Uri.TryCreate(schemeRelative ? "http:" + url : url, UriKind.Absolute, out var uri) || uri.IsFile || uri.Host.Length == 0)
                return null;
            return (schemeRelative ? "//" : uri.Scheme + "://") + uri.Authority + "/";
        }
    }
}
