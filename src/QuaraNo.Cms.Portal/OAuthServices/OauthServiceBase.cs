/*
 * Defines the OAuth models and a base service that keeps apps, scopes and tokens through
 * EntityHelper. An app gets a random client id and secret. ExchangeAccessToken checks the app's
 * secret and the authorization's Exchanged flag, then saves a token lasting TokenLifetime and one
 * token-scope row for each space-separated scope, registering unknown scopes. ValidateAccessToken
 * later requires a known, unexpired token with a link row for the asked scope. The service never
 * sets Exchanged itself; the caller must mark and save the activity afterwards.
 */
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.OAuthService.Common.Entities;
using QuaraNo.Cms.OAuthServices.Common;
using QuaraNo.Common.Encryption;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.OAuthServices.Common
{
    public enum OAuthResult
    {
        Success,
        Error_InvalidClient,
        Error_InvalidScope,
        Error_InvalidGrant
    }

    /// <summary>
    /// An app that may ask accounts for access: its id and secret.
    /// </summary>
    public class OAuthClientAppModel
    {
        public uint? Id { get; set; }
        public string Name { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public List<string> Scopes { get; set; }
    }

    public class ExchangeAccessTokenResultModel
    {
        public string access_token { get; set; }
        /// <summary>
        /// Defaults to Bearer; ExchangeAccessToken never changes it.
        /// </summary>
        public string token_type { get; set; } = "Bearer";
        /// <summary>
        /// Seconds until expiry; ExchangeAccessToken fills in 3600 from TokenLifetime.
        /// </summary>
        public long expires_in { get; set; }
        public string scope { get; set; }
    }

    /// <summary>
    /// An account's consent to an app: the code the app exchanges for an access token.
    /// </summary>
    [ActivityLabel("OAuthAuthorization")]
    public class OAuthAuthorizationActivity : ActivityBase<OAuthAuthorizationActivity>
    {
        public uint? FkApp { get; set; }
        public string Code { get; set; }
        public string Scope { get; set; }
        public string RedirectUri { get; set; }
        public bool Exchanged { get; set; }
    }
}

namespace QuaraNo.Cms.OAuthServices
{
    /// <summary>
    /// Apps, scopes and access tokens of an OAuth service.
    /// </summary>
    public abstract class OauthServiceBase
    {
        /// <summary>
        /// One hour: a token saved at 10:00 gets DateExpire 11:00, and expires_in reports 3600.
        /// </summary>
        public static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        protected readonly RandomHelper RandomHelper;
        protected readonly CmsAccountHelper CmsAccountHelper;
        protected readonly EncrypedKeyhelper EncryptionHelper;

        protected OauthServiceBase(RandomHelper randomHelper, CmsAccountHelper cmsAccountHelper, EncrypedKeyhelper encryptionHelper)
        {
            RandomHelper = randomHelper;
            CmsAccountHelper = cmsAccountHelper;
            EncryptionHelper = encryptionHelper;
        }

        /// <summary>
        /// Makes the scope known (stored once).
        /// </summary>
        public OauthScopeEntity RegisterScope(string scope)
        {
            using var helper = EntityHelper.Create();
            return helper.FetchOrCreate(OauthScopeFields.Label == scope, () => new OauthScopeEntity { Label = scope });
        }

        public OAuthClientAppModel CreateApp(string name, params string[] scopes)
        {
            var app = new OauthAppEntity
            {
                Name = name,
                ClientId = NewSecret(),
                ClientSecret = NewSecret(),
                DateCreated = DateTime.Now
            };
            using var helper = EntityHelper.Create();
            helper.Save(app);
            // The scopes are copied into the model only; this method saves no link between the app
            // and them.
            return new OAuthClientAppModel { Id = app.Id, Name = name, ClientId = app.ClientId, ClientSecret = app.ClientSecret, Scopes = scopes.ToList() };
        }

        public OauthAppEntity GetApp(string clientId)
        {
            using var helper = EntityHelper.Create();
            // A null or empty client id returns null without a query.
            return string.IsNullOrEmpty(clientId) ? null : helper.FetchEntity<OauthAppEntity>(OauthAppFields.ClientId == clientId);
        }

        /// <summary>
        /// Whether the token is known, not expired and granted for the scope.
        /// </summary>
        public bool ValidateAccessToken(string accessToken, string scope)
        {
            if (string.IsNullOrEmpty(accessToken))
                return false;
            using var helper = EntityHelper.Create();
            var token = helper.FetchEntity<OauthTokenEntity>(OauthTokenFields.Token == accessToken);
            var scopeEntity = helper.FetchEntity<OauthScopeEntity>(OauthScopeFields.Label == scope);
            // An unknown scope label fails the check even for a live token, because there is no
            // scope row to link to.
            if (token == null || scopeEntity == null || token.DateExpire < DateTime.Now)
                return false;
            // The & joins both conditions, so the token counts only when one link row has this
            // token and this scope.
            return helper.FetchEntity<OauthTokenScopeEntity>(OauthTokenScopeFields.FkToken == token.Id & OauthTokenScopeFields.FkScope == scopeEntity.Id) != null;
        }

        /// <summary>
        /// Exchanges an authorization's code, once, for an access token of its scope; null when
        /// the secret is not the app's or the code was used.
        /// </summary>
        public virtual ExchangeAccessTokenResultModel ExchangeAccessToken(OAuthAuthorizationActivity activity, string clientSecret)
        {
            using var helper = EntityHelper.Create();
            var app = activity?.FkApp == null ? null : helper.FetchEntity<OauthAppEntity>(OauthAppFields.Id == activity.FkApp);
            // When the activity is null, app is null and the check stops before reading
            // activity.Exchanged; a wrong secret or an already exchanged code also yields null.
            if (app == null || activity.Exchanged || app.ClientSecret != clientSecret)
                return null;
            var token = new OauthTokenEntity
            {
                FkApp = app.Id,
                FkAccount = activity.FkAccount,
                Token = NewSecret(),
                DateCreated = DateTime.Now,
                DateExpire = DateTime.Now.Add(TokenLifetime)
            };
            helper.Save(token);
            // A scope of "read write" gives two link rows; a null or empty scope gives a token
            // with none, which ValidateAccessToken then rejects for every scope.
            foreach (var scope in (activity.Scope ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // RegisterScope opens its own EntityHelper for each scope, separate from the one
                // holding the token.
                helper.Save(new OauthTokenScopeEntity { FkToken = token.Id, FkScope = RegisterScope(scope).Id });
            }
            return new ExchangeAccessTokenResultModel { access_token = token.Token, expires_in = (long)TokenLifetime.TotalSeconds, scope = activity.Scope };
        }

        /// <summary>
        /// 24 random bytes become 48 lowercase hex characters, used for client ids, client secrets
        /// and access tokens.
        /// </summary>
        protected string NewSecret() => Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    }
}
