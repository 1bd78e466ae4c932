using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using QuaraNo.Cms.Media;
using QuaraNo.Common.IO;

namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// What a host serves: the public site, the portal, or the database only.
    /// </summary>
    public enum CmsApplicationProfile
    {
        Public,
        Portal,
        Database
    }

    /// <summary>
    /// The profile this host runs with, from the application settings (Public when none is set).
    /// </summary>
    public class CmsApplicationProfileService
    {
        public CmsApplicationProfileService(CmsApplicationInfoSettings settings)
        {
            Profile = settings.Profile ?? CmsApplicationProfile.Public;
        }

        public CmsApplicationProfile Profile { get; set; }
    }

    /// <summary>
    /// The running application: its folders, profile and whether it may start background threads.
    /// </summary>
    public class CmsApplicationInfo
    {
        private readonly Lazy<string> _privateStoragePath;
        private readonly Lazy<string> _avatarPrivatePath;
        private readonly Lazy<string> _publicCachePath;

        public CmsApplicationInfo(IWebHostEnvironment env, IConfiguration configuration, IOHelper ioHelper, CmsSettingsHelper cmsSettings, MediaSettingsHelper mediaSettings, CmsApplicationInfoSettings applicationInfoSettings, CmsApplicationProfileService profileService, IHostApplicationLifetime applicationLifetime)
        {
            Environment = env;
            IOHelper = ioHelper;
            CmsSettings = cmsSettings;
            MediaSettings = mediaSettings;
            ApplicationInfoSettings = applicationInfoSettings;
            ApplicationProfile = profileService.Profile;
            ApplicationLifetime = applicationLifetime;
            RuntimeHash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(env.ContentRootPath ?? ""))).Substring(0, 12).ToLowerInvariant();
            _privateStoragePath = new Lazy<string>(CreatePrivateStoragePath);
            _avatarPrivatePath = new Lazy<string>(CreateAvatarPrivatePath);
            _publicCachePath = new Lazy<string>(CreatePublicCachePath);
        }

        public IWebHostEnvironment Environment { get; }
        public IOHelper IOHelper { get; }
        public CmsSettingsHelper CmsSettings { get; }
        public MediaSettingsHelper MediaSettings { get; }
        public CmsApplicationInfoSettings ApplicationInfoSettings { get; }
        public IHostApplicationLifetime ApplicationLifetime { get; }
        public CmsApplicationProfile ApplicationProfile { get; set; }

        /// <summary>
        /// Short hash of the content root; keeps the folders of two applications on one machine apart.
        /// </summary>
        public string RuntimeHash { get; }

        /// <summary>
        /// Whether background threads (schedulers, mutation handling) may be started.
        /// </summary>
        public bool AllowThreads { get; set; } = true;

        public string PrivateStoragePath => _privateStoragePath.Value;
        public string AvatarPrivatePath => _avatarPrivatePath.Value;

        /// <summary>
        /// Folder below the web root for generated public files.
        /// </summary>
        public string PublicCachePath => _publicCachePath.Value;

        /// <summary>
        /// The web root: the host's, else "wwwroot" in the content root.
        /// </summary>
        public string WebRootPath => Environment.WebRootPath ?? Path.Combine(Environment.ContentRootPath, "wwwroot");

        protected virtual string CreatePrivateStoragePath()
        {
            return FixPathAndCheckDirectory(IOHelper, Environment.ContentRootPath, FirstValue(ApplicationInfoSettings.CmsPrivateStorage, "cachePrivate"));
        }

        protected virtual string CreateAvatarPrivatePath()
        {
            return FixPathAndCheckDirectory(IOHelper, PrivateStoragePath, FirstValue(CmsSettings.AvatarPath, "avatars"));
        }

        protected virtual string CreatePublicCachePath()
        {
            return FixPathAndCheckDirectory(IOHelper, WebRootPath, FirstValue(ApplicationInfoSettings.CmsPublicCache, MediaSettings.CachePath, "cache"));
        }

        /// <summary>
        /// Joins the parts, with "/" as separator, and makes sure the folder exists.
        /// </summary>
        protected static string FixPathAndCheckDirectory(IOHelper ioHelper, params string[] parts)
        {
            var path = Path.Combine(parts.Where(p => !string.IsNullOrEmpty(p)).ToArray()).Replace('\\', '/');
            return ioHelper.EnsureDirectory(path).Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>
        /// The first value that is not empty.
        /// </summary>
        protected static string FirstValue(params string[] values) => values.FirstOrDefault(v => !string.IsNullOrEmpty(v));
    }
}
