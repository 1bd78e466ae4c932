namespace QuaraNo.Cms.Requests
{
    /// <summary>
    /// A context for work outside an HTTP request (or beside it); it sits on its scope's stack
    /// from its creation until it is disposed.
    /// </summary>
    public class LocalRequestContext : CmsRequestContext
    {
        public LocalRequestContext(IServiceProvider services, CmsRequestContextStack stack) : base(services, stack)
        {
        }

        protected override void OnDispose()
        {
            Stack?.Remove(this);
            base.OnDispose();
        }
    }
}
