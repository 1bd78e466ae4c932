/*
 * Smoke-tests tag-manager rendering in a local request context under a system account. The first
 * test uses the overload that takes only the context. The second passes an explicit render service
 * and a model with a tag id, accepted cookies, an extra consent setting and production mode. Both
 * tests assert only that rendering returns a non-null result.
 */
using System.Collections.Generic;
using QuaraNo.Cms.Cookies.AcceptCookie;
using QuaraNo.Cms.GoogleServices.TagManager;
using QuaraNo.Cms.Portal.Tests.DataSeeder.Infrastructures;
using QuaraNo.Cms.Requests;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.GoogleServices
{
  public class TagManagerTests : IClassFixture<PortalTestHostContext>
  {
    private readonly QuaraNo.Cms.Testing.Host.UnitTestWebHost<PortalTestStartup> _webhost;

    public TagManagerTests(PortalTestHostContext fixture)
    {
      _webhost = fixture;
    }

    [Fact]
    public void RenderTagManagerViewTest()
    {
      using var scope = _webhost.CreateNewScope();
      using var context = scope.CreateLocalRequestSystemAccountContext();
      var result = TagManagerService.RenderView(context);
      Assert.NotNull(result);
    }

    [Fact]
    public void RenderTagManagerViewWithTagIdTest()
    {
      using var scope = _webhost.CreateNewScope();
      using var context = scope.CreateLocalRequestSystemAccountContext();
      // The second overload needs the render service passed in, so it is fetched from the same
      // context and checked before use.
      var renderService = context.GetRenderService();
      Assert.NotNull(renderService);

      var result = TagManagerService.RenderView(renderService, new TagManagerViewRenderModel()
      {
        RequestContext = context,
        SiteOwner = new SiteOwnerModel
        {
          GoogleTagManager = new List<string>
          {
            "my-tag-id"
          }
        },
        HasAcceptCookie = true,
        CookieSettings = new CmsAcceptCookieModel()
        {
          HasAcceptCookie = true,
          AdditionalSettings = new List<string>
          {
            "ad_user_data"
          },
          DisableAnalytics = false,
          AllowSocialMedia = true
        },
        IsProduction = true
      });
      Assert.NotNull(result);
    }
  }
}
