/*
 * Lets Json.NET name members by System.Text.Json's JsonPropertyName, so one set of attributes
 * names them for both serializers. It takes effect where a ContractResolver instance is set in
 * Json.NET's settings.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuaraNo.Cms.Serialization
{
    public static class CmsJsonNetSerializationHelper
    {
        /// <summary>
        /// Names members as declared, as Json.NET's <c>JsonProperty</c> names them, or else as
        /// System.Text.Json's <c>JsonPropertyName</c> does.
        /// </summary>
        public class ContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // A Json.NET name wins. A JsonProperty that sets no name, for example one that
                // only sets Order, still lets JsonPropertyName decide.
                if (member.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == null
                    && member.GetCustomAttribute<System.Text.Json.Serialization.JsonPropertyNameAttribute>() is { } name)
                    property.PropertyName = name.Name;
                return property;
            }
        }
    }
}
