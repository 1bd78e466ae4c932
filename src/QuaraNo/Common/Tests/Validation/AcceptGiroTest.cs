/*
 * Checks that CheckRekeningNummer on the Acceptgiro validator accepts one account number and
 * rejects another.
 */
using QuaraNo.Cms.Validation;
using Xunit;

namespace QuaraNo.Common.Tests.Validation
{
    public class AcceptGiroTest
    {
        [Fact]
        public void RekeningNummerTest()
        {
            Acceptgiro acceptGiroValidator = new Cms.Validation.Acceptgiro();

            Assert.True(acceptGiroValidator.CheckRekeningNummer(159627001));
            Assert.False(acceptGiroValidator.CheckRekeningNummer(431567234));
        }
    }
}
