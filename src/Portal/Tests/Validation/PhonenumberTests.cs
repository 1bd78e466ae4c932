/*
 * Resolves PhoneNumberUtilWithCountry from a test host scope and checks that its country is "NL".
 * It also checks that one Dutch mobile number is valid in national, international and
 * no-leading-zero forms, and that letters are rejected.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Validation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace QuaraNo.Cms.Portal.Tests.Validation;

// ReSharper disable InconsistentNaming
public class PhonenumberTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public PhonenumberTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void PhonenumberValidTests()
    {
        using (var scoped = _webhost.CreateNewScope())
        {
            var phoneNumberUtil = scoped.ServiceProvider.GetService<PhoneNumberUtilWithCountry>();
            Assert.NotNull(phoneNumberUtil);


            Assert.Equal("NL", phoneNumberUtil.Country);
            // National format with trunk zero, "06 ...", is valid for country NL.
            Assert.True(phoneNumberUtil.IsValid("06 12 34 5678"));

            Assert.True(phoneNumberUtil.IsValid("+316 12 34 5678"));
            // With the leading 6 removed, the number is only checked with IsPossibleNumber, a
            // looser test than IsValid.
            Assert.True(phoneNumberUtil.IsPossibleNumber("12 34 5678"));
            // The same number without its trunk zero still counts as valid.
            Assert.True(phoneNumberUtil.IsValid("6 12 34 5678"));

            Assert.False(phoneNumberUtil.IsValid("abc"));
        }
    }
}
