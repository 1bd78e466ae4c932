/*
 * OAuth service for the tests with one registered scope, SignIn. It turns the base access-token
 * check into an OAuthResult. It also logs each successful exchange of an authorization activity
 * for an access token.
 */
using QuaraNo.Common.Encryption;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.OAuthServices;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Cms;

namespace QuaraNo.Cms.Portal.Tests.OauthService
{
    public class DebugOAuthService : OauthServiceBase
    {
        public readonly ApplicationLogging ApplicationLogging;

        public DebugOAuthService(RandomHelper randomHelper,
                                 ApplicationLogging applicationLogging,
                                 CmsAccountHelper cmsAccountHelper,
                                 EncrypedKeyhelper encryptionHelper)
            : base(randomHelper, cmsAccountHelper, encryptionHelper)
        {
            ApplicationLogging = applicationLogging;

            // Registering SignIn here makes the scope available from the moment the service is
            // built.
            RegisterScope(Scopes.SignIn);
        }


        public OAuthResult ValidateAccessToken(CmsRequestContext requestContext, string accessToken, string scope)
        {
            // A failed token or scope check is reported as an invalid client, not as a separate
            // scope error.
            if (!ValidateAccessToken(accessToken, scope))
                return OAuthResult.Error_InvalidClient;

            return OAuthResult.Success;
        }

        public override ExchangeAccessTokenResultModel ExchangeAccessToken(OAuthAuthorizationActivity activity, string clientSecret)
        {
            ExchangeAccessTokenResultModel result = base.ExchangeAccessToken(activity, clientSecret);

            // A null result is passed back without logging. Only exchanges that produced a result
            // are logged, with the activity, app and account ids.
            if (result != null)
            {
                ApplicationLogging.Log("Oauth", $"Exchanged activity {activity.Id} to access code for app {activity.FkApp} and account {activity.FkAccount}");
            }

            return result;
        }

        #region Nested classes
        public class Scopes
        {
            #region Constants
            public const string SignIn = "SignIn";
            #endregion
        }
        #endregion
    }
}
