using Newtonsoft.Json;

namespace QuaraNo.Cms
{
    /// <summary>
    /// A piece of JavaScript that JSON carries as code (e.g. a callback in a script's options), not as a string.
    /// </summary>
    [JsonConverter(typeof(JavascriptExpressionConverter))]
    public class JavascriptExpressionModel
    {
        public string Expression { get; set; }
    }

    /// <summary>
    /// Writes a <see cref="JavascriptExpressionModel"/>'s expression raw.
    /// </summary>
    public class JavascriptExpressionConverter : JsonConverter<JavascriptExpressionModel>
    {
        public override bool CanRead => false;

        public override void WriteJson(JsonWriter writer, JavascriptExpressionModel value, JsonSerializer serializer) =>
            writer.WriteRawValue(value.Expression);

        public override JavascriptExpressionModel ReadJson(JsonReader reader, Type objectType, JavascriptExpressionModel existingValue, bool hasExistingValue, JsonSerializer serializer) =>
            throw new NotSupportedException();
    }
}
