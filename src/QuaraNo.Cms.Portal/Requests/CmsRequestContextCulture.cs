using System.Globalization;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Culture;
using QuaraNo.Cms.Resources;
using QuaraNo.Common.Localization;

namespace QuaraNo.Cms
{
    /// <summary>
    /// The culture a request context asked for, and the thread's cultures from before it; disposed with
    /// the context, it puts those back.
    /// </summary>
    public class CmsRequestContextCultureContainer : IDisposable
    {
        public CmsRequestContextCultureContainer(CultureInfo previousCulture, CultureInfo previousUICulture)
        {
            PreviousCulture = previousCulture;
            PreviousUICulture = previousUICulture;
        }

        public CultureInfo RequestedCulture { get; set; }

        public CultureInfo PreviousCulture { get; }

        public CultureInfo PreviousUICulture { get; }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = PreviousCulture;
            CultureInfo.CurrentUICulture = PreviousUICulture;
        }
    }

    /// <summary>
    /// The culture and the translations of a request context.
    /// </summary>
    public static class CmsRequestContextCultureExtensions
    {
        public static CultureInfo SetCulture(this CmsRequestContext context, AvailableCultures culture) =>
            context.SetCulture(CultureHelper.GetCulture(culture));

        /// <summary>
        /// Switches the thread to the culture until the context is disposed, and gives the culture back.
        /// </summary>
        public static CultureInfo SetCulture(this CmsRequestContext context, CultureInfo culture)
        {
            var container = context.Storage<CmsRequestContextCultureContainer>()
                            ?? context.Storage(new CmsRequestContextCultureContainer(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture));
            container.RequestedCulture = culture;
            return context.GetService<CultureHelper>().SetCulture(culture);
        }

        /// <summary>
        /// The CMS's text for the key in the current culture (the key itself when there is none).
        /// </summary>
        public static string CmsMessages(this CmsRequestContext context, string key) =>
            context.GetService<ICmsStringLocalizer<CmsMessages>>()[key];
    }
}
