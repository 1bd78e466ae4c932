/*
 * Checks that the portal node service records a class-level OverrideAuthorization attribute on the
 * node it builds from a controller action. The test resolves the service from a new scope of the
 * shared host, filters all nodes by exact attribute type and expects one match, from the
 * controller declared here.
 */
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Nodes;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Cms;

[OverrideAuthorization]
public class AuthorizationTestController : PortalControllerBase
{
    public AuthorizationTestController(CmsRequestContext requestContext) : base(requestContext)
    {
    }

    [PortalNode(Name = "Auth", Tabgroup = "bla", Order = 4, Hide = true)]
    public IActionResult RequiresSomeAuth() => new EmptyResult();
}

public class AuthorizationRequiredAttributeTests : IClassFixture<PortalTestHostContext>
{
    
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public AuthorizationRequiredAttributeTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void OverrideAuthorizationAttributeTest()
    {
        using var scope = _webhost.CreateNewScope();
        var service = scope.ServiceProvider.GetService<ICmsPortalNodeService>();
        Assert.NotNull(service);
        
        var nodeContainer = service.NodeContainer;
        Assert.NotNull(nodeContainer);

        // GetType() equality skips subclasses of the attribute, and Cast throws if any node value
        // is not a PortalSiteNode.
        var overrideNodes = nodeContainer.NodeByAttribute
            .Select(n => n.Value)
            .Cast<PortalSiteNode>()
            .Where((n) => n.AuthorizationAttribute.GetType() == typeof(OverrideAuthorizationAttribute))
            .ToList();
        Assert.NotEmpty(overrideNodes);
        // A second node carrying exactly this attribute would make this assert fail.
        Assert.Single(overrideNodes);
        var overrideNode = overrideNodes.FirstOrDefault();
        Assert.NotNull(overrideNode);
        // The expected name is the class name without its Controller suffix.
        Assert.Equal("AuthorizationTest", overrideNode.Controller);
    }
}
