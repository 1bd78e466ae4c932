using MimeKit;

namespace QuaraNo.Common.Mail
{
    public class MailkitSmtpService
    {
        /// <summary>
        /// The mailbox of an address (international ones included, optionally as <c>Name &lt;address&gt;</c>);
        /// null, not an exception, when it does not parse.
        /// </summary>
        public static MailboxAddress SafeAddress(string address) =>
            MailboxAddress.TryParse(ParserOptions.Default, address?.Trim() ?? string.Empty, out var mailbox) ? mailbox : null;
    }
}
