/*
 * Checks that request-token validation guards two UnitTestHelperController actions. A token is
 * fetched from GetSessionRequestToken. TestRequestToken is called without and then with the token
 * in the "request-token" header, expecting 400 and then 200. TestRequestTokenModel is called with
 * an empty SessionRequestModel, without and then with the header, expecting the same pair. The
 * URLs come from the scope's IUrlHelper.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using QuaraNo.Cms.Testing.Host;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class SessionRequestValidation : IClassFixture<PortalTestHostContext>
    {
        private UnitTestWebHost<PortalTestStartup> _webhost;

        public SessionRequestValidation(PortalTestHostContext fixture)
        {
            _webhost = fixture;
        }

        [Xunit.Fact]
        public void HeaderTest()
        {
            using (var scope = _webhost.CreateNewScope())
            {
                // The logger only records which call is about to be made, so a failed run shows
                // which step broke.
                var logger = scope.ServiceProvider.GetService<Microsoft.Extensions.Logging.ILogger<SessionRequestValidation>>();
                    
                //Get a token from the server
                var result = _webhost.GetResponse("/UnitTestHelper/GetSessionRequestToken");

                //request should be succesfull
                Assert.Equal(System.Net.HttpStatusCode.OK, result.Item1);
                // The reply body is JSON wrapped in VerboseResponseResult, and its Data holds the
                // token.
                var tokenObject = Newtonsoft.Json.JsonConvert.DeserializeObject<QuaraNo.Cms.Controllers.VerboseResponseResult<string>>(result.Item2);
                Assert.NotNull(tokenObject);
                Assert.NotNull(tokenObject.Data);
                string requestToken = tokenObject.Data;

                // The url request without session support
                var url = scope.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>().Action<UnitTestHelperController>(c => c.TestRequestToken());
                // The url request WITH session support
                var urlWith = scope.ServiceProvider.GetService<Microsoft.AspNetCore.Mvc.IUrlHelper>().Action<UnitTestHelperController>(c => c.TestRequestTokenModel(null));

                // REQUEST VALIDATION WITH REQUEST HEADER
                // Request token should be required

                logger.LogInformation($"Calling {url}, should result in badRequest");
                // With no token, the action must reject the call with 400.
                result = _webhost.GetResponse(url);
                Assert.Equal(System.Net.HttpStatusCode.BadRequest, result.Item1);

                logger.LogInformation($"Calling {url} with token in header, should result in OK");
                //Provide the token with the request
                result = _webhost.GetResponse(url, (request) => { request.Headers.Add("request-token", requestToken); });
                //Token is valid, should result in OK
                Assert.Equal(System.Net.HttpStatusCode.OK, result.Item1);


                // REQUEST VALIDATION WITH REQUEST BODY
                // Request token should be required
                logger.LogInformation($"Calling {urlWith} with empty model, should result in BadRequest");
                var model = new QuaraNo.Cms.Models.SessionRequestModel();
                // This overload sends the model with the request. An empty model carries no token,
                // so the call must fail.
                result = _webhost.GetResponse(urlWith, model);
                Assert.Equal(System.Net.HttpStatusCode.BadRequest, result.Item1);

                // Provide the token with the request
                logger.LogInformation($"Calling {urlWith} with empty model and token in header, should result in OK");
                // A fresh model is used, so the only difference from the failing call is the
                // header.
                model = new QuaraNo.Cms.Models.SessionRequestModel();
                // The header token is accepted even though the model is empty.
                result = _webhost.GetResponse(urlWith, model, (request) => { request.Headers.Add("request-token", requestToken); });
                Assert.Equal(System.Net.HttpStatusCode.OK, result.Item1);

            }
        }

    }
}
