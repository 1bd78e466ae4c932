/*
 * Exercises portal access and sign-in over HTTP against the shared test host. An anonymous request
 * to /cms/portal must return 401. LoginAccountTest creates an active account with a valid
 * password, loads the login page through one client, fetches a request token, and posts the
 * credentials with that token in the "request-token" header. The first post must fail with 401
 * while the account has no domains. After the account is linked to the first cached domain and
 * saved, the same post with the same token must return 200.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Xunit;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Controllers;
using QuaraNo.Orm.Entities;
using QuaraNo.Cms.Entities;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class LoginControllerTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public LoginControllerTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Xunit.Fact]
        virtual public void UnAuthorizedTest()
        {
            using (IServiceScope scope = _webhost.CreateNewScope())
            {
                TestHostDomainName hostInfo = scope.ServiceProvider.GetService<TestHostDomainName>();

                // The host name comes from the scope's TestHostDomainName, so the request reaches
                // the test domain without any session or credentials.
                var result = _webhost.GetResponse("http://" + hostInfo.DomainName + "/cms/portal");
                Assert.Equal(HttpStatusCode.Unauthorized, result.Item1);
            }

        }

        /// <summary>
        /// Saves an active cms-origin account, writes its Id back through fkAccount, and sets a
        /// password that must first pass the requirement check. It returns the email and plain
        /// password for the sign-in post.
        /// </summary>
        virtual protected SignInModel CreateAccount(EntityHelper entityHelper, CmsRequestContext requestContext, ref uint fkAccount)
        {
            // Get a passwordhelper to test
            var passwordHelper = requestContext.GetService<AccountPasswordHelper>();

            // Get a domainHelper to test
            CmsAccountHelper accountHelper = requestContext.GetService<CmsAccountHelper>();

            CmsAccountModel account = accountHelper.SaveAccount(requestContext, new SimpleAccountModel()
            {
                Name = "TestUserForLoginTest",
                Email = "TestUserForLoginTest@northwind-web.example",
                IsActive = true,
                Origin = eAccountOrigin.cms
            });
            Assert.NotNull(account);
            // Id is nullable, and .Value throws if the saved account came back without one.
            fkAccount = account.Id.Value;


            // Set a password
            string password = "faewrg43@1hg3fve";
            Assert.Equal(PasswordValidation.Success, passwordHelper.ValidatePasswordRequirements(password));
            Assert.True(accountHelper.SetPassword(entityHelper, account, password));

            return new SignInModel()
            {
                Email = account.Email,
                Password = password
            };
        }

        [Fact]
        public void LoginAccountTest()
        {
            using (IServiceScope scope = _webhost.CreateNewScope())
            {
                using (CmsRequestContext requestContext = scope.CreateLocalRequestSystemAccountContext())
                {
                    using (EntityHelper entityHelper = EntityHelper.Create())
                    {
                        CmsAccountHelper accountHelper = requestContext.GetService<CmsAccountHelper>();
                        var urlHelper = requestContext.UrlHelper();

                        HttpWebHostClient client = new HttpWebHostClient(_webhost);
                        // Redirects are followed, so the login page status is that of the final
                        // response.
                        client.FollowRedirects = true;
                        uint fkAccount = 0;
                        var signinModel = CreateAccount(entityHelper, requestContext, ref fkAccount);

                        // Get login page
                        string url = urlHelper.Action<LoginController>(c => c.Login());
                        var result = client.Get(url);
                        Assert.Equal(HttpStatusCode.OK, result.Status);
                        // The login page must hand out a session cookie; the token request and
                        // both posts go through this same client.
                        Assert.NotNull(result.SessionCookie);

                        var account = accountHelper.GetDetails(entityHelper, requestContext, fkAccount);

                        Assert.NotNull(account);
                        // A newly saved account has no domain links, and Domains is null rather
                        // than an empty list.
                        Assert.Null(account.Domains);

                        // Get a requesttoken
                        url = urlHelper.Action<UnitTestHelperController>(c => c.GetRequestToken());
                        var requestTokenResult = client.Get<VerboseResponseResult<string>>(url);
                        Assert.Equal(HttpStatusCode.OK, requestTokenResult.Status);
                        // The outer Data is the response wrapper, and its Data is the token
                        // string.
                        string requestToken = requestTokenResult.Data.Data;
                        Assert.NotNull(requestToken);

                        url = urlHelper.Action<LoginController>(c => c.SignInAccount(null));

                        // The token is sent as a header, and the second argument is the URI the
                        // token was fetched from.
                        var postResult = client.PostAjax(url, requestTokenResult.RequestUri, signinModel, new Dictionary<string, string>()
                            {
                                {"request-token", requestToken}
                        });

                        // The credentials are valid, but the account belongs to no domain yet, so
                        // sign-in is refused.
                        Assert.Equal(HttpStatusCode.Unauthorized, postResult.Status);

                        //Sign the account into the first domain
                        account = accountHelper.GetDetails(entityHelper, requestContext, fkAccount);

                        Assert.NotNull(account);
                        // After this assertion the ?? creates a new list. FkDomain is null if the
                        // domain cache is empty.
                        Assert.Null(account.Domains);
                        (account.Domains ?? (account.Domains = new List<CmsAccountDomain>())).Add(new CmsAccountDomain()
                        {
                            FkDomain = requestContext.DomainCache().FirstOrDefault()?.Id
                        });
                        // The domain link is saved before the second post, and the saved account
                        // replaces the local copy.
                        account = accountHelper.SaveAccount(entityHelper, requestContext, account);
                        Assert.NotNull(account);

                        url = urlHelper.Action<LoginController>(c => c.SignInAccount(null));

                        postResult = client.PostAjax(url, requestTokenResult.RequestUri, signinModel, new Dictionary<string, string>()
                            {
                                {"request-token", requestToken}
                        });

                        // The token and session from the failed attempt still work, so the only
                        // change between the two posts is the domain link.
                        Assert.Equal(HttpStatusCode.OK, postResult.Status);


                    }
                }
            }
        }
    }
}
