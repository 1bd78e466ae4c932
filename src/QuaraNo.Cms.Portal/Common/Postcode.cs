using System.Text.RegularExpressions;

namespace QuaraNo.Common
{
    /// <summary>
    /// Dutch postal codes.
    /// </summary>
    public static class Postcode
    {
        /// <summary>
        /// A full (six-position) postal code: four digits, the first not 0, an optional space and two letters.
        /// </summary>
        public static readonly Regex PC6 = new(@"^[1-9][0-9]{3} ?[A-Za-z]{2}$", RegexOptions.Compiled);
    }
}
