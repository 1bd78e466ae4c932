using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms.Requests
{
    /// <summary>
    /// Scoped: the local request contexts of one scope, the newest on top.
    /// </summary>
    public class CmsRequestContextStack
    {
        private readonly List<CmsRequestContext> _stack = new List<CmsRequestContext>();
        private readonly IServiceProvider _services;

        public CmsRequestContextStack(IServiceProvider services)
        {
            _services = services;
        }

        public int Count
        {
            get { lock (_stack) return _stack.Count; }
        }

        /// <summary>
        /// The newest context, or null.
        /// </summary>
        public CmsRequestContext Current
        {
            get { lock (_stack) return _stack.LastOrDefault(); }
        }

        /// <summary>
        /// The contexts, newest first.
        /// </summary>
        public IEnumerable<CmsRequestContext> GetStack()
        {
            lock (_stack) return _stack.AsEnumerable().Reverse().ToList();
        }

        /// <summary>
        /// A new local context on this scope's services, pushed on the stack until it is disposed.
        /// </summary>
        public LocalRequestContext CreateLocalRequestContext()
        {
            var context = new LocalRequestContext(_services, this);
            Push(context);
            return context;
        }

        public void Push(CmsRequestContext context)
        {
            lock (_stack) _stack.Add(context);
        }

        public void Remove(CmsRequestContext context)
        {
            lock (_stack) _stack.Remove(context);
        }
    }

    /// <summary>
    /// Local request contexts made from a service scope.
    /// </summary>
    public static class CmsRequestContextScopeExtensions
    {
        public static LocalRequestContext CreateLocalRequestContext(this IServiceScope scope)
        {
            return scope.ServiceProvider.GetRequiredService<CmsRequestContextStack>().CreateLocalRequestContext();
        }

        /// <summary>
        /// A local context for the given domain and host name, e.g. captured from a request for
        /// work that outlives it.
        /// </summary>
        public static LocalRequestContext CreateLocalRequestContext(this IServiceScope scope, Common.IDomainEntity domain, Common.IDomainDnsEntity domainDns, Entities.AccountEntity account = null)
        {
            var context = scope.CreateLocalRequestContext();
            context.Domain = domain;
            context.DomainDns = domainDns;
            context.Account = account;
            return context;
        }

        /// <summary>
        /// A local context that works on behalf of the system, on the default domain.
        /// </summary>
        public static LocalRequestContext CreateLocalRequestSystemAccountContext(this IServiceScope scope)
        {
            var context = scope.CreateLocalRequestContext();
            context.IsSystemAccount = true;
            return context;
        }
    }
}
