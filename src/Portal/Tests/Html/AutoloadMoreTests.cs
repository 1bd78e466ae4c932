/*
 * Tests how AutoLoadMoreForm stores target URLs. Action, ActionDetails and ActionNew each set a
 * non-public property (Url, urlDetails, urlBeforeNew) from a literal path, from a controller
 * action expression, or from an expression with route values, with or without an explicit URL
 * helper. Every test builds a contextualized HTML helper through the factory resolved from a local
 * system-account request context. It then calls the setters one after another on a single form and
 * reads the stored value back by reflection after each call.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using QuaraNo.Cms.Html;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Portal.Domain;
using QuaraNo.Cms.Portal.Tests.Controller;
using QuaraNo.Cms.Portal.Tests.DataSeeder.Infrastructures;
using QuaraNo.Cms.Requests;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Html;

public class AutoloadMoreTests : IClassFixture<PortalTestHostContext>
{
  private readonly QuaraNo.Cms.Testing.Host.UnitTestWebHost<PortalTestStartup> _webhost;

  public AutoloadMoreTests(PortalTestHostContext fixture)
  {
    _webhost = fixture;
  }

  [Fact]
  public void ActionTest()
  {
    using var scope = _webhost.CreateNewScope();
    using var context = scope.CreateLocalRequestSystemAccountContext();
    var htmlHelperFactory = context.GetService<ICmsHtmlHelperFactory>();
    Assert.NotNull(htmlHelperFactory);

    var htmlHelper = htmlHelperFactory.Create();
    Assert.NotNull(htmlHelper);

    // One form is reused for every call, so each assertion checks that the latest call replaced
    // the value left by the one before it.
    var loadMore = new AutoLoadMoreForm<SomeModel>(htmlHelper);

    loadMore.Action("/Domain/Domain");
    var url = GetPrivateValue(loadMore, "Url");
    Assert.Equal("/Domain/Domain", url);

    // The expression names controller and action; the expected URL drops the Controller suffix, so
    // CmsDomainController with DomainOverview gives /CmsDomain/DomainOverview.
    loadMore.Action<CmsDomainController>(
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, "Url");
    Assert.Equal("/CmsDomain/DomainOverview", url);

    // The anonymous id route value ends up as a path segment, giving
    // /SessionTest/WithParameter/abc rather than a query string.
    loadMore.Action<SessionTestController>(
      c => c.WithParameter(null),
      new { id = "abc" }
    );
    url = GetPrivateValue(loadMore, "Url");
    Assert.Equal("/SessionTest/WithParameter/abc", url);

    // The overloads that take this URL helper must produce the same URLs as the overloads without
    // it, as the repeated expectations below show.
    var urlHelper = context.UrlHelper();

    loadMore.Action<CmsDomainController>(
      urlHelper,
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, "Url");
    Assert.Equal("/CmsDomain/DomainOverview", url);

    loadMore.Action<SessionTestController>(
      urlHelper,
      c => c.WithParameter(null),
      new { id = "abc" }
    );
    url = GetPrivateValue(loadMore, "Url");
    Assert.Equal("/SessionTest/WithParameter/abc", url);
  }


  [Fact]
  public void ActionDetailsTest()
  {
    using var scope = _webhost.CreateNewScope();
    using var context = scope.CreateLocalRequestSystemAccountContext();
    var htmlHelperFactory = context.GetService<ICmsHtmlHelperFactory>();
    Assert.NotNull(htmlHelperFactory);

    var htmlHelper = htmlHelperFactory.Create();
    Assert.NotNull(htmlHelper);
    var propertyName = "urlDetails";
    var loadMore = new AutoLoadMoreForm<SomeModel>(htmlHelper);

    loadMore.ActionDetails("/Domain/Domain");
    var url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/Domain/Domain", url);

    loadMore.ActionDetails<CmsDomainController>(
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/CmsDomain/DomainOverview", url);

    var urlHelper = context.UrlHelper();

    loadMore.ActionDetails<CmsDomainController>(
      urlHelper,
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/CmsDomain/DomainOverview", url);
  }

  [Fact]
  public void ActionNewTest()
  {
    using var scope = _webhost.CreateNewScope();
    using var context = scope.CreateLocalRequestSystemAccountContext();
    var htmlHelperFactory = context.GetService<ICmsHtmlHelperFactory>();
    Assert.NotNull(htmlHelperFactory);

    var htmlHelper = htmlHelperFactory.Create();
    Assert.NotNull(htmlHelper);
    var propertyName = "urlBeforeNew";
    var loadMore = new AutoLoadMoreForm<SomeModel>(htmlHelper);

    loadMore.ActionNew("/Domain/Domain");
    var url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/Domain/Domain", url);

    loadMore.ActionNew<CmsDomainController>(
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/CmsDomain/DomainOverview", url);

    var urlHelper = context.UrlHelper();

    loadMore.ActionNew<CmsDomainController>(
      urlHelper,
      c => c.DomainOverview(null)
    );
    url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/CmsDomain/DomainOverview", url);

    loadMore.ActionNew<SessionTestController>(
      urlHelper,
      c => c.WithParameter(null),
      new { id = "abc" }
    );
    url = GetPrivateValue(loadMore, propertyName);
    Assert.Equal("/SessionTest/WithParameter/abc", url);
  }

  /// <summary>
  /// Looks up a non-public instance property by name and returns its value as a string. An unknown
  /// name leaves property null, so the ! lets the GetValue call throw; a non-string value comes
  /// back as null.
  /// </summary>
  protected string? GetPrivateValue(object obj, string propertyName)
  {
    var type = obj.GetType();
    var property = type.GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
    var value = property!.GetValue(obj);
    return value as string;
  }

  /// <summary>
  /// Serves only as the generic model type of the form under test.
  /// </summary>
  public class SomeModel
  {
    public uint? Id { get; set; }
  }
}
