using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraNo.Common.Configuration;

namespace QuaraNo.Cms.Common
{
    /// <summary>
    /// Writes a value as one string: its JSON encrypted with the keys of the CMS's settings; reads it back.
    /// </summary>
    public class EncryptedSerializer : JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(CreateKeyhelper().Encrypt(JToken.FromObject(value, serializer).ToString(Formatting.None)));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var json = CreateKeyhelper().Decrypt((string)reader.Value);
            return JToken.Parse(json).ToObject(objectType, serializer);
        }

        /// <summary>
        /// Keys from the host's configuration: a converter gets no services.
        /// </summary>
        private static EncrypedKeyhelper CreateKeyhelper()
        {
            var settings = new CmsSettingsHelper(SettingsHelperBase.Configuration);
            return new EncrypedKeyhelper(settings.EncryptKey1, settings.EncryptKey2);
        }
    }
}
