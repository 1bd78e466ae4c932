using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Common.Encryption;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Session
{
    /// <summary>
    /// The visitor's session of a request context: a row of the session table, found by the
    /// hash of the random key in the "ws" cookie. A signed-in session that was not refreshed
    /// within its timeout turns <see cref="eSessionState.Expired"/> for good.
    /// </summary>
    public class CmsSession
    {
        public const string CookieName = "ws";

        private readonly CmsRequestContext _context;
        private SessionEntity _entity;
        private Dictionary<string, string> _data;
        private bool _loaded;

        public CmsSession(CmsRequestContext context)
        {
            _context = context;
        }

        private SessionEntity Entity
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    _entity = Load();
                }
                return _entity;
            }
        }

        public bool HasSession() => Entity != null;

        public uint? SessionId => Entity?.Id;

        public eSessionState Status => (eSessionState?)Entity?.Status ?? eSessionState.None;

        /// <summary>
        /// The stored (hashed) key, which request tokens are bound to; null without a session.
        /// </summary>
        internal string KeyHash => Entity?.SessionKey;

        /// <summary>
        /// Starts a new anonymous session: a new row and a new cookie.
        /// </summary>
        public void SetSession() => Start(eSessionState.Anonymous, null, null);

        /// <summary>
        /// Signs the account in: the session (with its values) moves to a new key, so a key known
        /// before the sign-in is worth nothing after it.
        /// </summary>
        public void SignIn(AccountEntity account)
        {
            var previous = Entity;
            Start(eSessionState.SignedIn, account.Id, previous?.Data);
            if (previous != null)
            {
                using var entityHelper = EntityHelper.Create();
                entityHelper.Delete(previous);
            }
            _context.Account = account;
        }

        /// <summary>
        /// Keeps the value (null removes it) under the key in the session.
        /// </summary>
        public void Push(string key, string value)
        {
            var entity = Entity ?? throw new InvalidSessionException("There is no session to keep the value in");
            if (value == null)
                Data.Remove(key);
            else
                Data[key] = value;
            entity.Data = JsonConvert.SerializeObject(Data);
            using var entityHelper = EntityHelper.Create();
            entityHelper.UpdateDirect(new SessionEntity { Data = entity.Data }, SessionFields.Id == entity.Id);
        }

        /// <summary>
        /// The value kept under the key, or null.
        /// </summary>
        public string Pull(string key) => Entity == null ? null : Data.GetValueOrDefault(key);

        /// <summary>
        /// Refreshes the session's time, which its timeout counts from.
        /// </summary>
        public void Update()
        {
            if (Entity == null)
                return;
            Entity.DateModified = DateTime.Now;
            using var entityHelper = EntityHelper.Create();
            entityHelper.UpdateDirect(new SessionEntity { DateModified = Entity.DateModified }, SessionFields.Id == Entity.Id);
        }

        /// <summary>
        /// The account of a signed-in session, when it may still sign in.
        /// </summary>
        internal AccountEntity FetchAccount()
        {
            if (Status != eSessionState.SignedIn)
                return null;
            using var entityHelper = EntityHelper.Create();
            var account = entityHelper.FetchEntity<AccountEntity>(AccountFields.Id == Entity.FkAccount);
            return account?.IsActive == true && account.LockedOut != true ? account : null;
        }

        private Dictionary<string, string> Data => _data ??= string.IsNullOrEmpty(Entity.Data)
            ? new Dictionary<string, string>()
            : JsonConvert.DeserializeObject<Dictionary<string, string>>(Entity.Data);

        private static string Hash(string key) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)));

        private SessionEntity Load()
        {
            var httpContext = _context.HttpContext;
            if (httpContext == null || !httpContext.Request.Cookies.TryGetValue(CookieName, out var key) || string.IsNullOrEmpty(key))
                return null;
            using var entityHelper = EntityHelper.Create();
            var entity = entityHelper.FetchEntity<SessionEntity>(SessionFields.SessionKey == Hash(key));
            if (entity == null || entity.FkDomain != _context.Domain?.Id)
                return null;
            var timeout = _context.Domain?.CookiePersistentTimeout ?? _context.Settings()?.SessionTimeout;
            if (entity.Status == (int)eSessionState.SignedIn && timeout != null && entity.DateModified < DateTime.Now.AddSeconds(-timeout.Value))
            {
                entity.Status = (int)eSessionState.Expired;
                entityHelper.UpdateDirect(new SessionEntity { Status = entity.Status }, SessionFields.Id == entity.Id);
            }
            return entity;
        }

        private void Start(eSessionState status, uint? fkAccount, string data)
        {
            var key = _context.GetService<RandomHelper>().RandomString(48);
            var entity = new SessionEntity
            {
                SessionKey = Hash(key),
                FkAccount = fkAccount,
                FkDomain = _context.Domain?.Id,
                Status = (int)status,
                Data = data,
                DateCreated = DateTime.Now,
                DateModified = DateTime.Now
            };
            using (var entityHelper = EntityHelper.Create())
            {
                if (!entityHelper.Save(entity).OK)
                    throw new InvalidSessionException("The session could not be stored");
            }
            _entity = entity;
            _loaded = true;
            _data = null;

            var httpContext = _context.HttpContext;
            var persistent = _context.Domain?.CookiePersistentTimeout;
            httpContext?.Response.Cookies.Append(CookieName, key, new CookieOptions
            {
                HttpOnly = true,
                IsEssential = true,
                Path = "/",
                SameSite = SameSiteMode.Lax,
                Secure = httpContext.Request.IsHttps,
                Expires = persistent == null ? null : DateTimeOffset.Now.AddSeconds(persistent.Value)
            });
        }
    }

    /// <summary>
    /// The session is missing or not in the state the work needs.
    /// </summary>
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException() : base("Invalid session")
        {
        }

        public InvalidSessionException(string message) : base(message)
        {
        }
    }
}
