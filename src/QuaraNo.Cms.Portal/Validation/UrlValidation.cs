namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Checks of addresses and host names; each trims its value.
    /// </summary>
    public static class UrlValidation
    {
        /// <summary>
        /// A well-formed http or https address with a host.
        /// </summary>
        public static bool AbsoluteUrl(ref string url)
        {
            url = url?.Trim();
            return Uri.IsWellFormedUriString(url, UriKind.Absolute)
                   && Uri.TryCreate(url, UriKind.Absolute, out var uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                   && uri.Host.Length > 0;
        }

        /// <summary>
        /// A well-formed path on this site: it starts with one <c>/</c> (not <c>//</c>, which names another host).
        /// </summary>
        public static bool RelativeUrl(ref string url)
        {
            url = url?.Trim();
            return url != null && url.StartsWith('/') && !url.StartsWith("//", StringComparison.Ordinal)
                   && Uri.IsWellFormedUriString(url, UriKind.Relative);
        }

        /// <summary>
        /// A DNS name or an IP address.
        /// </summary>
        public static bool Hostname(ref string hostname)
        {
            hostname = hostname?.Trim();
            return Uri.CheckHostName(hostname) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// Makes an absolute http(s) address of the value, adding <c>http://</c> when it has no scheme;
        /// throws <see cref="UriFormatException"/> when that gives no address with a host.
        /// </summary>
        public static string Sanitize(ref string url)
        {
            url = url?.Trim();
            if (string.IsNullOrEmpty(url))
                throw new UriFormatException("No address given");
            if (!url.Contains("://", StringComparison.Ordinal))
                url = (url.StartsWith("//", StringComparison.Ordinal) ? "http:" : "http://") + url;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host.Length == 0
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                throw new UriFormatException($"Not an http(s) address with a host: '{url}'");
            return url;
        }
    }
}
