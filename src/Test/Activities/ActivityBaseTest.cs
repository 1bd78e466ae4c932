/*
 * Integration tests for activity types, run against the shared portal test host. Each test first
 * forces the ORM field classes to load through InitDB. It then works through
 * ICmsActivitiesService: reading ActivityLabel values, creating the record kept for each activity
 * type, and saving and fetching activity instances. One test also checks the activity and activity
 * stream tables directly through the ORM.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Xunit;
using QuaraNo.Orm.Entities;
using QuaraNo.Orm;

namespace QuaraNo.Cms.Test.Activities
{
    /// <summary>
    /// Activity type labelled BaseActivity, with an extra nullable MyValue property.
    /// </summary>
    [ActivityLabel("BaseActivity")]
    public class BaseActivity : ActivityBase<BaseActivity>
    {
        public uint? MyValue { get; set; }
    }

    /// <summary>
    /// Separate activity type with its own label and no extra properties; its generic base names
    /// itself, not BaseActivity.
    /// </summary>
    [ActivityLabel("InheritActivity")]
    public class InheritActivity : ActivityBase<InheritActivity>
    {
    }

    public class ActivityBaseTest : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;
        /// <summary>
        /// Reading one static field of each ORM field class runs that class's static initialization
        /// before any query. Lazy runs this at most once per test class instance, on the first read
        /// of Value.
        /// </summary>
        protected Lazy<bool> InitDB = new Lazy<bool>(() => {
            EntityField field = ActivityFields.Id; // Initialize DB
            field = ActivityStreamFields.Id; // Initialize DB
            field = AccountFields.Id; // Initialize DB
            return true; });

        public ActivityBaseTest(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void LabelInheritTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                bool initDB = InitDB.Value;
                var activityService = scope.ServiceProvider.GetService<ICmsActivitiesService>();

                // Passing false reads only the attribute declared on InheritActivity itself, so
                // the expected value is its own label.
                Assert.Equal("InheritActivity", typeof(InheritActivity).GetTypeInfo().GetCustomAttribute<ActivityLabelAttribute>(false)?.Label);
                Assert.Equal("InheritActivity", this.GetLabel<InheritActivity>());
                // The service must return each type's own label, matching the attribute values
                // read above.
                Assert.Equal("BaseActivity", activityService.GetActivityLabel<BaseActivity>());
                Assert.Equal("InheritActivity", activityService.GetActivityLabel<InheritActivity>());
            }
        }

        /// <summary>
        /// Returns the ActivityLabel declared directly on T, ignoring base types, or null when T
        /// has none.
        /// </summary>
        protected string GetLabel<T>()
        {
            ActivityLabelAttribute customAttribute = typeof(T).GetTypeInfo().GetCustomAttribute<ActivityLabelAttribute>(false);

            return customAttribute?.Label;
        }

        [Fact]
        public void CreateActivityTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                bool initDB = InitDB.Value;
                var activityService = scope.ServiceProvider.GetService<ICmsActivitiesService>();

                // Gets the stored record for the BaseActivity type, creating it when absent;
                // Exists must then report true.
                var reportActivity = activityService.GetOrCreateActivity<BaseActivity>();
                Assert.True(reportActivity.Exists());
            }
        }

        [Fact]
        public void FetchAndSaveTest()
        {
            using (var scope = _webhost.CreateNewScope())
            using (var context = scope.ServiceProvider.GetService<CmsRequestContext>())
            {
                bool initDB = InitDB.Value;
                var activityService = context.GetService<ICmsActivitiesService>();

                var ba = new BaseActivity();
                ba.MyValue = 100;
                ba.Progress = 100;
                // Saving through the service must give the new instance a positive Id.
                bool result = activityService.Save(context, ba);

                Assert.True(result);
                Assert.True(ba.Id > 0);
                var reloaded = activityService.Fetch<BaseActivity>(context.Account, ba.Id);
                Assert.Equal(reloaded.Id, ba.Id);

                // Fetching the same Id as InheritActivity gives null, so a fetch matches only rows
                // of the requested activity type.
                var inheritActivity = activityService.Fetch<InheritActivity>(context.Account, ba.Id);
                Assert.Null(inheritActivity);

                // The second instance points at the first through FkRefProp and is saved through
                // its own Save method instead of the service.
                var ba2 = new BaseActivity
                {
                    MyValue = 101,
                    Progress = 100,
                    FkRefProp = ba.Id
                };

                result = ba2.Save(context);

                Assert.True(result);

                // Since ba2 was saved last, it is expected to be the latest BaseActivity.
                var reloadedLatest = activityService.FetchLatest<BaseActivity>();

                Assert.NotNull(reloadedLatest);
                Assert.Equal(reloadedLatest.Id, ba2.Id);
                Assert.NotNull(ba2.MyValue);
                Assert.Equal(101u, ba2.MyValue);
                Assert.Equal(ba2.FkRefProp, ba.Id);
            }
        }

        [Fact]
        public void ActivityPropertiesTest()
        {
            using (var scope = _webhost.CreateNewScope())
            using (var context = scope.ServiceProvider.GetService<CmsRequestContext>())
            {
                // A context taken straight from the service provider has no account, so this save
                // runs without one.
                Assert.Null(context.Account);
                bool initDB = InitDB.Value;
                var activityService = scope.ServiceProvider.GetService<ICmsActivitiesService>();

                var name = "Anna";
                ContactActivity contactActivity = new ContactActivity
                {
                    Name = name,
                    Email = "anna@mail.example",
                    Phone = "+3112345678",
                    Message = "Test\nmessage",
                };
                contactActivity.Progress = 0;

                bool result = activityService.Save(context, contactActivity);

                Assert.True(result);
                // Id is nullable and must be filled by the save; its value is used below as the
                // key of the stream row.
                Assert.NotNull(contactActivity.Id);
                var activityId = contactActivity.Id.Value;

                using (var ormContext = EntityHelper.Create())
                {
                    var activity = ormContext.FetchCollection<ActivityEntity>();
                    var activity_stream = ormContext.FetchCollection<ActivityStreamEntity>();

                    Assert.NotEmpty(activity);
                    Assert.NotEmpty(activity_stream);

                    // The activity stream row shares the activity's Id and must have ObjData
                    // filled.
                    var streamEntity = ormContext.FetchEntity<ActivityStreamEntity>(ActivityStreamFields.Id == activityId);

                    Assert.Equal(activityId, streamEntity.Id);
                    Assert.NotNull(streamEntity.ObjData);

                    // Record for the ContactActivity type; stream rows point to it through
                    // FkActivity.
                    var activityEntity = activityService.GetOrCreateActivity<ContactActivity>();

                    // Joins the account relation and requires both the stream Id and the
                    // FkActivity link to match. Exactly one result therefore shows that the stream
                    // row is tied to the ContactActivity type.
                    var act_stream = ormContext.FetchCollection<ActivityStreamEntity>(
                        new Orm.Query()
                            .SetTable(ActivityStreamFields.Table)
                            .AddJoin(ActivityStreamFields.Relation.Account)
                            .AddCondition(ActivityStreamFields.Id == streamEntity.Id & ActivityStreamFields.FkActivity == activityEntity.Id)
                            .AddField(ActivityStreamFields.Table)
                            .AddField(AccountFields.Table)
                            .AddLimit(1));

                    Assert.Single(act_stream);
                }
                // Fetching by Id through the service must rebuild the instance with the Name that
                // was stored.
                contactActivity = activityService.FetchById<ContactActivity>(activityId);
                Assert.NotNull(contactActivity);
                Assert.Equal(name, contactActivity.Name);
            }
        }
    }
}
