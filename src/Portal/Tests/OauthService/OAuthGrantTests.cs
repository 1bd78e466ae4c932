/*
 * Runs an OAuth code grant end to end against the test host. A client app comes from the CreateApp
 * endpoint, and a new account with a password is saved directly through CmsAccountHelper in a
 * local request context. The account's credentials then get a code from AuthorizeCli, and the code
 * is exchanged at Token. The last checks validate the token against its own scope and against
 * another one. The same context supplies both the account helper and DebugOAuthService.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests.OauthService
{
    /// <summary>
    /// The whole grant over HTTP: app, account, code, token, and the token's scope.
    /// </summary>
    public class OAuthGrantTests : IClassFixture<PortalTestHostContext>
    {
        private readonly UnitTestWebHost<PortalTestStartup> _host;

        public OAuthGrantTests(PortalTestHostContext fixture)
        {
            _host = fixture;
        }

        [Fact]
        public void AuthorizeExchangeValidateTest()
        {
            // The app's ClientId is sent to authorize and its ClientSecret to the token exchange.
            var app = JsonConvert.DeserializeObject<OAuthClientAppModel>(_host.GetResponseString("/ApiTest/CreateApp"));
            using var scope = _host.CreateNewScope();
            using var context = scope.CreateLocalRequestSystemAccountContext();
            var accountHelper = context.GetService<CmsAccountHelper>();
            // The address is built from the current timestamp so that repeated runs against the
            // same database do not reuse an address that already exists.
            var account = accountHelper.SaveAccount(context, new SimpleAccountModel { Name = "Grant", Email = $"g{DateTime.Now.ToTimestamp()}@mail.example", IsActive = true });
            // SetPassword returns false when the password breaks the rules; "Grant-pass1" has 11
            // characters, letters and non-letters, so it passes.
            using (var entityHelper = EntityHelper.Create())
                Assert.True(accountHelper.SetPassword(entityHelper, account, "Grant-pass1"));

            var authorize = _host.Post<VerboseResponseResult<string>>("/ApiTest/AuthorizeCli", new AuthorizeModel
            {
                username = account.Email, password = "Grant-pass1", scope = DebugOAuthService.Scopes.SignIn, client_id = app.ClientId, response_type = "code"
            });
            Assert.Equal(HttpStatusCode.OK, authorize.Status);
            // The code is escaped because it goes into a query string.
            var code = Uri.EscapeDataString(authorize.Content.Data);

            // The code goes once, and only with the app's own secret.
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Post($"/ApiTest/Token?code={code}&client_secret=wrong", null).Status);
            var exchange = _host.Post<ExchangeAccessTokenResultModel>($"/ApiTest/Token?code={code}&client_secret={app.ClientSecret}", null);
            Assert.Equal(HttpStatusCode.OK, exchange.Status);
            // Sending the same code a second time, with the right secret, is refused, which shows
            // that a code works only once.
            Assert.Equal(HttpStatusCode.Unauthorized, _host.Post($"/ApiTest/Token?code={code}&client_secret={app.ClientSecret}", null).Status);

            var service = context.GetService<DebugOAuthService>();
            Assert.Equal(OAuthResult.Success, service.ValidateAccessToken(context, exchange.Content.access_token, DebugOAuthService.Scopes.SignIn));
            // A token granted for SignIn is rejected for any other scope, with
            // Error_InvalidClient.
            Assert.Equal(OAuthResult.Error_InvalidClient, service.ValidateAccessToken(context, exchange.Content.access_token, "Other"));
        }
    }
}
