using PhoneNumbers;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Checks phone numbers, reading those without a country code as numbers of the configured country.
    /// </summary>
    public class PhoneNumberUtilWithCountry
    {
        private readonly PhoneNumberUtil _util = PhoneNumberUtil.GetInstance();

        public PhoneNumberUtilWithCountry(CmsSettingsHelper settings)
        {
            Country = settings.Country;
        }

        /// <summary>
        /// The region code (e.g. "NL") of numbers without a country code.
        /// </summary>
        public string Country { get; }

        /// <summary>
        /// The number exists in its country's numbering plan.
        /// </summary>
        public bool IsValid(string number) => TryParse(number, out var parsed) && _util.IsValidNumber(parsed);

        /// <summary>
        /// The number has a length that a number of its country can have.
        /// </summary>
        public bool IsPossibleNumber(string number) => TryParse(number, out var parsed) && _util.IsPossibleNumber(parsed);

        private bool TryParse(string number, out PhoneNumber parsed)
        {
            try
            {
                parsed = _util.Parse(number, Country);
                return true;
            }
            catch (NumberParseException)
            {
                parsed = null;
                return false;
            }
        }
    }
}
