/*
 * Checks that the PC6 pattern matches four digits and two letters, with or without a space, and
 * rejects one letter or a leading letter.
 */
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal.Tests.Validation;

public class PostcodeTests
{
    [Fact]
    public void ValdidatePostCode()
    {
        Assert.Matches(Postcode.PC6, "1234 ab");

        Assert.Matches(Postcode.PC6, "1234ab");

        Assert.DoesNotMatch(Postcode.PC6, "1234b");
        Assert.DoesNotMatch(Postcode.PC6, "a1234b");
    }
}
