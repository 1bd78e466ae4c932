/*
 * Checks that Newtonsoft.Json writes a JavascriptExpressionModel as its bare expression text, not
 * as a JSON object or a quoted string.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common.IO;
using QuaraNo.Common.Localization;

namespace QuaraNo.Cms.Portal.Tests.Json;

public class JavascriptExpressionSerializerTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;
    
    public JavascriptExpressionSerializerTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void SerializeTest()
    {
        using (var serviceScope = this._webhost.CreateNewScope())
        {
            var sut = new JavascriptExpressionModel();
            sut.Expression = "function test() { return true;}";
            
            // Serialize
            var data = JsonConvert.SerializeObject(sut);
            Assert.NotNull(data);
            // The whole output must equal the function source itself, with no surrounding quotes
            // and no escaping.
            Assert.Equal(sut.Expression, data);
        }
    }
}
