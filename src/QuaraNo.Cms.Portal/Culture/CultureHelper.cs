using System.Globalization;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Culture
{
    /// <summary>
    /// Reads and switches the culture (formatting and translations) of the current thread.
    /// </summary>
    public class CultureHelper
    {
        /// <summary>
        /// The current thread's culture.
        /// </summary>
        public CultureInfo Current => CultureInfo.CurrentCulture;

        /// <summary>
        /// The culture of a language the CMS is translated in.
        /// </summary>
        public static CultureInfo GetCulture(AvailableCultures culture) => CultureInfo.GetCultureInfo(culture switch
        {
            AvailableCultures.NlNl => "nl-NL",
            AvailableCultures.EnGb => "en-GB",
            _ => throw new ArgumentOutOfRangeException(nameof(culture), culture, null)
        });

        public CultureInfo SetCulture(AvailableCultures culture) => SetCulture(GetCulture(culture));

        /// <summary>
        /// Makes the culture the thread's culture and UI culture, and gives it back.
        /// </summary>
        public CultureInfo SetCulture(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
            return culture;
        }
    }
}
