/*
 * Checks the request URI extension and the host-name redirect that the portal test host applies to
 * a domain set to force its default DNS name. The tests read the seeded domain and DNS rows, send
 * a request to a non-default name, and compare the status and Location header with what the active
 * profile should produce. The controller below supplies the endpoint by echoing the URI its
 * request resolved to.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Orm.Entities;
using Xunit;
using System;
using Microsoft.AspNetCore.Http;
using System.Net;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;

namespace QuaraNo.Cms.Portal.Tests.Extensions;
public class HttpRequestExtensionsTests : IClassFixture<PortalTestHostContext>
{
  private readonly Testing.Host.UnitTestWebHost<PortalTestStartup> _host;

  public HttpRequestExtensionsTests(PortalTestHostContext fixture)
  {
    _host = fixture;
  }

  [Fact]
  public void UriTest()
  {
    // A null request must give a null URI rather than throw, so Uri() is called as an extension on
    // a null receiver.
    HttpRequest? request = null;
    var uri = request.Uri();
    Assert.Null(uri);

    using var scope = _host.CreateNewScope();
    var domainAddressProvider = scope.ServiceProvider.GetService<TestHostDomainName>();
    var domainAddress = domainAddressProvider!.DomainName;

    using var context = EntityHelper.Create();
    var domains = context.FetchCollection<DomainEntity>();
    var domain = domains.FirstOrDefault(d => d.ForcePrimaryDns);
    Assert.NotNull(domain);
    Assert.True(domain.ForcePrimaryDns);

    var dnss = context.FetchCollection<DomainDnsEntity>(DomainDnsFields.FkDomain == domain.Id);

    Assert.NotEmpty(dnss);

    // fromDns is the domain's default name and the redirect target; toDns is any other name of the
    // same domain and the one actually requested.
    var fromDns = dnss.FirstOrDefault(dns => dns.Id == domain!.FkDefaultDns);
    Assert.NotNull(fromDns);

    var toDns = dnss.FirstOrDefault(dns => dns.Id != domain?.FkDefaultDns);

    var response = _host.GetResponse($"http://{toDns!.Dns}/HttpRequestExtensions/TestRequestUri", toDns.Dns ?? "");

    Assert.NotNull(response.Content);

    // Portal and Database profiles serve the non-default name directly with 200, while Public and
    // any other profile answer 302 to the same path on the default name.
    switch (scope.ServiceProvider.GetService<CmsApplicationInfo>()!.ApplicationProfile)
    {
      case CmsApplicationProfile.Portal:
      case CmsApplicationProfile.Database:
        Assert.Equal(HttpStatusCode.OK, response.Status);
        break;
      case CmsApplicationProfile.Public:
      default:
        Assert.Equal(HttpStatusCode.Found, response.Status);
        Assert.Equal($"http://{fromDns!.Dns}/HttpRequestExtensions/TestRequestUri", response.Headers.Location.ToString());
        break;
    }
  }

  [Fact]
  public void PublicProfileRedirectsToPrimaryNameTest()
  {
    // The host takes its profile from appsettings.json; the seeded "primairy_dns" domain forces its default name.
    using var scope = _host.CreateNewScope();
    Assert.Equal(CmsApplicationProfile.Public, scope.ServiceProvider.GetService<CmsApplicationInfo>()!.ApplicationProfile);
    // The expected Location keeps ?a=1 because the query string must survive the redirect to the
    // primary name.
    var response = _host.GetResponse("http://secondairy.mydomain.local/HttpRequestExtensions/TestRequestUri?a=1", "secondairy.mydomain.local");
    Assert.Equal(HttpStatusCode.Found, response.Status);
    Assert.Equal("http://primary.mydomain.local/HttpRequestExtensions/TestRequestUri?a=1", response.Headers.Location!.ToString());
  }
}

public class HttpRequestExtensionsController : Portal.Controllers.CmsControllerBase
{

  public HttpRequestExtensionsController(CmsRequestContext requestContext) : base(requestContext)
  {
  }

  /// <summary>
  /// Returns the URI that Request.Uri() builds for this request as plain text, so a response shows
  /// what the server resolved.
  /// </summary>
  public IActionResult TestRequestUri()
  {
    var context = RequestContext;
    var requestedDomain = context.Storage<CmsRequestedDomainResult>();
    return Content(Request.Uri()!.ToString());
  }
}
