/*
 * Maps OAuth client apps, scopes, access tokens and the token-scope link table. Each token refers
 * to an app and an account and carries creation and expiry times. Each OauthTokenScopeEntity row
 * pairs one token with one scope, so a token gets several scopes through several rows. The Fields
 * classes resolve table and field handles by property name. There are no Relation classes here, so
 * joins pair the Fk fields with the referenced Id fields directly. The types live in their own
 * namespace, which callers must import.
 */
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.OAuthService.Common.Entities
{
    /// <summary>A client application of the OAuth service.</summary>
    [EntityTable("oauth_app")]
    public class OauthAppEntity : EntityBase
    {
        public string Name { get => Get<string>(); set => Set(value); }
        public string ClientId { get => Get<string>(); set => Set(value); }
        public string ClientSecret { get => Get<string>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class OauthAppFields
    {
        /// <summary>
        /// Table comes first because static initializers run in textual order and the lookups below
        /// read it.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<OauthAppEntity>();

        public static readonly EntityField Id = Table[nameof(OauthAppEntity.Id)];
        public static readonly EntityField Name = Table[nameof(OauthAppEntity.Name)];
        public static readonly EntityField ClientId = Table[nameof(OauthAppEntity.ClientId)];
        public static readonly EntityField ClientSecret = Table[nameof(OauthAppEntity.ClientSecret)];
        public static readonly EntityField DateCreated = Table[nameof(OauthAppEntity.DateCreated)];
    }

    /// <summary>A scope that tokens can grant.</summary>
    [EntityTable("oauth_scope")]
    public class OauthScopeEntity : EntityBase
    {
        public string Label { get => Get<string>(); set => Set(value); }
    }

    public static class OauthScopeFields
    {
        public static readonly EntityTable Table = EntityTable.Get<OauthScopeEntity>();

        public static readonly EntityField Id = Table[nameof(OauthScopeEntity.Id)];
        public static readonly EntityField Label = Table[nameof(OauthScopeEntity.Label)];
    }

    /// <summary>An access token of an account for an app.</summary>
    [EntityTable("oauth_token")]
    public class OauthTokenEntity : EntityBase
    {
        /// <summary>
        /// FkApp and FkAccount hold the Ids of the app and account the token belongs to.
        /// </summary>
        public uint? FkApp { get => Get<uint?>(); set => Set(value); }
        public uint? FkAccount { get => Get<uint?>(); set => Set(value); }
        public string Token { get => Get<string>(); set => Set(value); }
        public DateTime? DateCreated { get => Get<DateTime?>(); set => Set(value); }
        /// <summary>
        /// Nullable; nothing in this class compares it with the current time.
        /// </summary>
        public DateTime? DateExpire { get => Get<DateTime?>(); set => Set(value); }
    }

    public static class OauthTokenFields
    {
        public static readonly EntityTable Table = EntityTable.Get<OauthTokenEntity>();

        public static readonly EntityField Id = Table[nameof(OauthTokenEntity.Id)];
        public static readonly EntityField FkApp = Table[nameof(OauthTokenEntity.FkApp)];
        public static readonly EntityField FkAccount = Table[nameof(OauthTokenEntity.FkAccount)];
        public static readonly EntityField Token = Table[nameof(OauthTokenEntity.Token)];
        public static readonly EntityField DateCreated = Table[nameof(OauthTokenEntity.DateCreated)];
        public static readonly EntityField DateExpire = Table[nameof(OauthTokenEntity.DateExpire)];
    }

    /// <summary>A scope granted to a token.</summary>
    [EntityTable("oauth_token_scope")]
    public class OauthTokenScopeEntity : EntityBase
    {
        /// <summary>
        /// FkToken refers to an OauthTokenEntity Id and FkScope to an OauthScopeEntity Id.
        /// </summary>
        public uint? FkToken { get => Get<uint?>(); set => Set(value); }
        public uint? FkScope { get => Get<uint?>(); set => Set(value); }
    }

    public static class OauthTokenScopeFields
    {
        /// <summary>
        /// Declared before its field lookups for the same initialization-order reason as
        /// OauthAppFields.Table.
        /// </summary>
        public static readonly EntityTable Table = EntityTable.Get<OauthTokenScopeEntity>();

        public static readonly EntityField Id = Table[nameof(OauthTokenScopeEntity.Id)];
        public static readonly EntityField FkToken = Table[nameof(OauthTokenScopeEntity.FkToken)];
        public static readonly EntityField FkScope = Table[nameof(OauthTokenScopeEntity.FkScope)];
    }
}
