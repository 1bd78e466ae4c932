using System.ComponentModel.DataAnnotations;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Session;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Controllers
{
    /// <summary>
    /// The credentials of a sign-in; the request token may come along in the body.
    /// </summary>
    public class SignInModel : SessionRequestModel
    {
        [Required]
        public string Email { get; set; }

        [Required]
        public string Password { get; set; }
    }

    /// <summary>
    /// Signs accounts in to the request's domain.
    /// </summary>
    public class LoginController : CmsControllerBase
    {
        private readonly AccountPasswordHelper _passwordHelper;

        public LoginController(CmsRequestContext requestContext, AccountPasswordHelper passwordHelper) : base(requestContext)
        {
            _passwordHelper = passwordHelper;
        }

        /// <summary>
        /// The sign-in page; starts a session when there is none.
        /// </summary>
        [HttpGet]
        public IActionResult Login()
        {
            if (!RequestContext.Session.HasSession())
                RequestContext.Session.SetSession();
            return View("~/Portal/Views/Login/Login.cshtml", RequestContext.SessionRequestValidator());
        }

        /// <summary>
        /// Signs the account in: 401 for unknown credentials, an inactive or locked account, or
        /// one not linked to the request's domain. Wrong passwords count towards a lock-out.
        /// </summary>
        [HttpPost]
        [SessionRequestValidator]
        public IActionResult SignInAccount([FromBody] SignInModel model)
        {
            var response = CreateResponse();
            var settings = RequestContext.Settings();
            if (settings.RefererValidation && !(Uri.TryCreate(Request.Headers.Referer.ToString(), UriKind.Absolute, out var referer)
                                                 && string.Equals(referer.Host, Request.Host.Host, StringComparison.OrdinalIgnoreCase)))
            {
                response.SetError("The referer is not this site");
                return BadRequest(response);
            }
            if (settings.AjaxHeaderValidation && Request.Headers.XRequestedWith != "XMLHttpRequest")
            {
                response.SetError("Not an ajax request");
                return BadRequest(response);
            }
            if (model == null || !ModelState.IsValid)
            {
                response.SetError(ModelState);
                return BadRequest(response);
            }

            using var entityHelper = EntityHelper.Create();
            var account = _passwordHelper.Authenticate(entityHelper, model.Email, model.Password, settings.LoginFailedThreshold, out var error);
            if (account == null)
                return Refuse(response, error);
            if (entityHelper.Count<AccountDomainEntity>(AccountDomainFields.FkAccount == account.Id & AccountDomainFields.FkDomain == RequestContext.Domain?.Id) == 0)
                return Refuse(response, AccountPasswordHelper.InvalidCredentials);

            RequestContext.Session.SignIn(account);
            response.Succes = true;
            return Json(response);
        }

        private IActionResult Refuse(VerboseResponseResult response, string error)
        {
            response.SetError(error);
            return StatusCode((int)HttpStatusCode.Unauthorized, response);
        }
    }
}
