/*
 * Checks that the custom contract resolver lets one model mix Newtonsoft.Json and System.Text.Json
 * name attributes. It serializes and deserializes a two-property model with the settings built
 * below.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using QuaraNo.Cms.Serialization;

namespace QuaraNo.Cms.Portal.Tests.Json;

public class MixedSerializersTests
{
    [Fact]
    public void MixNewtonsoftWithSystemTextJsonTests()
    {
        var serializerSettings = JsonNetSerializerSettings();
        
        var testModel = new TestModel
        {
            MyProperty = 1,
            MyProperty2 = 2
        };

        var serializedData = JsonConvert.SerializeObject(testModel, serializerSettings);
        // Plain Newtonsoft.Json ignores JsonPropertyName, so P2 here shows the resolver also reads
        // the System.Text.Json attribute.
        Assert.Equal("{\"P1\":1,\"P2\":2}", serializedData);

        var deserialized = JsonConvert.DeserializeObject<TestModel>(serializedData, serializerSettings);
        // The round trip must map P1 and P2 back onto the original properties.
        Assert.Equal(testModel.MyProperty, deserialized.MyProperty);
        Assert.Equal(testModel.MyProperty2, deserialized.MyProperty2);
    }
    
    /// <summary>
    /// Because the method is virtual, a derived test class can run the same checks with other
    /// settings. Nulls are skipped, and enums are written by name while integers are still accepted
    /// when reading.
    /// </summary>
    protected virtual JsonSerializerSettings JsonNetSerializerSettings()
    {
        var jsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateTimeZoneHandling = DateTimeZoneHandling.Unspecified,
            DateFormatHandling = DateFormatHandling.IsoDateFormat,

            ContractResolver = new CmsJsonNetSerializationHelper.ContractResolver()
            
        };

        jsonSettings.Converters.Add(new StringEnumConverter() { NamingStrategy = new DefaultNamingStrategy(), AllowIntegerValues = true });

        return jsonSettings;
    }

    public class TestModel
    {
        [Newtonsoft.Json.JsonProperty("P1")]
        public int MyProperty { get; set; }
        
        [System.Text.Json.Serialization.JsonPropertyName("P2")]
        public int MyProperty2 { get; set; }
    }
}
