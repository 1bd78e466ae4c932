/*
 * Checks that a property marked with EncryptedSerializer is written to JSON in a form that hides
 * both its member names and its values, and that the same serializer restores it on read. The test
 * serializes a SerializeMe with Key.Id 999, searches the text for the plain name and number, then
 * round-trips it. SerializeMe holds the one converter-marked property beside a plain string.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;
using QuaraNo.Common.Localization;

namespace QuaraNo.Cms.Portal.Tests.Json;

public class EncryptedSerializerTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;
    
    public EncryptedSerializerTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void SerializeTest()
    {
        using (var serviceScope = this._webhost.CreateNewScope())
        {
            var sut = new SerializeMe()
            {
                Key = new SerializeMe.KeyModel
                {
                    Id = 999,
                },
                Value = "Some key"
            };
            
            // Serialize
            var data = JsonConvert.SerializeObject(sut);
            Assert.NotNull(data);
            
            // Validate
            bool isMatch = data.Contains("Id\":\"999");
            Assert.False(isMatch);
            
            // Check if raw value exists somewhere
            isMatch = data.Contains("999");
            // Without the converter, Key would appear as {"Id":999}. Neither the number nor the
            // quoted name may survive, and Value "Some key" contains neither, so only the Key part
            // can trip these checks.
            Assert.False(isMatch);
            
            // Check if "Id" exists somewhere
            isMatch = data.Contains("\"Id");
            Assert.False(isMatch);
            
            // Check if deserializing works
            var val = JsonConvert.DeserializeObject<SerializeMe>(data);
            Assert.NotNull(val);
            // Reading the same string back through the converter must give Id 999 again, so the
            // encoded form carries the full value.
            Assert.Equal(999u, val?.Key?.Id);
        }
    }
    
    public class SerializeMe
    {
        // Newtonsoft.Json
        [JsonConverter(typeof(EncryptedSerializer))]
        public KeyModel? Key { get; set; }
        
        public string? Value { get; set; }
        
        public class KeyModel
        {
            public uint? Id { get; set; }
        }
    }
}
