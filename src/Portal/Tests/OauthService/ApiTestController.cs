/*
 * Test API controller over the debug OAuth service that gives integration tests endpoints to
 * create an OAuth app, create an account with a generated password, and run the command-line
 * authorize flow. Each endpoint answers with JSON. The authorize action only limits the inherited
 * action to POST.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Cms.OAuthServices.Controllers;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests.OauthService
{
    public class ApiTestController : CmsApiControllerBase<DebugOAuthService>
    {
        public readonly CmsAccountHelper CmsAccountHelper;

        public ApiTestController(CmsRequestContext requestContext,
                                 IServiceProvider services,
                                 ICmsActivitiesService cmsActivitiesService,
                                 CmsAccountHelper cmsAccountHelper,
                                 CmsViewHelper viewHelper)
            : base(requestContext, services, cmsActivitiesService)
        {
            CmsAccountHelper = cmsAccountHelper;

            // Points the authorize views at the OAuth layout for requests handled by this
            // controller instance.
            viewHelper.Layout = "~/OAuth/Views/Layout/AuthorizeLayout.cshtml";
        }

        public JsonResult CreateApp()
            => Json(OAuthService.CreateApp("debug app", DebugOAuthService.Scopes.SignIn));

        public JsonResult CreateAccount([FromBody] SimpleAccountModel model)
        {
            CmsAccountModel result = CmsAccountHelper.SaveAccount(RequestContext, model);

            using (EntityHelper entityHelper = EntityHelper.Create())
            {
                // The password is built from a timestamp, and it is set but never returned, so
                // callers cannot sign in with it.
                string password = $"P!w{DateTime.Now.ToTimestamp()}";
                // A false result from SetPassword becomes an exception, so the endpoint never
                // reports success for an account with no password.
                if (!CmsAccountHelper.SetPassword(entityHelper, result, password))
                {
                    throw new Exception("Failed to set password");
                }
            }

            return Json(result);
        }

        [HttpPost]
        public override JsonResult AuthorizeCli(AuthorizeModel authorizeModel)
        {
            return base.AuthorizeCli(authorizeModel);
        }
    }
}
