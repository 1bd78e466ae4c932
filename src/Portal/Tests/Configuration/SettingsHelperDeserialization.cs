/*
 * Checks that a SettingsHelperBase subclass exposes a nested configuration list, using a
 * Serilog-shaped model whose WriteTo entries carry a Name and an Args object.
 */
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;
using QuaraNo.Cms.Common;
using QuaraNo.Common;
using QuaraNo.Common.Configuration;

namespace QuaraNo.Cms.Portal.Tests.Configuration
{
    public class SettingsHelperDeserialization : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public SettingsHelperDeserialization(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }


        [Fact]
        public void DeserializeComplexConfigurationTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                // The assertion holds only if construction alone fills WriteTo with at least one
                // entry that has a Name, because nothing else here loads values. The
                // null-conditional chain turns a null or empty list into null, which then fails
                // NotNull.
                var settings = new SerilogConfiguration();
                var result = settings.WriteTo?.FirstOrDefault()?.Name;
                Assert.NotNull(result);
            }
        }
    }

    public class SerilogConfiguration : SettingsHelperBase
    {
        public SerilogConfiguration() : base("Serilog")
        {
        }

        [ConfigurationSetting("MinimumLevel")]
        public string? MinimumLevel { get; set; }

        [ConfigurationSetting("WriteTo")]
        public List<SerilogWriteToConfiguration>? WriteTo { get; set; }

        public class SerilogWriteToConfiguration
        {
            public string? Name { get; set; }

            public SerilogWriteToArgsConfiguration? Args { get; set; }

            public class SerilogWriteToArgsConfiguration
            {
                public string? pathFormat { get; set; }
            }
        }
    }
}
