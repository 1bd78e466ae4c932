/*
 * Stores the visitor's cookie acceptance for the current request, then reads the cookie settings
 * back from the request context. It returns them as a JSON `CookieSettingsModel` with `Succes`
 * set.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Cookies;
using QuaraNo.Cms.Cookies.AcceptCookie;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class CookieTestController : CmsControllerBase
    {
        public readonly ICmsAcceptCookieService CmsAcceptCookieService;

        public CookieTestController(CmsRequestContext requestContext,
            ICmsAcceptCookieService cmsAcceptCookieService) : base(requestContext)
        {
            CmsAcceptCookieService = cmsAcceptCookieService;
        }

        public JsonResult SetCookieAccepted()
        {
            // Runs before `CookieSettings()` is read, so the values returned below are read after
            // the acceptance has been applied.
            this.SetCookieSettings();

            var responseresult = CreateResponse();

            var cookieSettings = RequestContext.CookieSettings();

            // `Set` is always true here, and `AllowAnalytics` is the inverse of
            // `DisableAnalytics`.
            responseresult.Data = new CookieSettingsModel
            {
                Set = true,
                AllowAnalytics = !cookieSettings.DisableAnalytics,
                AllowSocialMedia = cookieSettings.AllowSocialMedia,
            };

            responseresult.Succes = true;

            return Json(responseresult);
        }
    }
}
