/*
 * Checks that the portal node service, resolved from a new scope of the shared host, finds at
 * least one controller base type when scanning assemblies.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Common;

public class FindTypesInAssembliesTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public FindTypesInAssembliesTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void ResolveTypesICmsPortalControllerTest()
    {
        using var scope = _webhost.CreateNewScope();
        var serviceProvider = scope.ServiceProvider;
        // The as cast yields null for any other implementation, so NotNull also checks the
        // concrete type.
        var service = serviceProvider.GetService(typeof(ICmsPortalNodeService)) as CmsPortalNodeService;
        Assert.NotNull(service);
        var availableControllers = service.FindAllControllerBaseTypesIncludingAssemblies();
        Assert.NotNull(availableControllers);
        Assert.NotEmpty(availableControllers);
    }
}
