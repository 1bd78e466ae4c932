using Microsoft.Extensions.Localization;

namespace QuaraNo.Common.Localization
{
    /// <summary>
    /// Texts of the resources of <typeparamref name="T"/> in the current UI culture.
    /// </summary>
    public interface ICmsStringLocalizer<T>
    {
        /// <summary>
        /// The text for the key, or the key itself when there is none.
        /// </summary>
        string this[string name] { get; }
    }

    /// <summary>
    /// <see cref="ICmsStringLocalizer{T}"/> over the framework's localizer for <typeparamref name="T"/>.
    /// </summary>
    public class CmsStringLocalizer<T> : ICmsStringLocalizer<T>
    {
        public CmsStringLocalizer(IStringLocalizerFactory localizerFactory)
        {
            LocalizerFactory = localizerFactory;
            StringLocalizer = localizerFactory.Create(typeof(T));
        }

        public IStringLocalizerFactory LocalizerFactory { get; }

        public IStringLocalizer StringLocalizer { get; }

        public string this[string name] => StringLocalizer[name].Value;
    }
}
