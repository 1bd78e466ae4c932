using System.Globalization;

namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Syntax checks of e-mail addresses; no DNS lookups.
    /// </summary>
    public class EmailAddressValidation
    {
        /// <summary>
        /// Trims the address, then checks its local part (1 to 64 characters, no spaces, controls,
        /// specials or empty dot-separated parts; letters of any script) and its host name.
        /// </summary>
        public bool IsValid(ref string? address)
        {
            address = address?.Trim();
            var at = address?.LastIndexOf('@') ?? -1;
            if (at < 1 || at > 64)
                return false;
            var local = address.AsSpan(0, at);
            if (local[0] == '.' || local[^1] == '.' || local.Contains("..", StringComparison.Ordinal))
                return false;
            foreach (var c in local)
            {
                if (char.IsWhiteSpace(c) || char.IsControl(c) || "()<>[]\\,;:\"@".Contains(c))
                    return false;
            }
            var hostname = GetHostname(ref address);
            return CheckHostname(ref hostname);
        }

        /// <summary>
        /// The part after the last <c>@</c> of a trimmed address; null without one.
        /// </summary>
        public string GetHostname(ref string email)
        {
            email = email?.Trim();
            var at = email?.LastIndexOf('@') ?? -1;
            return at < 0 ? null : email[(at + 1)..];
        }

        /// <summary>
        /// A dotted DNS name (international names through their ASCII form), trimmed.
        /// </summary>
        public bool CheckHostname(ref string hostname)
        {
            hostname = hostname?.Trim();
            if (string.IsNullOrEmpty(hostname) || hostname.Length > 253)
                return false;
            string ascii;
            try
            {
                ascii = new IdnMapping { UseStd3AsciiRules = true }.GetAscii(hostname);
            }
            catch (ArgumentException)
            {
                return false;
            }
            return ascii.Contains('.') && Uri.CheckHostName(ascii) == UriHostNameType.Dns;
        }
    }
}
