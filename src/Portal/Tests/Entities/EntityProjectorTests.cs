/*
 * Builds `EntityProjector`s from the attributes on `AuthenticationModel` and lets each one add its
 * grouping and fields to a `Query`. The query starts at the authorization table and joins
 * account-authorization and, in most cases, accounts. `Merge` then turns the rows into models with
 * nested account lists. The first test checks that `Merge` still returns a result when the
 * accounts join is left out. The second saves linked rows in a transaction and registers value
 * functions for properties that have no field attribute. It then checks that those functions run
 * and that their values reach the merged models.
 */
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Entities
{
    public class EntityProjectorTests : IClassFixture<PortalTestHostContext>
    {
        UnitTestWebHost<PortalTestStartup> _webhost;

        public EntityProjectorTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;

            var host = _webhost.Host;
        }

        [Fact]
        public void IncompleteFieldsTest()
        {
            using (var helper = EntityHelper.Create())
            {
                // `CreateFromModel` derives the projector from the `EntityProjector` and field
                // attributes on the model and its nested classes.
                var projector = EntityProjector<AuthenticationModel>.CreateFromModel();

                // Table and joins are set before `AddGroupingAndFields`, so the projector's fields
                // are added to a query that already has its joins.
                var query = new Query()
                    .SetTable(AuthorizationFields.Table)
                    .AddJoin(AuthorizationFields.Relation.AccountAuthorization)
                    .AddJoin(AccountAuthorizationFields.Relation.Accounts)
                    .AddGroupingAndFields(projector);

                var result = projector.Merge(helper, query);

                Assert.NotNull(result);

                // A fresh projector is built for the second query instead of reusing the one
                // already merged.
                projector = EntityProjector<AuthenticationModel>.CreateFromModel();

                // Without the `Accounts` join, the `AccountField` properties have no joined table
                // to read from; `Merge` must still return non-null.
                query = new Query()
                    .SetTable(AuthorizationFields.Table)
                    .AddJoin(AuthorizationFields.Relation.AccountAuthorization)
                    .AddGroupingAndFields(projector);

                result = projector.Merge(helper, query);

                Assert.NotNull(result);
            }
        }

        [Fact]
        public void WithoutDeclaredFieldRegisteredFunctionTest()
        {
            using (var helper = EntityHelper.Create())
            {
                // The saves below run inside the transaction opened here.
                helper.Transaction();

                var authentication1 = new AuthorizationEntity()
                {
                    Label = "auth 1"
                };

                // A successful save must report `OK`, and the saved entity's `Id` is then used as
                // a foreign key below.
                Assert.True(helper.Save(authentication1).OK);

                var authentication2 = new AuthorizationEntity()
                {
                    Label = "auth 2"
                };

                Assert.True(helper.Save(authentication2).OK);

                var account = new AccountEntity()
                {
                    Name = "account 1",
                    DateCreated = DateTime.Now
                };

                Assert.True(helper.Save(account).OK);

                // Only `authentication1` is linked to the account; `authentication2` stays
                // unlinked.
                var account_auth_1 = new AccountAuthorizationEntity()
                {
                    FkAcccount = account.Id,
                    FkAuthentication = authentication1.Id,
                    DateCreated = DateTime.Now,
                    DateModified = DateTime.Now
                };

                Assert.True(helper.Save(account_auth_1).OK);

                // Counts the calls of both registered functions together.
                var counter = 0;

                // `Add` registers a function for a property path that has no field attribute. The
                // `[0]` only steps into the list's element type within the expression.
                var projector = EntityProjector<AuthenticationModel>.CreateFromModel()
                    .Add(m => m.Account![0].Moment!.DateCreated, (model, values) =>
                    {
                        counter++;
                        return default(DateTime);
                    })
                    .Add(m => m.Account![0].Moment!.SomeTypeIndicator, (model, values) =>
                    {
                        counter++;
                        return typeof(DateTime);
                    });

                var query = new Query()
                    .SetTable(AuthorizationFields.Table)
                    .AddJoin(AuthorizationFields.Relation.AccountAuthorization)
                    .AddJoin(AccountAuthorizationFields.Relation.Accounts)
                    .AddCondition(AccountFields.Id == account.Id)
                    .AddGroupingAndFields(projector);

                var results = projector.Merge(helper, query);

                Assert.NotEmpty(results);

                // With one merged row and two registered functions each called once, `counter`
                // reaches 2, which passes `> 1`.
                Assert.True(counter > 1);

                // `DateCreated` is non-null because its function returns `default(DateTime)`
                // rather than null.
                var dateCreated = results.FirstOrDefault()?.Account?.FirstOrDefault()?.Moment?.DateCreated;

                Assert.NotNull(dateCreated);

                var type = results.FirstOrDefault()?.Account?.FirstOrDefault()?.Moment?.SomeTypeIndicator;

                Assert.NotNull(type);
            }
        }

        public class AuthenticationModel
        {
            [EntityProjector(true)]
            [AuthenticationField(AuthorizationFieldIndex.Id)]
            public uint? Id { get; set; }

            [AuthenticationField(AuthorizationFieldIndex.Label)]
            public string? Label { get; set; }

            [EntityProjector]
            public List<AuthenticationAccountModel>? Account { get; set; }

            public class AuthenticationAccountModel
            {
                [EntityProjector]
                [AccountField(AccountFieldIndex.Id)]
                public uint? FkAccount { get; set; }

                [AccountField(AccountFieldIndex.Name)]
                public string? Name { get; set; }

                /// <summary>
                /// `Moment` has no field attribute, so its properties are filled only by functions
                /// registered with `Add`.
                /// </summary>
                public MomentModel? Moment { get; set; }

                public class MomentModel
                {
                    public DateTime? DateCreated { get; set; }
                    public Type? SomeTypeIndicator { get; set; }
                }
            }
        }
    }
}
