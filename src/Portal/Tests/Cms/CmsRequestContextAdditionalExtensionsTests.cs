/*
 * Exercises the CMS request-context extension methods against a test web host. It covers
 * role-to-authorization lookups, tree versus exact authorization checks, admin detection,
 * role-collection checks and the Contains helper over role lists, along with account and session
 * presence, the service and cache accessors, and scope creation. Most tests open a fresh service
 * scope and an entity helper, then take shared data from CreateAuthorizationAndAccounts and build
 * a local request context for one account before asserting. That data sits in static fields behind
 * a lock, so whichever test calls it first inserts it and later calls reuse the same domain, the
 * authorization chain admin → middle → access, and the admin and user accounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Cms.Authentication;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Extensions.RequestContext;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Account;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Cms
{
    /// <summary>
    /// Implementing IClassFixture makes xUnit create one PortalTestHostContext for the whole class
    /// and pass that same instance to each per-test constructor call.
    /// </summary>
    public class CmsRequestContextAdditionalExtensionsTests : IClassFixture<PortalTestHostContext>
    {
        /// <summary>
        /// Instance field, but it always holds the shared class fixture, so every test resolves
        /// scopes from the same host.
        /// </summary>
        UnitTestWebHost<PortalTestStartup> _webhost;
        /// <summary>
        /// Static so the one lock covers every test instance; it guards the check-then-build
        /// sequence in CreateAuthorizationAndAccounts.
        /// </summary>
        static readonly object _fixtureLock = new object();
        /// <summary>
        /// Static cache of the fixture rows; _domain being non-null is the only signal that the
        /// build already ran.
        /// </summary>
        static DomainEntity? _domain;
        static DomainDnsEntity? _dns;
        static AuthorizationEntity? _adminAuthorizationEntity;
        static AuthorizationEntity? _middleAuthorizationEntity;
        static AuthorizationEntity? _accessAuthorizationEntity;
        static AccountEntity? _adminEntity;
        static AccountEntity? _userEntity;

        public CmsRequestContextAdditionalExtensionsTests(PortalTestHostContext fixture)
        {
            // Stored as UnitTestWebHost<PortalTestStartup>, so the fixture type must be assignable
            // to it for this to compile.
            _webhost = fixture;
        }


        [Fact]
        public void GetRoleAuthorizationIdsTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    var tuple = CreateAuthorizationAndAccounts(entityHelper);
                    var account = serviceScope.ServiceProvider.GetService<CmsAccountHelper>().GetAccount(tuple.admin);

                    Assert.NotNull(account);

                    using (var context = serviceScope.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, account))
                    {
                        // The fixture links role 1 to the admin authorization only, so exactly one
                        // id is expected here.
                        var res = context.GetRoleAuthorizationIds(tuple.Domain, (CmsAuthorizationRoles)1);
                        Assert.True(res is not null && res.Count() == 1);

                        // Role 7 is linked to both the middle and the access authorizations,
                        // giving two ids.
                        res = context.GetRoleAuthorizationIds(tuple.Domain, (CmsAuthorizationRoles)7);
                        Assert.True(res is not null && res.Count() == 2);
                    }
                }
            }
        }

        [Fact]
        public void AuthorizeTreeAndExactMatch()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    var tuple = CreateAuthorizationAndAccounts(entityHelper);
                    var account = serviceScope.ServiceProvider.GetService<CmsAccountHelper>().GetAccount(tuple.admin);

                    Assert.NotNull(account);
                    using (var context = serviceScope.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, account))
                    {
                        // Admin is granted only the admin authorization directly, and admin is the
                        // parent of middle in the relation rows. So with false the check passes
                        // through the tree, while with true (exact match) it fails.
                        Assert.True(context.IsAuthorized(_middleAuthorizationEntity.Label, false));
                        Assert.False(context.IsAuthorized(_middleAuthorizationEntity.Label, true));

                    }
                }
            }
        }

        [Fact]
        public void IsAdminTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    // This outer context is disposed at the end and only serves as the source of
                    // Stack for the two per-account contexts below.
                    using (var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>())
                    {
                        Assert.NotNull(context);
                        var tuple = CreateAuthorizationAndAccounts(entityHelper);

                        var account = serviceScope.ServiceProvider.GetService<CmsAccountHelper>().GetAccount(tuple.admin);
                        Assert.NotNull(account);

                        // The admin account holds the admin authorization, which sits at the top
                        // of the fixture chain.
                        using (var adminContext = context.Stack.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, account))
                        {
                            Assert.True(adminContext.IsAdmin());
                        }
                        // The user account is granted only the access authorization at the bottom
                        // of the chain, so IsAdmin must be false.
                        account = serviceScope.ServiceProvider.GetService<CmsAccountHelper>().GetAccount(tuple.user);
                        Assert.NotNull(account);

                        using (var userContext = context.Stack.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, account))
                        {
                            Assert.False(userContext.IsAdmin());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the shared fixture data once per test class (xUnit makes an instance per test) and
        /// caches it in the static fields. Later calls return the cached tuple without touching the
        /// database. It requires at least one existing domain with a DNS row.
        /// </summary>
        protected (DomainEntity Domain, DomainDnsEntity DomainDns, AuthorizationEntity AdminAuthorization, AccountEntity admin, AccountEntity user) CreateAuthorizationAndAccounts(QuaraNo.Orm.Entities.EntityHelper entityHelper)
        {
            // Holding the lock makes the null check and the inserts one step, so two concurrent
            // callers cannot both see _domain as null and insert duplicate rows.
            lock (_fixtureLock)
            {
                // Only _domain marks the build as done. It is assigned near the start, so if a
                // later save assertion throws, later calls skip the build and return whatever
                // fields were already set.
                if (_domain is null)
                {
                    var ll = entityHelper.FetchCollection<DomainEntity>();

                    Assert.NotNull(ll);
                    Assert.NotEmpty(ll);
                    // Takes the first domain in whatever order FetchCollection returns; the
                    // assertions above make an empty table fail the test.
                    _domain = ll.FirstOrDefault();
                    // Loads the DNS row whose foreign key matches the chosen domain; the predicate
                    // is built from the generated field object.
                    _dns = entityHelper.FetchEntity<DomainDnsEntity>(DomainDnsFields.FkDomain == _domain.Id);

                    Assert.NotNull(_domain);
                    Assert.NotNull(_dns);


                    // Declared once and reassigned for each role link and relation row below.
                    DomainAuthorizationRolesEntity domainAuthorizationRolesEntity = null;
                    AuthorizationRelationEntity authorizationRelationEntity = null;

                    // Root of the chain; every authorization here is a Route type on the chosen
                    // domain, stamped with local time.
                    _adminAuthorizationEntity = new AuthorizationEntity()
                    {
                        Label = "This account is an admin",
                        FkDomain = _domain.Id,
                        AuthorizationType = AuthorizationType.Route,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };
                    Assert.True(entityHelper.Save(_adminAuthorizationEntity).OK);
                    // Uses the Id read after the save above, so the authorization must be saved
                    // before its role link is built.
                    domainAuthorizationRolesEntity = new DomainAuthorizationRolesEntity()
                    {
                        FkDomain = _domain.Id,
                        FkAuthorization = _adminAuthorizationEntity.Id,
                        FkRole = 1,
                    };

                    Assert.True(entityHelper.Save(domainAuthorizationRolesEntity).OK);

                    _middleAuthorizationEntity = new AuthorizationEntity()
                    {
                        Label = "Lesser then admin auth",
                        FkDomain = _domain.Id,
                        AuthorizationType = AuthorizationType.Route,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };
                    Assert.True(entityHelper.Save(_middleAuthorizationEntity).OK);

                    // Role 7 for middle; together with the access link below this yields the two
                    // ids checked in GetRoleAuthorizationIdsTest.
                    domainAuthorizationRolesEntity = new DomainAuthorizationRolesEntity()
                    {
                        FkDomain = _domain.Id,
                        FkAuthorization = _middleAuthorizationEntity.Id,
                        FkRole = 7
                    };

                    Assert.True(entityHelper.Save(domainAuthorizationRolesEntity).OK);


                    // The admin → middle edge is what lets the admin pass the non-exact
                    // IsAuthorized check on middle's label.
                    authorizationRelationEntity = new AuthorizationRelationEntity()
                    {
                        FkAuthParent = _adminAuthorizationEntity.Id,
                        FkAuthChild = _middleAuthorizationEntity.Id,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };

                    Assert.True(entityHelper.Save(authorizationRelationEntity).OK);


                    // Bottom of the chain and the only authorization the user account is granted.
                    _accessAuthorizationEntity = new AuthorizationEntity()
                    {
                        Label = "This account is has cms access",
                        FkDomain = _domain.Id,
                        AuthorizationType = AuthorizationType.Route,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };
                    Assert.True(entityHelper.Save(_accessAuthorizationEntity).OK);

                    domainAuthorizationRolesEntity = new DomainAuthorizationRolesEntity()
                    {
                        FkDomain = _domain.Id,
                        FkAuthorization = _accessAuthorizationEntity.Id,
                        FkRole = 7
                    };

                    Assert.True(entityHelper.Save(domainAuthorizationRolesEntity).OK);

                    // The middle → access edge completes the chain, so from admin both role-7
                    // authorizations are reachable.
                    authorizationRelationEntity = new AuthorizationRelationEntity()
                    {
                        FkAuthParent = _middleAuthorizationEntity.Id,
                        FkAuthChild = _accessAuthorizationEntity.Id,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };

                    Assert.True(entityHelper.Save(authorizationRelationEntity).OK);


                    // The assignment inside the call stores the new account in the static field
                    // and saves it in one expression; its Id is used by the rows that follow.
                    Assert.True(entityHelper.Save(_adminEntity = new AccountEntity()
                    {
                        Name = "I am an admin",
                        IsActive = true
                    }).OK);
                    // Links the account to the chosen domain, alongside its authorization grant.
                    Assert.True(entityHelper.Save(new AccountDomainEntity()
                    {
                        FkAccount = _adminEntity.Id,
                        FkDomain = _domain.Id
                    }).OK);

                    // Grants the admin account only the root authorization directly; anything
                    // below it is reached through the relation rows.
                    var accountAuthorizationEntity = new AccountAuthorizationEntity()
                    {
                        FkAcccount = _adminEntity.Id,
                        FkAuthentication = _adminAuthorizationEntity.Id,
                        DateCreated = DateTime.Now,
                        DateModified = DateTime.Now
                    };
                    Assert.True(entityHelper.Save(accountAuthorizationEntity).OK);

                    Assert.True(entityHelper.Save(_userEntity = new AccountEntity()
                    {
                        Name = "I am a user",
                        IsActive = true
                    }).OK);

                    Assert.True(entityHelper.Save(new AccountDomainEntity()
                    {
                        FkAccount = _userEntity.Id,
                        FkDomain = _domain.Id
                    }).OK);

                    // The user's grant sets no creation or modification dates, unlike the admin
                    // grant.
                    accountAuthorizationEntity = new AccountAuthorizationEntity()
                    {
                        FkAcccount = _userEntity.Id,
                        FkAuthentication = _accessAuthorizationEntity.Id,
                    };
                    Assert.True(entityHelper.Save(accountAuthorizationEntity).OK);

                }
            }
            // Returned whether or not this call did the build; the tuple names admin and user are
            // the ones the tests read.
            return (_domain, _dns, _adminAuthorizationEntity, _adminEntity, _userEntity);
        }

        [Fact]
        public void IsAuthorizedRoleCollectionTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                    Assert.NotNull(context);
                    var tuple = CreateAuthorizationAndAccounts(entityHelper);

                    // Empties the authorization cache before the per-account contexts are built,
                    // so their checks are not answered from entries cached earlier in the shared
                    // host.
                    context.AuthorizationCache().Clear();
                    // Builds the identifier straight from the entity with AsAccountIdentifier
                    // rather than loading it through CmsAccountHelper.
                    using (var adminContext = context.Stack.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, tuple.admin.AsAccountIdentifier()))
                    {
                        // The admin reaches role 7 through the chain and role 1 directly, so this
                        // list passes.
                        Assert.True(adminContext.IsAuthorized(new List<CmsAuthorizationRoles>()
                        {
                            (CmsAuthorizationRoles)7,
                            (CmsAuthorizationRoles)1,
                        }));

                        // The fixture links no authorization to role 8, so this passing shows that
                        // one matching role in the list is enough.
                        Assert.True(adminContext.IsAuthorized(new List<CmsAuthorizationRoles>()
                        {
                            (CmsAuthorizationRoles)7,
                            (CmsAuthorizationRoles)8,
                        }));

                    }

                    using (var userContext = context.Stack.CreateLocalRequestContext(tuple.Domain, tuple.DomainDns, tuple.user.AsAccountIdentifier()))
                    {
                        // The user's access authorization carries role 7, which satisfies the list
                        // even though 11 is not matched.
                        Assert.True(userContext.IsAuthorized(new List<CmsAuthorizationRoles>()
                        {
                            (CmsAuthorizationRoles)7,
                            (CmsAuthorizationRoles)11,
                        }));

                        // The user reaches no authorization with role 1 or 11, so the check fails.
                        Assert.False(userContext.IsAuthorized(new List<CmsAuthorizationRoles>()
                        {
                            (CmsAuthorizationRoles)1,
                            (CmsAuthorizationRoles)11,
                        }));
                    }

                }
            }
        }


        [Fact]
        public void ContainsTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                Assert.NotNull(context);

                List<int> collectionA = new List<int>()
                {
                    7
                };
                // This resolves to the extension that takes a role list, not
                // List<int>.Contains(int); it compares the int values with the roles' numeric
                // values.
                Assert.True(collectionA.Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)7
                }));

                Assert.False(collectionA.Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)1
                }));

                collectionA = new List<int>()
                {
                    7,
                    13,
                    9,
                };

                // Order does not matter: 13 and 7 are both in the source list.
                Assert.True(collectionA.Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)13,
                    (CmsAuthorizationRoles)7
                }));

                // Neither 1 nor 3 is in {7, 13, 9}, so the result is false.
                Assert.False(collectionA.Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)1,
                    (CmsAuthorizationRoles)3,
                }));

                // An empty source list gives false even for roles that matched earlier.
                Assert.False(new List<int>().Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)13,
                    (CmsAuthorizationRoles)7
                }));

                Assert.False(new List<int>().Contains(new List<CmsAuthorizationRoles>()
                {
                    (CmsAuthorizationRoles)1,
                    (CmsAuthorizationRoles)3,
                }));

                // An empty role list gives false as well, so there is no vacuous match.
                Assert.False(new List<int>().Contains(new List<CmsAuthorizationRoles>()
                {

                }));
                // The cast selects the role-list overload; a null list returns false instead of
                // throwing.
                Assert.False(new List<int>().Contains((List<CmsAuthorizationRoles>)null));
            }
        }

        [Fact]
        public void HasAccountHasSessionTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                    Assert.NotNull(context);

                    var tuple = CreateAuthorizationAndAccounts(entityHelper);

                    // A context resolved straight from the scope, not made with
                    // CreateLocalRequestContext, carries no account or session even after fixture
                    // accounts exist.
                    Assert.False(context.HasAccount());
                    Assert.False(context.HasSession());
                }
            }
        }

        [Fact]
        public void ServicesAndStorageTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                using (var entityHelper = QuaraNo.Orm.Entities.EntityHelper.Create())
                {
                    var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                    Assert.NotNull(context);

                    Assert.NotNull(context.Authorization());
                    Assert.NotNull(context.Culture());
                    Assert.NotNull(context.ApplicationInfo());
                    Assert.NotNull(context.Logging());
                    Assert.NotNull(context.LogCategories());
                    Assert.NotNull(context.Random());
                    Assert.NotNull(context.Settings());
                    Assert.NotNull(context.MaintenanceSettings());
                    Assert.NotNull(context.Mimetypes());
                    Assert.NotNull(context.SiteOwner());
                    Assert.NotNull(context.SiteStructure());
                    Assert.NotNull(context.DomainAuthorizationEntityCache());
                    Assert.NotNull(context.ViewHelper());
                    // The configured maximum request size must be positive, not just present.
                    Assert.True(context.MaxRequestSize() > 0);

                    Assert.NotNull(context.CultureCache());
                    Assert.NotNull(context.DomainCache());
                    Assert.NotNull(context.DomainDnsCache());
                    Assert.NotNull(context.AuthorizationCache());
                    Assert.NotNull(context.EncryptedKey());
                }
            }
        }


        [Fact]
        public void GetServiceExtensionTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                var context = serviceScope.ServiceProvider.GetService<CmsRequestContext>();
                Assert.NotNull(context);


                // Both the Type-based and generic GetService overloads must resolve the MVC URL
                // helper through the context.
                Assert.NotNull(context.GetService(typeof(Microsoft.AspNetCore.Mvc.IUrlHelper)));
                Assert.NotNull(context.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>());

                // CreateScope must return a new scope that is distinct from the one the context
                // came from.
                using (var scope = context.CreateScope())
                {
                    Assert.NotNull(scope);
                    Assert.NotEqual(scope, serviceScope);
                    // The system-account context built from the new scope must be a different
                    // object from the original request context.
                    using (var systemContext = scope.CreateLocalRequestSystemAccountContext())
                    {
                        Assert.NotEqual(systemContext, context);
                    }
                }
            }
        }


    }
}
