/*
 * Integration tests for mutation logging and processing, each run in a fresh scope with a
 * system-account request context and its own entity helper. The first test creates instance
 * records through the logger helper. The second clears stored mutations and the instance's startup
 * pointer, then logs three mutations against a test handler. It processes them in one manual pass
 * and checks that a throwing handler is recorded as a single error while the mutations around it
 * still run.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.Requests;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using System;
using System.Linq;
using Xunit;
using QuaraNo.Common.Extensions;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.TrackMutations;

using QuaraNo.Cms.Instance;

namespace QuaraNo.Cms.Portal.Tests.MutationTracking
{
    public class MutationTrackerTest : IClassFixture<PortalTestHostContext>
    {
        #region Fields
        private UnitTestWebHost<PortalTestStartup> _webhost;
        #endregion
        #region Constructors
        public MutationTrackerTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }
        #endregion

        #region Public methods
        [Fact]
        public void MutationLoggerTests()
        {
            using (var scope = _webhost.CreateNewScope())
            using (scope.CreateLocalRequestSystemAccountContext())
            using (EntityHelper entityHelper = EntityHelper.Create())
            {
                // The timestamp suffix keeps the identifier different on every run, so the call is
                // expected to produce a new record.
                string cliIdentifier = $"test-client-{DateTime.Now.ToTimestamp()}";

                var mutationLogger = scope.ServiceProvider.GetService<MutationLoggerHelper>();
                Assert.NotNull(mutationLogger);

                // Create client
                var entity = mutationLogger.GetOrCreateInstance(entityHelper, cliIdentifier, null);
                Assert.NotNull(entity?.Id);
                Assert.NotNull(entity.Instance);
                // The record was created without a hostname, so the stored hostname stays null.
                Assert.Null(entity.Hostname);

                string hostname = "my-host-{DateTime.Now.ToTimestamp()}";
                // The 2- prefix gives a second identifier, so this produces a separate record that
                // carries the hostname.
                entity = mutationLogger.GetOrCreateInstance(entityHelper, $"2-{cliIdentifier}", hostname);
                Assert.NotNull(entity?.Id);
                Assert.NotNull(entity.Instance);
                Assert.Equal(hostname, entity.Hostname);

                // An empty identifier is expected to make the helper throw NullReferenceException.
                Assert.Throws<NullReferenceException>(() => mutationLogger.GetOrCreateInstance(entityHelper, ""));
            }
        }
        [Fact]
        public void RunMultipleMutationsTest()
        {
            using (var scope = _webhost.CreateNewScope())
            using (var requestContext = scope.CreateLocalRequestSystemAccountContext())

            using (EntityHelper entityHelper = EntityHelper.Create())
            {
                // Removes every stored mutation and clears the startup pointer on the instance
                // table. Only the three mutations logged below are then waiting to be processed.
                entityHelper.DeleteEntities<TrackMutationsEntity>();
                entityHelper.UpdateDirect<CmsInstanceEntity>(new CmsInstanceEntity()
                { 
                    FkMutationStartup = null
                }, new Query().SetTable(CmsInstanceFields.Table));

                var instance = scope.ServiceProvider.GetService<ICmsInstance>();
                Assert.NotNull(instance);
                // The null check after the reset confirms that the instance now reports the
                // cleared startup pointer.
                instance.ResetInstance();
                Assert.Null(instance.FkMutationStartup);

                var services = scope.ServiceProvider;
                TestMutationHandlerItem item = new TestMutationHandlerItem(services.GetService<MutationLoggerHelper>(), services.GetService<IServiceScopeFactory>());

                // Built through ActivatorUtilities so the constructor dependencies come from the
                // scope.
                var handler = ActivatorUtilities.CreateInstance<LocalMutationHandler<MutationHandlerContainer>>(services);
                Assert.NotNull(handler);
                handler.Handler.Register(item);

                // Create mutations
                item.AddMutation(requestContext, entityHelper, TestMutationHandlerItem.MutationFirst, TypeOfMutation.Created);
                // Mutation 2 makes the test handler throw, and it sits between two mutations that
                // succeed.
                item.AddMutation(requestContext, entityHelper, TestMutationHandlerItem.MutationException, TypeOfMutation.Created);
                item.AddMutation(requestContext, entityHelper, TestMutationHandlerItem.MutationThird, TypeOfMutation.Created);


                // Handle mutations manually, normaly it is done on a thread wich was very hard to test
                // its an infinite loop with a sleep timer wich made it really hard to intefere 
                handler.HandleMutationsManually(requestContext);

                Assert.True(item.MutationFirstOccured);
                Assert.True(item.MutationExceptionOccured);
                Assert.True(item.MutationThirdOccured);
                // Exactly one error: only mutation 2 failed, and the pass still went on to handle
                // mutation 3 after it.
                Assert.Single(handler.Errors);
            }
        }
        #endregion
    }
}
