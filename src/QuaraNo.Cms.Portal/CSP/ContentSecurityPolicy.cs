using System.Text;

namespace QuaraNo.Cms.CSP
{
    /// <summary>
    /// A source keyword of a directive.
    /// </summary>
    public enum ContentSecurityPolicySource
    {
        /// <summary>
        /// <c>'self'</c>: the page's own origin.
        /// </summary>
        Self
    }

    /// <summary>
    /// The sources one directive allows.
    /// </summary>
    public class ContentSecurityPolicy
    {
        private readonly List<string> _domains = new();

        public ContentSecurityPolicySource? Source { get; set; }

        /// <summary>
        /// Allows <c>data:</c> addresses.
        /// </summary>
        public bool Data { get; set; }

        /// <summary>
        /// Allows <c>blob:</c> addresses.
        /// </summary>
        public bool Blob { get; set; }

        /// <summary>
        /// Allows a host (with scheme and port when given); a token that would break the header is refused.
        /// </summary>
        public void AddDomain(string domain)
        {
            domain = domain?.Trim();
            if (string.IsNullOrEmpty(domain) || domain.AsSpan().IndexOfAny(" ;,'\"\r\n\t") >= 0)
                throw new ArgumentException($"Not a CSP source: '{domain}'", nameof(domain));
            if (!_domains.Contains(domain))
                _domains.Add(domain);
        }

        /// <summary>
        /// Appends <c>name tokens; </c>: the source keyword, <c>data:</c>, <c>blob:</c>, then the domains;
        /// <c>*</c> when nothing is set.
        /// </summary>
        public void Render(ReadOnlySpan<char> name, StringBuilder output)
        {
            output.Append(name);
            var length = output.Length;
            if (Source == ContentSecurityPolicySource.Self)
                output.Append(" 'self'");
            if (Data)
                output.Append(" data:");
            if (Blob)
                output.Append(" blob:");
            foreach (var domain in _domains)
                output.Append(' ').Append(domain);
            if (output.Length == length)
                output.Append(" *");
            output.Append("; ");
        }
    }
}
