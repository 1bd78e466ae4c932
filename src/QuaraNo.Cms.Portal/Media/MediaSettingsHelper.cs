using Microsoft.Extensions.Configuration;
using QuaraNo.Common.Configuration;

namespace QuaraNo.Cms.Media
{
    /// <summary>
    /// Media settings, section "media" of the host's configuration.
    /// </summary>
    public class MediaSettingsHelper : SettingsHelperBase
    {
        public MediaSettingsHelper(IConfiguration configuration) : base(configuration, "media")
        {
        }

        /// <summary>
        /// Folder below the web root where generated public files are cached.
        /// </summary>
        [ConfigurationSetting("cache_path")]
        public string CachePath { get; set; } = "cache";
    }
}
