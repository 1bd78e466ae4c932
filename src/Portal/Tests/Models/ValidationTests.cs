/*
 * Checks the email validation pieces in order. First the invalid-email message must be localized
 * and an empty hostname rejected, then a hostname is split from an address and checked, with and
 * without a dash.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests.Models;

public class ValidationTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;
    
    public ValidationTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void InvalidEmailTest()
    {
        CmsEmailAttribute emailValidator = new CmsEmailAttribute();

        using (var scope = this._webhost.CreateNewScope())
        {
            var emailValidation = new EmailAddressValidation();

            // Make sure message exists
            var errorMessageLocalizer = scope.ServiceProvider.GetService<QuaraNo.Common.Localization.ICmsStringLocalizer<QuaraNo.Cms.Validation.Resources.ValidationMessages>>();
            string value = string.Empty;
            
            // The result must differ from the key, which shows the lookup found actual message
            // text rather than falling back to the key name.
            var err = errorMessageLocalizer!["error_invalid_email"];
            Assert.NotNull(err);
            Assert.NotEqual("error_invalid_email", err);
            
            // An empty string must fail the hostname check.
            Assert.False(emailValidation.CheckHostname(ref value));

            // Test hostname
            string hostname = "mailhost.example";
            string email = "jdoe@" + hostname;

            // GetHostname returns the part after the @, here "mailhost.example".
            string mailHost = emailValidation.GetHostname(ref email);
            Assert.Equal(hostname, mailHost);
            Assert.True(emailValidation.CheckHostname(ref mailHost));
            // This hostname must not be found by the DNS check.
            Assert.False(emailValidation.ValidateDnsExists(ref mailHost));
            
            
            // Test with dash
            hostname = "mail-host.example";
            email = "jdoe@" + hostname;

            mailHost = emailValidation.GetHostname(ref email);
            // The dash must stay inside the hostname, so "mail-host.example" comes back whole.
            Assert.Equal(hostname, mailHost);
            Assert.True(emailValidation.CheckHostname(ref mailHost));
            Assert.True(emailValidation.ValidateDnsExists(ref mailHost));
        }
    }
}
