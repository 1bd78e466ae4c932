using System.Net;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Controllers;
using QuaraNo.Cms.OAuthService.Common.Entities;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.OAuthServices.Common
{
    /// <summary>
    /// A client's request for an account's consent (read from a form or a JSON body).
    /// </summary>
    [ModelBinder(typeof(AuthorizeModelBinder))]
    public class AuthorizeModel
    {
        public string username { get; set; }
        public string password { get; set; }
        public string scope { get; set; }
        public string client_id { get; set; }
        public string redirect_uri { get; set; }
        public string response_type { get; set; }
        public string state { get; set; }
    }

    /// <summary>
    /// Binds <see cref="AuthorizeModel"/> from the posted form, else from a JSON body.
    /// </summary>
    public class AuthorizeModelBinder : IModelBinder
    {
        public async Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var request = bindingContext.HttpContext.Request;
            JObject values;
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                values = new JObject(form.Select(f => new JProperty(f.Key, f.Value.ToString())));
            }
            else
            {
                using var reader = new StreamReader(request.Body);
                var body = await reader.ReadToEndAsync();
                values = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
            }
            bindingContext.Result = ModelBindingResult.Success(values.ToObject<AuthorizeModel>());
        }
    }
}

namespace QuaraNo.Cms.OAuthServices.Controllers
{
    /// <summary>
    /// The OAuth end points of an API: a command-line client's sign-in for a code, and the
    /// exchange of that code for an access token.
    /// </summary>
    public abstract class CmsApiControllerBase<TService> : CmsControllerBase where TService : OauthServiceBase
    {
        protected CmsApiControllerBase(CmsRequestContext requestContext, IServiceProvider services, ICmsActivitiesService cmsActivitiesService) : base(requestContext)
        {
            Services = services;
            ActivitiesService = cmsActivitiesService;
        }

        protected IServiceProvider Services { get; }

        protected ICmsActivitiesService ActivitiesService { get; }

        public TService OAuthService => Services.GetRequiredService<TService>();

        /// <summary>
        /// Checks the client, the scope and the account's password; answers a code for the token
        /// exchange, or 401. Failed attempts past the threshold lock the account out.
        /// </summary>
        public virtual JsonResult AuthorizeCli(AuthorizeModel authorizeModel)
        {
            var response = CreateResponse<string>();
            using var entityHelper = EntityHelper.Create();
            var app = OAuthService.GetApp(authorizeModel?.client_id);
            var scope = string.IsNullOrEmpty(authorizeModel?.scope) ? null : entityHelper.FetchEntity<OauthScopeEntity>(OauthScopeFields.Label == authorizeModel.scope);
            string error = null;
            var account = app == null || scope == null ? null : Services.GetRequiredService<AccountPasswordHelper>()
                .Authenticate(entityHelper, authorizeModel.username, authorizeModel.password, RequestContext.Settings().LoginFailedThreshold, out error);
            if (account == null)
            {
                response.SetError(app == null ? "Invalid client" : scope == null ? "Invalid scope" : error);
                Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return Json(response);
            }

            var activity = new OAuthAuthorizationActivity
            {
                FkApp = app.Id,
                FkAccount = account.Id,
                Code = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(16)),
                Scope = authorizeModel.scope,
                RedirectUri = authorizeModel.redirect_uri,
                Progress = 0
            };
            ActivitiesService.Save(RequestContext, activity);
            response.Data = $"{activity.Id}-{activity.Code}";
            response.Succes = true;
            return Json(response);
        }

        /// <summary>
        /// Exchanges a code from <see cref="AuthorizeCli"/> and the app's secret for an access
        /// token; 401 for an unknown, used or foreign code.
        /// </summary>
        [HttpPost]
        public virtual JsonResult Token(string code, string client_secret)
        {
            var parts = (code ?? "").Split('-', 2);
            var activity = parts.Length == 2 && uint.TryParse(parts[0], out var id) ? ActivitiesService.FetchById<OAuthAuthorizationActivity>(id) : null;
            var result = activity?.Code == parts.LastOrDefault() ? OAuthService.ExchangeAccessToken(activity, client_secret) : null;
            if (result == null)
            {
                Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                return Json(new VerboseResponseResult { Error = "Invalid grant" });
            }
            activity.Exchanged = true;
            activity.Progress = 100;
            ActivitiesService.Save(RequestContext, activity);
            return Json(result);
        }
    }
}
