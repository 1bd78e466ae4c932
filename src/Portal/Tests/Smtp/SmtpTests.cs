/*
 * Checks that an address with a non-ASCII local part gets through each mail path. These are
 * SafeAddress, MimeKit's MailboxAddress.TryParse, FormattedAs.EmailAddress and
 * EmailAddressValidation. An ASCII address serves as the baseline.
 */
using MimeKit;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Mail;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Smtp
{
    public class SmtpTests
    {
        [Fact]
        public void UnicodeEmailAddressesTest()
        {
            string recipient = "tëster@mail.example";

            var validation = new EmailAddressValidation();
            var mailAddress = MailkitSmtpService.SafeAddress("tester@mail.example");

            Assert.NotNull(mailAddress?.Address);

            mailAddress = MailkitSmtpService.SafeAddress(recipient);

            Assert.NotNull(mailAddress?.Address);

            Assert.True(MailboxAddress.TryParse(ParserOptions.Default, recipient, out mailAddress));
            // The recipient is passed by ref here and below, so a value rewritten by FormattedAs
            // is what the validator receives.
            Assert.True(FormattedAs.EmailAddress(ref recipient));

            Assert.True(validation.IsValid(ref recipient));
        }
    }
}
