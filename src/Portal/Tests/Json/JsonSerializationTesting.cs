using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.FileProviders;
using System.Text.Json.Serialization;
using QuaraNo.Common.IO;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft;
using Newtonsoft.Json;

namespace QuaraNo.Cms.Portal.Tests.Json;

public class JsonSerializationTesting : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;
    
    public JsonSerializationTesting(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void SerializeTest()
    {
        using (var serviceScope = this._webhost.CreateNewScope())
        {
            // Uses the settings MVC itself was given, so this checks the portal's real JSON output
            // rules.
            var opts = serviceScope.ServiceProvider.GetService<IOptions<MvcNewtonsoftJsonOptions>>();
            Assert.NotNull(opts);
            Assert.NotNull(opts.Value);
            
            // Get settings as used in MVC .NET
            var settings = opts.Value.SerializerSettings;
            Assert.NotNull(settings);
            
            // Test Nullable
            var sut = new SerializeModel()
            {
                Id = 1234
            };
            
            // Serialize
            var data = JsonConvert.SerializeObject(sut, settings);
            Assert.NotNull(data);
            // Expects property names as declared, with no camel casing applied.
            Assert.Equal("{\"Id\":1234}", data);
            
            
            // Id is left null here, so null values must be left out of the output.
            data = JsonConvert.SerializeObject(new SerializeExtendedModel
            {
                someStringValue = "rebeer"
            }, settings);
            Assert.NotNull(data);
            // The lower-case property name must pass through unchanged.
            Assert.Equal("{\"someStringValue\":\"rebeer\"}", data);
        }
    }
    
    
}

public class SerializeModel
{
    public uint? Id { get; set; }
}

public class SerializeExtendedModel
{
    public string? someStringValue { get; set; }
    public uint? Id { get; set; }
}
