/*
 * Checks the URLs that a scoped IUrlHelper produces for UploadController's UploadTempFile action.
 */
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http.Headers;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Common;
using static QuaraNo.Cms.Portal.Controllers.UploadController;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class UploadControllerTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public UploadControllerTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }


        [Fact]
        public void UploadUrlTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                Assert.NotNull(scope.ServiceProvider);
                var urlHelper = scope.ServiceProvider.GetService<IUrlHelper>();
                Assert.NotNull(urlHelper);

                // Naming the action and the controller as strings gives the /Upload/UploadTempFile
                // form.
                var result = urlHelper.Action(nameof(UploadController.UploadTempFile), "Upload");
                Assert.NotNull(result);
                Assert.Equal("/Upload/UploadTempFile", result);

                // The expression-based overload must yield /UploadFiles. The two overloads are
                // therefore expected to resolve the same action to different URLs.
                result = urlHelper.Action<UploadController>(c => c.UploadTempFile(null));
                Assert.NotNull(result);
                Assert.Equal("/UploadFiles", result);
            }
        }
    }
}
