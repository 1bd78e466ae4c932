namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Checks that a value is written in a given format.
    /// </summary>
    public static class FormattedAs
    {
        /// <summary>
        /// An e-mail address by its syntax (see <see cref="EmailAddressValidation.IsValid"/>); trims the value.
        /// </summary>
        public static bool EmailAddress(ref string address) => new EmailAddressValidation().IsValid(ref address);
    }
}
