/*
 * Checks Postcode.PC6 against samples: four digits and two letters match with or without a space,
 * while a single trailing letter or a leading letter do not.
 */
using Xunit;

namespace QuaraNo.Common.Tests.Extensions.System
{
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
}
