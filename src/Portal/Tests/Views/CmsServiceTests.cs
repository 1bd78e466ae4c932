/*
 * Resolves CmsService from a test host scope and requires that it reports at least one action and
 * at least one view. GetActions needs the service provider; GetViews does not.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Views;


// ReSharper disable InconsistentNaming
public class CmsServiceTests : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public CmsServiceTests(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void ValidateExistenceActionsAndViews()
    {
        using var scope = _webhost.CreateNewScope();
        var serviceProvider = scope.ServiceProvider;

        Assert.NotNull(serviceProvider);

        var cmsService = serviceProvider.GetService<CmsService>();
        Assert.NotNull(cmsService);

        Assert.NotEmpty(cmsService.GetActions(serviceProvider));
        Assert.NotEmpty(cmsService.GetViews());
    }
}
