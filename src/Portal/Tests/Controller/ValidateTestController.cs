/*
 * Two actions bind an `EmailModel` from the JSON body and share one body. An invalid `ModelState`
 * is copied into the response with `SetError`; otherwise `Succes` is set. The only difference is
 * the `IgnoreModelErrors` attribute on the second action, so comparing their results shows that
 * attribute's effect.
 */
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.Cookies;
using QuaraNo.Cms.Cookies.AcceptCookie;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Validation;

namespace QuaraNo.Cms.Portal.Tests.Controller
{
    public class ValidateTestController : CmsControllerBase
    {
        public ValidateTestController(CmsRequestContext requestContext) : base(requestContext)
        {

        }

        public IActionResult ValidateEmail([FromBody] ControllerModelstateValidationTests.EmailModel model)
        {
            var result = CreateResponse();

            if (!ModelState.IsValid)
            {
                result.SetError(ModelState);
            }
            else
            {
                result.Succes = true;
            }

            return Json(result);
        }

        /// <summary>
        /// `nameof` keeps the ignored key equal to the property name, so renaming `Email` updates
        /// it too.
        /// </summary>
        [IgnoreModelErrors(nameof(ControllerModelstateValidationTests.EmailModel.Email))]
        public IActionResult DontValidateEmail([FromBody] ControllerModelstateValidationTests.EmailModel model)
        {
            var result = CreateResponse();

            if (!ModelState.IsValid)
            {
                result.SetError(ModelState);
            }
            else
            {
                result.Succes = true;
            }

            return Json(result);
        }
    }
}
