/*
 * Checks that an activity keeps the same Id through a series of steps: it is saved, fetched by Id
 * through ICmsActivitiesService, changed and saved again. The test uses the shared portal test
 * host and a request context for the system account.
 */
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.Cms.Test.Activities
{
    public class ActivitiesSingleEntityTest : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        /// <summary>
        /// xUnit passes in the shared class fixture, which is kept as the web host that creates a
        /// scope for each test.
        /// </summary>
        public ActivitiesSingleEntityTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void SaveFetchSaveTest()
        {
            using (var scope = _webhost.CreateNewScope())
            using (var context = scope.CreateLocalRequestSystemAccountContext())
            using (var ormContext = EntityHelper.Create())
            {
                var activity = new PlainActivity();
                activity.Save(context);
                var activityService = context.GetService<ICmsActivitiesService>();
                var fetched = activityService.FetchById<PlainActivity>(activity.Id);

                Assert.Equal(activity.Id, fetched.Id);
                // Changing a property and saving again must leave Id unchanged rather than give
                // the activity a new one.
                fetched.SomeBool = true;
                fetched.Save(context);
                Assert.Equal(activity.Id, fetched.Id);
            }
        }

        /// <summary>
        /// Small activity type with a nullable flag that is changed between saves.
        /// </summary>
        [ActivityLabel("Plain")]
        public class PlainActivity : ActivityBase<PlainActivity>
        {
            public bool? SomeBool { get; set; }
        }
    }
}
