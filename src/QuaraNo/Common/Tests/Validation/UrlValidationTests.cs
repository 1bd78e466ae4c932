/*
 * Tests the UrlValidation checks for absolute URLs, relative URLs and hostnames. Each check takes
 * its argument by ref, so it can change the caller's variable. Two cases show how System.Uri
 * parses a host without a scheme, which is why Sanitize prefixes one. Sanitize must return the
 * normalized URL or throw UriFormatException for a path with no host.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Xunit;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Common.Tests.Validation
{
    public class UrlValidationTests
    {
        [Theory]
        [InlineData("http://mailcow.email")]
        [InlineData("https://www.sample-site.example")]
        public void AbsoluteTests(string url)
        {
            // Absolute URLs with either the http or https scheme are expected to pass.
            Assert.True(UrlValidation.AbsoluteUrl(ref url));
        }

        [Theory]
        [InlineData("/?id=1")]
        [InlineData("/path/to/html")]
        public void RelativeTests(string url)
        {
            Assert.True(UrlValidation.RelativeUrl(ref url));
        }

        
        [Theory]
        [InlineData("mailcow.email")]
        [InlineData("sample-site.example")]
        [InlineData("127.0.0.1")]
        public void HostnameTests(string hostname)
        {
            // A bare IPv4 address is accepted as a hostname, just like a domain name.
            Assert.True(UrlValidation.Hostname(ref hostname));
        }

        [Fact]
        public void UrlWithoutScheme()
        {
            // Without a scheme, the host is read as the first path segment, so the result is
            // relative and not absolute.
            Assert.True(Uri.IsWellFormedUriString("sample-site.example/path/to/something", UriKind.RelativeOrAbsolute));
            
            Assert.True(Uri.TryCreate("sample-site.example/path/to/something", UriKind.RelativeOrAbsolute, out Uri result));
            Assert.False(result.IsAbsoluteUri);
        }
        
        [Theory]
        [InlineData("sample-site.example/path/to/something", "http://sample-site.example/path/to/something", true)]
        [InlineData("https://sample-site.example/path/to/something", "https://sample-site.example/path/to/something", true)]
        [InlineData("/path/to/something", null, false)]
        public void SanitizeUrl(string urlSource, string sanitizedUrl, bool absoluteOrRelativeUrl)
        {
            Assert.True(Uri.IsWellFormedUriString(urlSource, UriKind.RelativeOrAbsolute));
            
            // The flag chooses between expecting the sanitized value and expecting
            // UriFormatException, even though all three inputs count as well formed.
            if (absoluteOrRelativeUrl)
                Assert.Equal(sanitizedUrl, UrlValidation.Sanitize(ref urlSource));
            else
                Assert.Throws<UriFormatException>(() => UrlValidation.Sanitize(ref urlSource));
                

        }
    }
}
