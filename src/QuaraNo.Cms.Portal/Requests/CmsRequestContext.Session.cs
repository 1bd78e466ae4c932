using QuaraNo.Cms.Session;

namespace QuaraNo.Cms
{
    public abstract partial class CmsRequestContext
    {
        private CmsSession _session;

        /// <summary>
        /// The visitor's session (from the "ws" cookie of the request); created on first use.
        /// </summary>
        public CmsSession Session => _session ??= new CmsSession(this);
    }
}
