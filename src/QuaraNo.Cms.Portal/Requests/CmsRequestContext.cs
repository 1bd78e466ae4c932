using System.Collections.Concurrent;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Requests;

namespace QuaraNo.Cms
{
    /// <summary>
    /// The context of one request, or of local work outside a request: its services, storage,
    /// domain, account and session.
    /// </summary>
    public abstract partial class CmsRequestContext : IDisposable
    {
        protected int _disposed;
        private readonly ConcurrentDictionary<Type, object> _storage = new ConcurrentDictionary<Type, object>();
        private IDomainEntity _domain;
        private IDomainDnsEntity _domainDns;

        protected CmsRequestContext(IServiceProvider services, CmsRequestContextStack stack)
        {
            Services = services;
            Stack = stack;
        }

        /// <summary>
        /// The scope's services this context resolves from.
        /// </summary>
        public IServiceProvider Services { get; }

        /// <summary>
        /// The stack of local contexts of the scope this context belongs to.
        /// </summary>
        public CmsRequestContextStack Stack { get; }

        /// <summary>
        /// The HTTP context of the request; null for local work.
        /// </summary>
        public virtual HttpContext HttpContext => null;

        /// <summary>
        /// The signed-in account, when there is one.
        /// </summary>
        public AccountEntity Account { get; set; }

        /// <summary>
        /// Local work on behalf of the system rather than of an account.
        /// </summary>
        public bool IsSystemAccount { get; set; }

        /// <summary>
        /// The domain of the request; the default domain when nothing else set it.
        /// </summary>
        public IDomainEntity Domain
        {
            get { EnsureDomain(); return _domain; }
            set => _domain = value;
        }

        public IDomainDnsEntity DomainDns
        {
            get { EnsureDomain(); return _domainDns; }
            set => _domainDns = value;
        }

        public T GetService<T>() => Services.GetService<T>();

        public object GetService(Type type) => Services.GetService(type);

        /// <summary>
        /// A new service scope below this context's services.
        /// </summary>
        public IServiceScope CreateScope() => Services.GetRequiredService<IServiceScopeFactory>().CreateScope();

        /// <summary>
        /// The value of type <typeparamref name="T"/> kept with this context, or null.
        /// </summary>
        public T Storage<T>() where T : class => _storage.TryGetValue(typeof(T), out var value) ? (T)value : null;

        /// <summary>
        /// Keeps the value with this context (null removes it) and gives it back.
        /// </summary>
        public T Storage<T>(T value) where T : class
        {
            if (value == null)
                _storage.TryRemove(typeof(T), out _);
            else
                _storage[typeof(T)] = value;
            return value;
        }

        protected virtual void EnsureDomain()
        {
            if (_domain != null && _domainDns != null)
                return;
            var result = GetService<IDomainRequestService>()?.GetDomain(HttpContext);
            _domain ??= result?.Domain;
            _domainDns ??= result?.DomainDns;
        }

        /// <summary>
        /// Disposes the context once: the disposable values in its storage go with it (newest first).
        /// </summary>
        public virtual void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;
            OnDispose();
            foreach (var value in _storage.Values.OfType<IDisposable>())
                value.Dispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
