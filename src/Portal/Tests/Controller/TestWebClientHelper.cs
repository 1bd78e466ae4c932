/*
 * Web client helper whose Client property returns a fresh client for the in-memory test server of
 * Webhost on every read, so requests stay in the process. Webhost must be assigned before Client
 * is read.
 */
using QuaraNo.Cms.Testing.Host;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using JWT;
using System.Net.Http.Headers;
using QuaraNo.Cms.Session;
using QuaraNo.Common;
using QuaraNo.Common.Configuration;
using QuaraNo.Common.Extensions;
using QuaraNo.Common.WebClient;
using QuaraNo.Cms;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class TestWebClientHelper : WebClientHelper
    {
        public TestWebClientHelper(ILogger logger, Uri baseAddress) : base(logger,
            baseAddress)
        {
        }

        public virtual UnitTestWebHost<PortalTestStartup> Webhost { get; set; }

        protected override HttpClient Client
        {
            get
            {
                return Webhost.Host.GetTestServer().CreateClient();
            }
        }
    }
}
