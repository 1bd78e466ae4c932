/*
 * Checks that EmailAddressValidation.IsValid rejects a null address and accepts a plain user@host
 * address. Both are passed by ref.
 */
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests.Validation;

public class EmailAddressTests
{
    [Fact]
    public void IsValidTests()
    {
        var emailValidation = new EmailAddressValidation();
        var validAddress = "user@testsite.example";
        string? nonValidAddress = null;

        Assert.False(emailValidation.IsValid(ref nonValidAddress));

        Assert.True(emailValidation.IsValid(ref validAddress));
    }
}
