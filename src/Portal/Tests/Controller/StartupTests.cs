/*
 * Checks which CmsApplicationInfo the test host registers and how its private storage path is
 * built.
 */
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using QuaraNo.Cms;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Portal.Tests.Controller;
using QuaraNo.Common.Encryption;
using QuaraNo.Common.Extensions;
using QuaraNo.Cms.Portal.TestHelper;
using QuaraNo.Cms.Common;
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class StartupTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;
        
        
        public StartupTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void ApplicationPrivateStorageTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                var applicationInfo = scope.ServiceProvider.GetService<CmsApplicationInfo>();
                Assert.NotNull(applicationInfo);
                // The types are compared exactly, so a subclass of TestCmsApplicationInfo would
                // fail this check.
                Assert.Equal(typeof(TestCmsApplicationInfo), applicationInfo.GetType());
                var privateFolder = applicationInfo.PrivateStoragePath;
                // The path must end with the runtime hash followed by cachePrivate, joined with
                // forward slashes. For example, a hash abc gives a path ending in
                // /abc/cachePrivate.
                Assert.EndsWith($"/{applicationInfo.RuntimeHash}/cachePrivate", privateFolder);
            }
        }
    }
}
