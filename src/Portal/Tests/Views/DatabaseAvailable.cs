/*
 * Opens a scope and a system-account request context, resolves IEntityProviderHandler and requires
 * its data access provider's TestConnection to report OK. This checks that the database configured
 * for the test host can be reached.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Common;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests.Views;

// ReSharper disable InconsistentNaming
public class DatabaseAvailable : IClassFixture<PortalTestHostContext>
{
    private UnitTestWebHost<PortalTestStartup> _webhost;

    public DatabaseAvailable(PortalTestHostContext fixture)
    {
        _webhost = fixture;
    }

    [Fact]
    public void IEntityProviderHandlerTest()
    {
        using var scope = _webhost.CreateNewScope();
        using var request = scope.CreateLocalRequestSystemAccountContext();
        var entityProviderHandler = scope.ServiceProvider.GetService<IEntityProviderHandler>();
        Assert.NotNull(entityProviderHandler);
        // OK on the returned result must be true; only the connection is tested, and no data is
        // read.
        Assert.True(entityProviderHandler.DataAccessProvider.TestConnection().OK);
    }
}
