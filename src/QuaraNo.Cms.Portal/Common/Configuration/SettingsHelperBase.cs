using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace QuaraNo.Common.Configuration
{
    /// <summary>
    /// Names the configuration key, below the helper's section, that a settings property is read
    /// from.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurationSettingAttribute : Attribute
    {
        public ConfigurationSettingAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    /// <summary>
    /// Settings read from one configuration section: every property with a
    /// <see cref="ConfigurationSettingAttribute"/> is bound from its key, lists and objects included.
    /// A helper made without a configuration reads the host's (<see cref="Configuration"/>).
    /// </summary>
    public abstract class SettingsHelperBase
    {
        /// <summary>
        /// The host's configuration; set by the start.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        protected SettingsHelperBase(string section) : this(Configuration, section)
        {
        }

        protected SettingsHelperBase(IConfiguration configuration, string section)
        {
            Section = section;
            if (configuration == null)
            {
                return;
            }

            var sectionConfiguration = configuration.GetSection(section);
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var setting = property.GetCustomAttribute<ConfigurationSettingAttribute>();
                var value = setting == null ? null : sectionConfiguration.GetSection(setting.Key);
                if (value != null && value.Exists() && property.CanWrite)
                {
                    property.SetValue(this, value.Get(property.PropertyType));
                }
            }
        }

        public string Section { get; }
    }
}
