/*
 * CmsApplicationInfo for tests that puts private storage and avatar storage under a folder in the
 * system temp directory. The folder name is a timestamp taken once per instance on first use, so
 * both overrides resolve against the same root.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using System;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Media;
using QuaraNo.Common.IO;

namespace QuaraNo.Cms.Portal.TestHelper
{
    public class TestCmsApplicationInfo : CmsApplicationInfo
    {
        /// <summary>
        /// Lazy takes the timestamp only once per instance, so later calls return the same temp
        /// path instead of a new folder each time.
        /// </summary>
        Lazy<string> createRuntimeTemporaryPath = new Lazy<string>(() =>
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), DateTime.Now.ToTimestamp().ToString()));
        public TestCmsApplicationInfo(IWebHostEnvironment env, IConfiguration configuration, IOHelper ioHelper, CmsSettingsHelper cmsSettings, MediaSettingsHelper mediaSettings, CmsApplicationInfoSettings applicationInfoSettings, CmsApplicationProfileService profile, IHostApplicationLifetime applicationLifetime) : base(env, configuration, ioHelper, cmsSettings, mediaSettings, applicationInfoSettings, profile, applicationLifetime)
        {
        }

        /// <summary>
        /// Virtual so a subclass can move the storage root somewhere else.
        /// </summary>
        protected virtual string GetTemporaryPath()
        {
            return createRuntimeTemporaryPath.Value;
        }

        protected override string CreatePrivateStoragePath()
        {
            // The temp root, RuntimeHash and the configured private-storage setting, with
            // "cachePrivate" given to FirstValue alongside it, go to FixPathAndCheckDirectory.
            return FixPathAndCheckDirectory(IOHelper, GetTemporaryPath(), RuntimeHash, FirstValue(ApplicationInfoSettings.CmsPrivateStorage, "cachePrivate"));
        }

        protected override string CreateAvatarPrivatePath()
        {
            return FixPathAndCheckDirectory(IOHelper, GetTemporaryPath(), RuntimeHash, CmsSettings.AvatarPath);
        }

    }
}
