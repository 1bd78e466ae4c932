using Microsoft.Extensions.Configuration;
using QuaraNo.Common.Configuration;

namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// The CMS's own settings, section "cms" of the host's configuration.
    /// </summary>
    public class CmsSettingsHelper : SettingsHelperBase
    {
        public CmsSettingsHelper(IConfiguration configuration) : base(configuration, "cms")
        {
        }

        [ConfigurationSetting("encrypt_key1")]
        public string EncryptKey1 { get; set; }

        [ConfigurationSetting("encrypt_key2")]
        public string EncryptKey2 { get; set; }

        [ConfigurationSetting("avatar_path")]
        public string AvatarPath { get; set; }

        /// <summary>
        /// Failed sign-ins after which an account is locked out.
        /// </summary>
        [ConfigurationSetting("login_failed_threshold")]
        public uint LoginFailedThreshold { get; set; } = 3;

        /// <summary>
        /// Sign-in asks for a referer of this host.
        /// </summary>
        [ConfigurationSetting("referer_validation")]
        public bool RefererValidation { get; set; } = true;

        /// <summary>
        /// Sign-in asks for the X-Requested-With header.
        /// </summary>
        [ConfigurationSetting("ajax_header_validation")]
        public bool AjaxHeaderValidation { get; set; } = true;

        /// <summary>
        /// Seconds a signed-in session lives without a request.
        /// </summary>
        [ConfigurationSetting("session_timeout")]
        public uint? SessionTimeout { get; set; }

        /// <summary>
        /// The country phone numbers are read for, e.g. "NL".
        /// </summary>
        [ConfigurationSetting("country")]
        public string Country { get; set; }
    }

    /// <summary>
    /// Where the application keeps its files and which profile it runs, section "application".
    /// </summary>
    public class CmsApplicationInfoSettings : SettingsHelperBase
    {
        public CmsApplicationInfoSettings(IConfiguration configuration) : base(configuration, "application")
        {
        }

        [ConfigurationSetting("private_storage")]
        public string CmsPrivateStorage { get; set; }

        [ConfigurationSetting("public_cache")]
        public string CmsPublicCache { get; set; }

        [ConfigurationSetting("profile")]
        public CmsApplicationProfile? Profile { get; set; }
    }
}
