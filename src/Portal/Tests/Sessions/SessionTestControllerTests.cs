/*
 * Drives the session test actions through an HttpWebHostClient over the fixture host. The test
 * relies on one client carrying its session from call to call, so a session set by one request
 * shows up in the next.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using QuaraNo.Cms.Testing.Host;

namespace QuaraNo.Cms.Portal.Tests.Sessions
{
    /// <summary>
    /// The session actions of <see cref="Controller.SessionTestController"/>: reading and setting a
    /// session, and the actions that need sign-in.
    /// </summary>
    public class SessionTestControllerTests : IClassFixture<PortalTestHostContext>
    {
        private readonly UnitTestWebHost<PortalTestStartup> _webhost;

        public SessionTestControllerTests(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Fact]
        public void HasSessionSetSessionAndNotAuthorizedTest()
        {
            var client = new HttpWebHostClient(_webhost);
            // Before anything is set the client has no session, so the Id flag reads false.
            Assert.False(client.Get<JObject>("/SessionTest/HasSession").Data.Value<bool>("Id"));
            Assert.Equal(HttpStatusCode.OK, client.Get("/SessionTest/SetSession").Status);
            Assert.True(client.Get<JObject>("/SessionTest/HasSession").Data.Value<bool>("Id"));

            // Both actions answer 401 on this client even though it now holds a session, because
            // it has not signed in.
            Assert.Equal(HttpStatusCode.Unauthorized, client.Get("/SessionTest/HasSessionNotAuthorized").Status);
            Assert.Equal(HttpStatusCode.Unauthorized, client.Get("/SessionTest/SetSessionBeforeException").Status);
        }
    }
}
