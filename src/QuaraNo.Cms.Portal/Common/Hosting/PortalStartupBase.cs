using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Configuration;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Cms.Requests;
using QuaraNo.Cms.Serialization;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Common.Configuration;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Common.Hosting
{
    /// <summary>
    /// The start of a portal host. Services: application info, database, scheduler, request
    /// logging, the CMS services and MVC, each step a virtual that a host's start can change.
    /// Pipeline: logging, statics, the database, maintenance, extenders, then routing and MVC.
    /// </summary>
    public abstract class PortalStartupBase
    {
        protected PortalStartupBase(IWebHostEnvironment env, IConfiguration configuration)
        {
            Environment = env;
            Configuration = configuration;
            SettingsHelperBase.Configuration = configuration;
        }

        public IWebHostEnvironment Environment { get; }

        public IConfiguration Configuration { get; }

        public virtual void ConfigureServices(IServiceCollection services)
        {
            SettingsHelperBase.Configuration = Configuration;
            services.AddHttpContextAccessor();
            ConfigureServicesApplicationInfo(services);
            ConfigureServicesEntityHelper(services);
            ConfigureServiceSchedular(services);
            ConfigureServiceRequestLogging(services);
            services.AddCmsServices();
            ConfigureServicesMvc(services);
        }

        /// <summary>
        /// Settings, folders and the application's profile.
        /// </summary>
        public virtual void ConfigureServicesApplicationInfo(IServiceCollection services)
        {
            services.AddCmsApplicationInfo();
        }

        /// <summary>
        /// The database provider; by default from the "database" section of the settings.
        /// </summary>
        public virtual void ConfigureServicesEntityHelper(IServiceCollection services)
        {
            services.AddSingleton<IEntityProviderHandler>(s =>
            {
                var settings = EntityProviderHandlerSettings.Create();
                settings.EntityDataProviderType = Configuration["database:provider"];
                settings.ConnectionString = Configuration["database:connection_string"];
                return new EntityProviderHandler(settings).RegisterGlobal();
            });
        }

        public virtual void ConfigureServiceSchedular(IServiceCollection services)
        {
        }

        public virtual void ConfigureServiceRequestLogging(IServiceCollection services)
        {
        }

        /// <summary>
        /// MVC with this start's assembly and the CMS as application parts, and Newtonsoft JSON
        /// that leaves nulls out and keeps names as declared.
        /// </summary>
        public virtual void ConfigureServicesMvc(IServiceCollection services)
        {
            services.AddControllersWithViews()
                .AddApplicationPart(GetType().Assembly)
                .AddApplicationPart(typeof(PortalStartupBase).Assembly)
                .AddNewtonsoftJson(options =>
                {
                    options.SerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                    options.SerializerSettings.ContractResolver = new CmsJsonNetSerializationHelper.ContractResolver();
                });
        }

        public virtual void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            ConfigureLogging(app, env, loggerFactory);
            ConfigureStatics(app.ApplicationServices);
            // The first resolution registers the database globally (and lets a start create it).
            app.ApplicationServices.GetRequiredService<IEntityProviderHandler>();
            ConfigureMaintenance(app.ApplicationServices);
            StartMutationTracking(app.ApplicationServices);
            ConfigureExtender(app, env, loggerFactory);

            app.UseMiddleware<CmsRequestMiddleware>();
            app.UseRouting();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapControllerRoute("default", CmsControllerBase.DefaultRouteTemplate);
            });
        }

        /// <summary>
        /// Registers the account handler and starts the mutation tracker's thread.
        /// </summary>
        protected virtual void StartMutationTracking(IServiceProvider serviceProvider)
        {
            serviceProvider.GetRequiredService<MutationHandlerContainer>().Register(serviceProvider.GetRequiredService<AccountMutationHandler>());
            serviceProvider.GetRequiredService<MutationTracker<MutationHandlerContainer>>();
        }

        public virtual void ConfigureLogging(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
        }

        /// <summary>
        /// Settings and statics that the pipeline's parts read, set after the services are built.
        /// </summary>
        public virtual void ConfigureStatics(IServiceProvider serviceProvider)
        {
        }

        /// <summary>
        /// Maintenance that runs at each start of the host.
        /// </summary>
        public virtual void ConfigureMaintenance(IServiceProvider serviceProvider)
        {
        }

        /// <summary>
        /// Middleware that a host adds before routing.
        /// </summary>
        public virtual void ConfigureExtender(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
        }
    }
}
