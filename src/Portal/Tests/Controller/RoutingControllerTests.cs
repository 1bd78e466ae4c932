using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Portal.Tests.Controller;
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class RoutingControllerTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public RoutingControllerTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }


        [Fact]
        public void GetRouteTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                Assert.NotNull(scope.ServiceProvider);
                var urlHelper = scope.ServiceProvider.GetService<IUrlHelper>();
                Assert.NotNull(urlHelper);
                // URL generation needs at least one router in the scope's route data.
                Assert.NotNull(urlHelper.ActionContext.RouteData.Routers.FirstOrDefault());

                var result = urlHelper.Action<RoutingTestController>(c => c.MyAction());
                Assert.NotNull(result);
                // [controller] becomes the class name without "Controller", so "RoutingTest".
                // [action] becomes "MyAction".
                Assert.Equal("/test/RoutingTest/exec/MyAction", result);
            }
        }
    }


    /// <summary>
    /// Attribute route with tokens, used to check that token substitution in generated URLs works.
    /// </summary>
    [Route("test/[controller]/exec/[action]")]
    public class RoutingTestController : CmsControllerBase
    {
        public RoutingTestController(CmsRequestContext requestContext) : base(requestContext) { }

        public IActionResult MyAction()
        {
            return Json(true);
        }
    }
}
