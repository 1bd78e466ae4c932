/*
 * Test controller that hands out session request tokens and offers endpoints guarded by
 * SessionRequestValidator. Tests can fetch a token and then check that guarded requests get
 * through.
 */
using QuaraNo.Cms.Portal.Controllers;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Session;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class UnitTestHelperController : CmsControllerBase
    {
        public UnitTestHelperController(CmsRequestContext requestContext) : base(requestContext)
        {
        }


        public IActionResult GetRequestToken()
        {
            var cookies = Request.Cookies;
            // xUnit assertions inside an action throw on failure. A request without the ws cookie
            // or without a session therefore fails instead of returning JSON.
            Assert.True(cookies.ContainsKey("ws"), "No session cookie set");
            Assert.True(this.RequestContext.HasSession());

            var response = CreateResponse<string>();
            response.Data = this.RequestContext.SessionRequestValidator();
            response.Succes = !string.IsNullOrEmpty(response.Data);

            return Json(response);
        }

        /// <summary>
        /// only for unit test. otherwise there is no sense in not authorize the access
        /// </summary>
        /// <returns>tokenResponse</returns>
        [AuthorizationRequired(false)]
        public IActionResult GetSessionRequestToken()
        {
            var response = CreateResponse<string>();
            response.Data = this.RequestContext.SessionRequestValidator();
            // Unlike GetRequestToken, this action counts an empty string as success; only null
            // fails.
            response.Succes = response.Data != null;
            return Json(response);
        }

        /// <summary>
        /// Test token in post without strongly typed Model
        /// </summary>
        [SessionRequestValidator]
        public IActionResult TestRequestToken()
        {
            // The body always reports success, so what a test sees depends on whether the
            // SessionRequestValidator attribute lets the request reach it.
            var response = CreateResponse();
            response.Succes = true;
            return Json(response);
        }

        /// <summary>
        /// Test token in post with parameter
        /// </summary>
        [SessionRequestValidator]
        public IActionResult TestRequestTokenModel([FromBody] SessionRequestModel model)
        {
            // Same check as TestRequestToken, but the request carries a bound SessionRequestModel
            // body that the action does not read.
            var response = CreateResponse();
            response.Succes = true;
            return Json(response);
        }
    }
}
