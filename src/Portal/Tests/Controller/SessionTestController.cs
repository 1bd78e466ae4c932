using System;
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Session;
using Xunit;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    /// <summary>
    /// This is a unit test controller for the SessionUpdateAttribute tests.
    /// </summary>
    public class SessionTestController : CmsControllerBase
    {
        #region Constructors

        /// <summary>
        /// The request context is passed to the base class, which exposes it as RequestContext for
        /// the session calls below.
        /// </summary>
        public SessionTestController(CmsRequestContext requestContext)
            :base(requestContext)

        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A call without a session
        /// </summary>
        /// <returns></returns>
        public IActionResult CallWithoutSession()
        {
            return new EmptyResult();
        }

        /// <summary>
        /// Call with session update
        /// </summary>
        /// <returns></returns>
        [SessionUpdate]
        public IActionResult ActionWithSessionUpdate()
        {
            return new EmptyResult();
        }

        /// <summary>
        /// Set the session
        /// </summary>
        /// <returns></returns>
        public IActionResult SetSession()
        {
            //If you don't have a session, create one
            if (!this.RequestContext.Session.HasSession())
            {
                this.RequestContext.Session.SetSession();
            }
            return new EmptyResult();
        }


        /// <summary>
        /// Check for session
        /// </summary>
        /// <returns></returns>
        public IActionResult HasSession()
        {
            return this.Json(new
            {
                Id = this.RequestContext.Session.HasSession()
            });
        }

        /// <summary>
        /// Check for session without a session first
        /// </summary>
        /// <returns></returns>
        [AuthorizationRequired]
        public IActionResult HasSessionNotAuthorized()
        {
            return this.Json(new
            {
                Id = this.RequestContext.Session.HasSession()
            });
        }

        /// <summary>
        /// Check for session without a session first
        /// </summary>
        /// <returns></returns>
        [AuthorizationRequired]
        public JsonResult HasSessionNotAuthorizedJsonResult()
        {
            return this.Json(new
            {
                Id = this.RequestContext.Session.HasSession()
            });
        }
        

        /// <summary>
        /// Sets a session and then throws a not authorized exception
        /// </summary>
        /// <returns></returns>
        public IActionResult SetSessionBeforeException()
        {
            // The session is set before the throw so tests can see whether it survives the
            // exception.
            this.RequestContext.Session.SetSession();
            throw new NotAuthorizedException();
        }

        /// <summary>
        /// Call with a parameter
        /// </summary>
        /// <returns></returns>
        public IActionResult WithParameter(string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets a value in the session and reads it back
        /// </summary>
        /// <returns></returns>
        public JsonResult SetSessionKeyValue()
        {
            //First add the session
            this.RequestContext.Session.SetSession();

            string testValue = this.RequestContext.Session.Pull("my_key");

            // A fresh session must not contain the key yet, otherwise the read-back below proves
            // nothing.
            Assert.Null(testValue);

            string expectedValue = "test";
            this.RequestContext.Session.Push("my_key", expectedValue);

            // The value is read back in the same request, so this checks the session store without
            // a round trip.
            Assert.Equal(expectedValue, this.RequestContext.Session.Pull("my_key"));


            // The asserts above throw on failure, so reaching here means the session read and
            // write worked.
            var response = this.CreateResponse();
            response.Succes = true;
            return this.Json(response);
        }

        #endregion
    }
}
