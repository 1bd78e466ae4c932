/*
 * Checks that a URL helper from a local request context builds a root-relative link to the session
 * key action that the test host answers with 200. It also checks that multiplying a null uint?
 * stays null. The class fixture gives all tests in the class one shared host.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq.Expressions;
using System.Net;
using QuaraNo.Cms.Portal.Tests.Controller;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Testing.Host;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Sessions
{
    public class SessionKeysTests : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public SessionKeysTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        public class SomeModel
        {
            public uint? Id { get; set; }
        }

        [Fact]
        public void CreateSessionAndSessionValueTest()
        {
            using (var serviceScope = _webhost.CreateNewScope())
            using (var requestContext = serviceScope.CreateLocalRequestContext())
            {
                var urlHelper = requestContext.UrlHelper();

                // The lambda only names the action; it is not called, and the helper turns it into
                // a path.
                var url = urlHelper.Action<SessionTestController>(c => c.SetSessionKeyValue());

                Assert.NotNull(url);
                Assert.StartsWith("/", url);

                // Item1 of the returned tuple holds the HTTP status code.
                var result = _webhost.GetResponse(url);

                Assert.Equal(HttpStatusCode.OK, result.Item1);
            }
        }

        [Fact]
        public void ExpirationCalcutationTest()
        {
            uint? expire = null;

            // Lifted arithmetic on a null uint? gives null rather than throwing.
            Assert.Null(expire * (60 * 60 * 24));

            expire = 1;

            // With expire = 1 the product is 86400, so the result is no longer null.
            Assert.NotNull(expire * (60 * 60 * 24));
        }
    }
}
