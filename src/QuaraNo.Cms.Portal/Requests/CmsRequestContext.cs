using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms
{
    /// <summary>
    /// The context of one request, or of local work outside a request: its services, storage,
    /// domain, account and session.
    /// </summary>
    public abstract partial class CmsRequestContext : IDisposable
    {
        protected int _disposed;

        protected CmsRequestContext(IServiceProvider services)
        {
            Services = services;
        }

        /// <summary>
        /// The scope's services this context resolves from.
        /// </summary>
        public IServiceProvider Services { get; }

        public T GetService<T>() => Services.GetService<T>();

        public object GetService(Type type) => Services.GetService(type);

        public virtual void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
