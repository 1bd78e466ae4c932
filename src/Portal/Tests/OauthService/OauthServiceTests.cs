/*
 * Tests of the OAuth endpoints through the test host. One builds an entity projector for the
 * simple account model. The other creates an app and an account through the test controller, then
 * sends authorize requests with a wrong password until the account locks out, and checks the
 * lockout error. Emails carry a timestamp so that repeated runs create new accounts.
 */
using JWT;
using JWT.Serializers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.OAuthServices;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Entities;
using QuaraNo.Orm.Entities;
using Xunit;
using QuaraNo.Common.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms.Portal.Tests.OauthService
{
    public class OauthServiceTests : IClassFixture<PortalTestHostContext>
    {
        #region Fields
        private UnitTestWebHost<PortalTestStartup> _host;
        #endregion
        #region Constructors
        public OauthServiceTests(PortalTestHostContext fixture)
        {
            _host = fixture;
        }
        #endregion

        #region Public methods

        [Fact]
        public void CreateFromModelTest()
        {
            using (_host.CreateNewScope())
            {
                // Passes if a projector can be created from the model type alone, inside a host
                // scope.
                var entityProjector = EntityProjector<SimpleAccountModel>.CreateFromModel();
                Assert.NotNull(entityProjector);

            }
        }

        [Fact]
        public void LockedOutTest()
        {
            // GetResponse returns a tuple in which Item1 is the status code and Item2 is the
            // response body.
            var response = _host.GetResponse("/ApiTest/CreateApp");
            Assert.Equal(System.Net.HttpStatusCode.OK, response.Item1);

            var app = JsonConvert.DeserializeObject<OAuthClientAppModel>(response.Item2);
            Assert.NotNull(app);

            using var domainScope = _host.CreateNewScope();
            // Domains come from the cached domain collection. The account gets the first domain's
            // id, or null when there is none.
            List<DomainEntity> domains = domainScope.ServiceProvider.GetService<EntityCollectionCache<DomainEntity>>().Collection;
            Assert.NotNull(domains);

            // Create account
            var accountModel = new SimpleAccountModel()
            {
                Name = "Test account",
                Email = $"a{DateTime.Now.ToTimestamp()}@mail.example",
                IsActive = true,
                Origin = eAccountOrigin.Admin,
                Domains = new List<CmsAccountDomain>()
                        {
                            new CmsAccountDomain() { FkDomain = domains.FirstOrDefault()?.Id }
                        }
            };

            var result = _host.Post("/ApiTest/CreateAccount", accountModel);
            Assert.Equal(System.Net.HttpStatusCode.OK, result.Status);

            var account = JsonConvert.DeserializeObject<SimpleAccountModel>(result.Content);
            Assert.NotNull(account);

            var authorizeModel = new AuthorizeModel()
            {
                username = accountModel.Email,
                password = "some false password",
                scope = DebugOAuthService.Scopes.SignIn,
                client_id = app.ClientId,
                redirect_uri = "http://localhost/no-end-point",
                response_type = "code"
            };

            using (var scope = _host.CreateNewScope())
            {
                CmsSettingsHelper cmsSettingsHelper = scope.ServiceProvider.GetService<CmsSettingsHelper>();
                // The loop runs LoginFailedThreshold plus one times, because i starts at 0 and the
                // bound is inclusive. With a threshold of 3 that is four failed attempts, each
                // answered with Unauthorized.
                for (int i = 0;i <= cmsSettingsHelper.LoginFailedThreshold; i++)
                {
                    var authorizeResult = _host.Post("/ApiTest/AuthorizeCli", authorizeModel);
                    Assert.Equal(System.Net.HttpStatusCode.Unauthorized, authorizeResult.Status);
                }

                // The next attempt is still answered with Unauthorized, but its body must now name
                // the lockout.
                var finalAuthorizeResult = _host.Post("/ApiTest/AuthorizeCli", authorizeModel);
                var finalObj = JsonConvert.DeserializeObject<VerboseResponseResult>(finalAuthorizeResult.Content);
                Assert.Equal(System.Net.HttpStatusCode.Unauthorized, finalAuthorizeResult.Status);
                Assert.Equal("Account locked out", finalObj.Error);
            }
        }
        #endregion
    }
}
