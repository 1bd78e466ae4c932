using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Activities;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Cookies.AcceptCookie;
using QuaraNo.Cms.Culture;
using QuaraNo.Cms.DomainResolver;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.Media;
using QuaraNo.Cms.MonitorExecution;
using QuaraNo.Cms.Instance;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.ViewRenderService;
using QuaraNo.Cms.Threading;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Encryption;
using QuaraNo.Common.IO;
using QuaraNo.Common.Localization;

namespace QuaraNo.Cms.Configuration
{
    /// <summary>
    /// Registers the CMS's services.
    /// </summary>
    public static class CmsServiceCollectionExtensions
    {
        /// <summary>
        /// Settings, folders and the application's profile.
        /// </summary>
        public static IServiceCollection AddCmsApplicationInfo(this IServiceCollection services)
        {
            services.AddSingleton<CmsSettingsHelper>();
            services.AddSingleton<MediaSettingsHelper>();
            services.AddSingleton<CmsApplicationInfoSettings>();
            services.AddSingleton<IOHelper>();
            services.AddSingleton<CmsApplicationProfileService>();
            services.AddSingleton<CmsApplicationInfo>();
            return services;
        }

        public static IServiceCollection AddCmsServices(this IServiceCollection services)
        {
            // Request contexts: the request's own in a request's scope, else a local one.
            services.AddScoped<CmsRequestScope>();
            services.AddScoped<CmsRequestContextStack>();
            services.AddScoped<CmsRequestContext>(s =>
            {
                var stack = s.GetRequiredService<CmsRequestContextStack>();
                var httpContext = s.GetRequiredService<CmsRequestScope>().HttpContext;
                return httpContext != null ? new RequestHelper(s, stack, httpContext) : stack.CreateLocalRequestContext();
            });
            services.AddSingleton<IDomainRequestService, DomainRequestService>();
            services.AddScoped<ICmsDomainContext, CmsDomainContext>();
            services.AddScoped(typeof(EntityCollectionCache<>));
            services.AddScoped<CmsViewHelper>();
            services.AddScoped<IUrlHelper>(CreateUrlHelper);

            services.AddSingleton<RandomHelper>();
            services.AddSingleton(s =>
            {
                var settings = s.GetRequiredService<CmsSettingsHelper>();
                return new EncrypedKeyhelper(settings.EncryptKey1, settings.EncryptKey2);
            });
            services.AddSingleton<ApplicationLogging>();
            services.AddSingleton<AccountPasswordHelper>();
            services.AddScoped<CmsAccountHelper>();
            services.AddSingleton<ICmsActivitiesService, CmsActivitiesService>();
            services.AddSingleton<MutationLoggerHelper>();
            services.AddSingleton<ICmsInstance, CmsInstance>();
            services.AddSingleton<UpdateHandlerThread>();
            services.AddSingleton<MutationHandlerContainer>();
            services.AddSingleton<MutationTracker<MutationHandlerContainer>>();
            services.AddSingleton<AccountMutationHandler>();
            services.AddSingleton<IAccountMutationHandler>(s => s.GetRequiredService<AccountMutationHandler>());
            services.AddSingleton<ICmsMonitorLogger, CmsMonitorMemoryLogger>();
            services.AddSingleton<ICmsMonitorExecutionService, CmsExecutionMonitoringService>();

            // Cookie consent, view rendering, actions and views, endpoints.
            services.AddSingleton<ICmsAcceptCookieService, CmsAcceptCookieService>();
            services.AddScoped<IViewRenderService, CmsViewRenderService>();
            services.AddSingleton<CmsService>();
            services.AddSingleton<ICmsEndpointHelper, CmsEndpointHelper>();
            // Cultures, translations and phone numbers.
            services.AddLocalization();
            services.AddSingleton<CultureHelper>();
            services.AddSingleton(typeof(ICmsStringLocalizer<>), typeof(CmsStringLocalizer<>));
            services.AddSingleton<PhoneNumberUtilWithCountry>();
            return services;
        }

        /// <summary>
        /// A URL helper for the scope: on the request when there is one, else on a stand-alone
        /// HTTP context; its route data carries a router over the host's endpoints, so it works
        /// outside requests too.
        /// </summary>
        private static IUrlHelper CreateUrlHelper(IServiceProvider services)
        {
            var httpContext = services.GetRequiredService<IHttpContextAccessor>().HttpContext
                              ?? new DefaultHttpContext { RequestServices = services };
            var routeData = new RouteData(httpContext.GetRouteData());
            routeData.Routers.Insert(0, new LinkGeneratorRouter(services.GetRequiredService<LinkGenerator>()));
            return new UrlHelper(new ActionContext(httpContext, routeData, new ActionDescriptor()));
        }

        /// <summary>
        /// Generates paths through the host's link generator (attribute and conventional routes).
        /// </summary>
        private class LinkGeneratorRouter : IRouter
        {
            private readonly LinkGenerator _linkGenerator;

            public LinkGeneratorRouter(LinkGenerator linkGenerator)
            {
                _linkGenerator = linkGenerator;
            }

            public VirtualPathData GetVirtualPath(VirtualPathContext context)
            {
                var path = _linkGenerator.GetPathByRouteValues(context.HttpContext, context.RouteName, context.Values, PathString.Empty);
                return path == null ? null : new VirtualPathData(this, path);
            }

            public Task RouteAsync(RouteContext context) => Task.CompletedTask;
        }
    }
}
