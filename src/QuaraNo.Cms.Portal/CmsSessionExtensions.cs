using QuaraNo.Cms.Common;

namespace QuaraNo.Cms
{
    /// <summary>
    /// The session of a request context and the request tokens bound to it.
    /// </summary>
    public static class CmsSessionExtensions
    {
        public static bool HasSession(this CmsRequestContext context) => context.Session.HasSession();

        /// <summary>
        /// A token (signed JWT) bound to the context's session and domain; without a session it
        /// is bound to the domain alone and holds only for requests without a session.
        /// </summary>
        public static string SessionRequestValidator(this CmsRequestContext context) =>
            context.GetService<EncrypedKeyhelper>().EncodeJwt(new SessionRequestToken
            {
                Session = context.Session.KeyHash ?? "",
                Domain = context.Domain?.Id
            });

        /// <summary>
        /// The token is one of <see cref="SessionRequestValidator"/> for this context's session and domain.
        /// </summary>
        internal static bool IsValidSessionRequestToken(this CmsRequestContext context, string token)
        {
            if (string.IsNullOrEmpty(token))
                return false;
            try
            {
                var payload = context.GetService<EncrypedKeyhelper>().DecodeJwt<SessionRequestToken>(token);
                return payload.Session == (context.Session.KeyHash ?? "") && payload.Domain == context.Domain?.Id;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private class SessionRequestToken
        {
            public string Session { get; set; }
            public uint? Domain { get; set; }
        }
    }
}
