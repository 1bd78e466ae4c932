/*
 * Runs a sign-in and session-expiry sequence against the test host with a single
 * HttpWebHostClient. The client first posts to TestSession without signing in and gets 401. It
 * then signs in using a request token and gets 200 from the same action. The ExpireSession
 * endpoint backdates the session row, after which two more posts each get 419. The extension
 * methods hold the token, sign-in and expiry calls, and SessionStatusTestController supplies the
 * endpoints they reach.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Net;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Testing.Host;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Sessions
{
    public class SessionStatusTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public SessionStatusTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void SessionExpireTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            {
                var serviceProvider = serviceScope.ServiceProvider;
                var urlHelper = serviceProvider.GetService<IUrlHelper>();

                // TestSession is the only action in the controller that requires authorization, so
                // its status shows the session state.
                string url = urlHelper.Action<SessionStatusTestController>(c => c.TestSession());

                var client = new HttpWebHostClient()
                {
                    webhost = _webhost,
                    FollowRedirects = true
                };

                var result = client.PostAjax(url);
                // No sign-in has happened yet, so the protected action answers 401.
                Assert.Equal(HttpStatusCode.Unauthorized, result.Status);

                bool signInResult = client.SignIn(serviceProvider, PortalTestStartup.AdminAccount.Email, PortalTestStartup.AdminAccount.Password);

                Assert.True(signInResult);

                var loggedinResult = client.PostAjax(url);
                Assert.Equal(HttpStatusCode.OK, loggedinResult?.Status);

                string requestToken = client.RequestValidatorToken(serviceProvider);
                // The session established by SignIn must already be signed in, or the endpoint
                // throws InvalidSessionException and the 200 assert fails.
                Assert.True(client.ExpireSession(serviceProvider));

                var sessionExpiredResult = client.PostAjax(url);
                Assert.NotNull(sessionExpiredResult);
                Assert.Equal(419, (int)sessionExpiredResult.Status);

                // The second post checks that the first 419 does not reset the expired session
                // into a fresh one that passes.
                sessionExpiredResult = client.PostAjax(url);
                Assert.NotNull(sessionExpiredResult);
                Assert.Equal(419, (int)sessionExpiredResult.Status);
            }
        }
    }


    public static class HttpWebHostClientExtensions
    {
        /// <summary>
        /// GETs the RequestValidator endpoint, asserts 200 and returns the response body as the
        /// token string.
        /// </summary>
        public static string RequestValidatorToken(this HttpWebHostClient webHostClient, IServiceProvider services)
        {
            var urlHelper = services.GetService<IUrlHelper>();

            string url = urlHelper.Action<SessionStatusTestController>(c => c.RequestValidator());

            var response = webHostClient.Get(url);

            Assert.Equal(HttpStatusCode.OK, response.Status);

            return response.Data;
        }

        /// <summary>
        /// Returns true or throws. Every failure surfaces as an xUnit assert exception, so callers
        /// never see false.
        /// </summary>
        public static bool SignIn(this HttpWebHostClient webHostClient, IServiceProvider services, string email, string password)
        {
            var urlHelper = services.GetService<IUrlHelper>();
            var settings = services.GetService<CmsSettingsHelper>();

            // Both validations are asserted off before any request is sent, so a wrong
            // configuration fails here with a readable message.
            Assert.False(settings?.RefererValidation, "Referer validation should be disabled. Set cms.referer_validation to false in appsettings.");
            Assert.False(settings?.AjaxHeaderValidation, "Ajax header validation should be disabled. Set cms.ajax_header_validation to false in appsettings.");

            string requestValidationToken = RequestValidatorToken(webHostClient, services);

            Assert.NotEmpty(requestValidationToken);

            var signInPost = new SignInModel()
            {
                Email = email,
                Password = password
            };

            string url = urlHelper.Action<LoginController>(c => c.SignInAccount(null));

            // The token travels as a "request-token" header alongside the SignInModel body.
            var signinResult = webHostClient.PostAjax(url, null, signInPost, new Dictionary<string, string>()
            {
                { "request-token",  requestValidationToken }
            });

            Assert.Equal(HttpStatusCode.OK, signinResult.Status);

            return true;
        }

        /// <summary>
        /// Like SignIn, this returns true or throws on a non-200 answer.
        /// </summary>
        public static bool ExpireSession(this HttpWebHostClient webHostClient, IServiceProvider services)
        {
            var urlHelper = services.GetService<IUrlHelper>();

            string url = urlHelper.Action<SessionStatusTestController>(c => c.ExpireSession());

            var response = webHostClient.Get(url);

            Assert.Equal(HttpStatusCode.OK, response.Status);

            return true;
        }
    }


    /// <summary>
    /// The class-level false lets anonymous clients reach the token and expiry endpoints;
    /// TestSession overrides it with true.
    /// </summary>
    [AuthorizationRequired(false)]
    public class SessionStatusTestController : Controllers.CmsControllerBase
    {
        public SessionStatusTestController(CmsRequestContext requestContext) : base(requestContext)
        {
        }

        public IActionResult RequestValidator()
        {
            return Ok(RequestContext.SessionRequestValidator());
        }

        public IActionResult ExpireSession()
        {
            // The domain's CookiePersistentTimeout takes precedence, and the settings
            // SessionTimeout is the fallback. The result is used as seconds below.
            var sessionTimeout = RequestContext.Domain.CookiePersistentTimeout ?? RequestContext.Settings().SessionTimeout;

            var session = RequestContext.Session;

            // Only a present, signed-in session can be expired; each other state throws.
            if (session.HasSession() == false)
            {
                throw new Session.InvalidSessionException();
            }

            if (session.Status != eSessionState.SignedIn)
            {
                throw new Session.InvalidSessionException();
            }

            if (sessionTimeout == null)
            {
                throw new Exception("SessionTimeout not set");
            }

            using (var entityHelper = Orm.Entities.EntityHelper.Create())
            {
                // DateModified is moved to (timeout + 10) seconds in the past on the row whose Id
                // matches the current session. For example, a timeout of 1200 puts it 1210 seconds
                // back, 10 seconds beyond the limit.
                entityHelper.UpdateDirect<QuaraNo.Cms.Entities.SessionEntity>(new QuaraNo.Cms.Entities.SessionEntity()
                {
                    DateModified = DateTime.Now.AddSeconds((sessionTimeout.Value + 10) * -1)
                }, QuaraNo.Cms.Entities.SessionFields.Id == session.SessionId);

                return Ok();
            }
        }

        [AuthorizationRequired(true)]
        public IActionResult TestSession()
        {
            return Ok();
        }
    }
}
