/*
 * Checks that the CSP helpers reduce a URL to its origin and that a policy renders as directive
 * text. GetCspFromUrlTest passes protocol-relative, http and https URLs, with and without a port,
 * and expects the scheme, host and port followed by a single trailing slash. A URL that is only a
 * path yields null. The other tests build a ContentSecurityPolicy with a source, a data flag and
 * domains, render it under a directive name into a StringBuilder, and compare the exact text,
 * including the closing "; ".
 */
using System;
using System.Text;
using QuaraNo.Cms.CSP;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class CSPTests
    {
        [Fact]
        public void GetCspFromUrlTest()
        {
            Assert.Equal("//www.northwind-web.example/", ContentSecurityPolicyDirective.GetDomainNameAndPort("//www.northwind-web.example/test.font"));
            // A URL with no path still comes back with a trailing slash added.
            Assert.Equal("//www.northwind-web.example/", ContentSecurityPolicyDirective.GetDomainNameAndPort("//www.northwind-web.example"));
            Assert.Equal("http://www.northwind-web.example/", ContentSecurityPolicyDirective.GetDomainNameAndPort("http://www.northwind-web.example/test.font"));
            Assert.Equal("https://www.northwind-web.example/", ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.northwind-web.example/test.font"));
            Assert.Equal("http://www.northwind-web.example:5000/", ContentSecurityPolicyDirective.GetDomainNameAndPort("http://www.northwind-web.example:5000/test.font"));
            Assert.Equal("https://www.northwind-web.example:5000/", ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.northwind-web.example:5000/test.font"));
            Assert.Equal("https://www.northwind-web.example:5000/", ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.northwind-web.example:5000/test.font"));
            // A relative path has no host to extract, so the result is null rather than an empty
            // string.
            Assert.Null(ContentSecurityPolicyDirective.GetDomainNameAndPort("/test.font"));
        }

        [Fact]
        public void ContentSecurityPolicyTest()
        {
            ContentSecurityPolicy policyObject = new ContentSecurityPolicy();

            StringBuilder outputBuilder = new StringBuilder();
            policyObject.Render("default-src".AsSpan(), outputBuilder);
            // A policy with nothing set renders the wildcard source "*".
            Assert.Equal("default-src *; ", outputBuilder.ToString());

            policyObject = new ContentSecurityPolicy()
            {
                Source = ContentSecurityPolicySource.Self
            };
            outputBuilder = new StringBuilder();
            policyObject.Render("default-src".AsSpan(), outputBuilder);
            Assert.Equal("default-src 'self'; ", outputBuilder.ToString());

            policyObject = new ContentSecurityPolicy()
            {
                Source = ContentSecurityPolicySource.Self,
                Data = true
            };

            outputBuilder = new StringBuilder();
            policyObject.Render("default-src".AsSpan(), outputBuilder);
            // The source keyword is written before "data:".
            Assert.Equal("default-src 'self' data:; ", outputBuilder.ToString());

            policyObject = new ContentSecurityPolicy()
            {
                Source = ContentSecurityPolicySource.Self,
                Data = true
            };
            policyObject.AddDomain("northwind-web.example");
            outputBuilder = new StringBuilder();
            policyObject.Render("default-src".AsSpan(), outputBuilder);
            // Added domains follow "data:" in the output.
            Assert.Equal("default-src 'self' data: northwind-web.example; ", outputBuilder.ToString());

        }

        [Fact]
        public void FrameSrcTest()
        {
            StringBuilder outputBuilder = new StringBuilder();
            ContentSecurityPolicy frameSrc = new ContentSecurityPolicy()
            {
                Source = ContentSecurityPolicySource.Self
            };
            frameSrc.AddDomain("www.youtube.com");

            ContentSecurityPolicyDirective directive = new ContentSecurityPolicyDirective();
            directive.FrameSrc = frameSrc;
            // Render is called on the policy itself, so the output depends only on frameSrc,
            // whatever the directive holds.
            frameSrc.Render("frame-src".AsSpan(), outputBuilder);
            Assert.Equal("frame-src 'self' www.youtube.com; ", outputBuilder.ToString());
        }
    }
}
