using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Models;

namespace QuaraNo.Cms.Session
{
    /// <summary>
    /// Refreshes the session's time before the action runs.
    /// </summary>
    public class SessionUpdateAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context) =>
            context.HttpContext.RequestServices.GetRequiredService<CmsRequestContext>().Session.Update();
    }

    /// <summary>
    /// The action needs the session's request token, in the "request-token" header or in a
    /// posted <see cref="SessionRequestModel"/>; 400 without a valid one.
    /// </summary>
    public class SessionRequestValidatorAttribute : ActionFilterAttribute
    {
        public const string HeaderName = "request-token";

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var requestContext = context.HttpContext.RequestServices.GetRequiredService<CmsRequestContext>();
            var tokens = context.ActionArguments.Values.OfType<SessionRequestModel>().Select(m => m.RequestToken)
                .Append(context.HttpContext.Request.Headers[HeaderName].ToString());
            if (!tokens.Any(requestContext.IsValidSessionRequestToken))
                context.Result = new BadRequestObjectResult(new Controllers.VerboseResponseResult { Error = "Invalid request token" });
        }
    }

    /// <summary>
    /// Global: puts the signed-in account of the request's session on its context, and answers
    /// 401 (419 for an expired session) where the action's <see cref="AuthorizationRequiredAttribute"/>
    /// asks for a signed-in account.
    /// </summary>
    public class CmsAuthorizationFilter : IAuthorizationFilter
    {
        public const int SessionExpiredStatus = 419;

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            var requestContext = context.HttpContext.RequestServices.GetRequiredService<CmsRequestContext>();
            requestContext.Account ??= requestContext.Session.FetchAccount();
            if (context.ActionDescriptor is not ControllerActionDescriptor action
                || AuthorizationRequiredAttribute.Of(action.MethodInfo, action.ControllerTypeInfo)?.Required != true)
                return;
            if (requestContext.Account != null)
                requestContext.Session.Update();
            else
                context.Result = new StatusCodeResult(requestContext.Session.Status == eSessionState.Expired ? SessionExpiredStatus : (int)HttpStatusCode.Unauthorized);
        }
    }

    /// <summary>
    /// Adds <see cref="CmsAuthorizationFilter"/> to MVC's global filters.
    /// </summary>
    public class CmsSessionMvcOptions : IConfigureOptions<MvcOptions>
    {
        public void Configure(MvcOptions options) => options.Filters.Add(new CmsAuthorizationFilter());
    }
}
