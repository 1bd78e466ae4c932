/*
 * Tests the content security policy helpers. GetDomainNameAndPort should cut a URL down to its
 * scheme, or the protocol-relative "//" prefix, plus host, port and a trailing slash. It should
 * give null when the string has no host. ContentSecurityPolicy.Render should write one directive
 * as its name, its sources and a closing "; " into a caller's StringBuilder. Each case builds its
 * policy, renders it into its own builder and then compares the text.
 */
using System.Text;
using QuaraNo.Cms.CSP;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests
{
    public class CSPTests
    {

        [Fact]
        public void GetCspFromUrlTest()
        {
           // The path after the host is dropped, but the slash that ends the host part is kept.
           var tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("//www.sample-site.example/test.font");
           Assert.Equal("//www.sample-site.example/", tag);
           
           // No path is given here, yet a trailing slash is still expected, so the result always
           // ends in "/".
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("//www.sample-site.example");
           Assert.Equal("//www.sample-site.example/", tag);
           
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("http://www.sample-site.example/test.font");
           Assert.Equal("http://www.sample-site.example/", tag);
           
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.sample-site.example/test.font");
           Assert.Equal("https://www.sample-site.example/", tag);
           
           // An explicit port stays with the host, so "example:5000/test.font" becomes
           // "example:5000/".
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("http://www.sample-site.example:5000/test.font");
           Assert.Equal("http://www.sample-site.example:5000/", tag);

           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.sample-site.example:5000/test.font");
           Assert.Equal("https://www.sample-site.example:5000/", tag);
           
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("https://www.sample-site.example:5000/test.font");
           Assert.Equal("https://www.sample-site.example:5000/", tag);
           
           // A path with no scheme or host has no origin to extract, and null is expected instead
           // of an empty string.
           tag = ContentSecurityPolicyDirective.GetDomainNameAndPort("/test.font");
           Assert.Null(tag);

        }

        [Fact]
        public void ContentSecurityPolicyTest()
        {
            // A policy with no settings renders the wildcard source "*" for the directive.
            var policy = new ContentSecurityPolicy();
            StringBuilder result = new StringBuilder();
            policy.Render("default-src", result);
            Assert.Equal("default-src *; ",result.ToString());
            
            policy = new ContentSecurityPolicy
            {
                Source = ContentSecurityPolicySource.Self
            };

            // A new builder is used for each case so the assertion sees only that case's output.
            result = new StringBuilder();
            policy.Render("default-src", result);
            Assert.Equal("default-src 'self'; ",result.ToString());
            
            policy = new ContentSecurityPolicy
            {
                Source = ContentSecurityPolicySource.Self,
                Data = true
            };
            result = new StringBuilder();
            policy.Render("default-src", result);
            // The data: source comes after the 'self' keyword and is separated by a single space.
            Assert.Equal("default-src 'self' data:; ",result.ToString());
            
            policy = new ContentSecurityPolicy
            {
                Source = ContentSecurityPolicySource.Self,
                Data = true
            };
            // An added domain is rendered after the keyword sources, in the order checked below.
            policy.AddDomain("sample-site.example");
            result = new StringBuilder();
            policy.Render("default-src", result);
            Assert.Equal("default-src 'self' data: sample-site.example; ",result.ToString());
            
            
        }

        [Fact]
        public void FrameSrcTest()
        {
            var result = new StringBuilder();

            
            var frameSource = new ContentSecurityPolicy
            {
                Source = ContentSecurityPolicySource.Self
            };
            frameSource.AddDomain("www.youtube.com");
           
            var csp = new ContentSecurityPolicyDirective();
            csp.FrameSrc = frameSource;
            
            // The directive name is passed to Render, not taken from the property the policy was
            // assigned to, so the same policy can be rendered under any name.
            frameSource.Render("frame-src",result);
            
             Assert.Equal("frame-src 'self' www.youtube.com; ",result.ToString());


        }
        
        
    }
}
