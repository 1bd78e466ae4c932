using System;
using System.IO;
using Xunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;

using QuaraNo.Cms.Configuration;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Testing.Host;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.DomainResolver;
using QuaraNo.Cms.Html;
using QuaraNo.Common.IO;
using QuaraNo.Orm.Entities;
using System.Collections.Concurrent;
using QuaraNo.Orm.Sqlite;
using System.Diagnostics.CodeAnalysis;
using QuaraNo.Cms.Common.Hosting;
using QuaraNo.Cms.Resources;

using Autofac;
using Autofac.Extensions.DependencyInjection;
using QuaraNo.Cms.ViewRenderService;
using QuaraNo.Cms.Requests;


namespace QuaraNo.Cms.Portal.Tests
{
	public class TestHostDomainName
	{
		public string DomainName { get; set; } = "localhost";
	}

    /// <summary>
    /// Base start
    /// </summary>
    public abstract class TestStartupBase : PortalStartupBase
    {
        public TestStartupBase(IWebHostEnvironment env, IConfiguration configuration) : base(env, configuration)
        {
        }

        /// <summary>
        /// Can be overriden to register services to the EntityProviderHandlerSettings
        /// </summary>
        public override void ConfigureServicesEntityHelper(IServiceCollection services)
        {
            // Add a service unique to this startup class
            services.AddSingleton<EntityProviderHandlerSettings>();

            // The factory runs once, the first time the singleton is resolved, and gives the host
            // a new SQLite file each time.
            services.AddSingleton<IEntityProviderHandler>(s => {

				// The file is deleted if it already exists so SQLite creates an empty database
				// instead of reusing old data.
				var dbName = PathHelpers.GetTempFileName();
                if (File.Exists(dbName))
                {
                    File.Delete(dbName);
                }

				var providerSettings = EntityProviderHandlerSettings.Create();
				// Set the location of the type of the provider
				providerSettings.EntityDataProviderType = typeof(SqliteProvider).AssemblyQualifiedName;
				// Set the location of the type of the connectionstring
				providerSettings.ConnectionString = $"Data Source={dbName},SQLITE_CONFIG_MULTITHREAD";

                // SqlDebug is turned on for the test database.
                providerSettings.SqlDebug = true;

				// Make sure the provider exists
				Assert.NotNull(providerSettings.EntityDataProviderType);
                // Fails early if the assembly-qualified SqliteProvider name cannot be resolved to
                // a type.
                Assert.NotNull(EntityProviderHandler.GetType(providerSettings.EntityDataProviderType));

				// RegisterGlobal must come before CreateDatabase, since an override of
				// CreateDatabase may rely on the registered provider.
				EntityProviderHandler provider = new EntityProviderHandler(providerSettings).RegisterGlobal();
				CreateDatabase(s);

				return provider;

            });
        }

		/// <summary>
		/// Can be overriden to register services to the Scheduler
		/// </summary>
		public override void ConfigureServiceSchedular(IServiceCollection services)
        {
        }

		/// <summary>
		/// Can be overritten to register other services to the IServiceCollection
		/// </summary>
		public override void ConfigureServices(IServiceCollection services)
        {
            // Registered before base.ConfigureServices so that base registrations can resolve
            // TestHostDomainName, which defaults to localhost.
            services.AddSingleton<TestHostDomainName>();

            base.ConfigureServices(services);
        }

        /// <summary>
        /// Can be overriden to configure you own configuration or statics!
        /// This action is registered @PortalStartup.ActionAfterConfigure (you dont need to change this)
        /// </summary>
        public override void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            // Runs before base.Configure so that no background threads are started while the
            // pipeline is built.
            app.ApplicationServices.GetService<CmsApplicationInfo>().AllowThreads = false;

            base.Configure(app, env, loggerFactory);
        }

        /// <summary>
        /// Should overwritten if you want to configure you own settings
        /// like translations, settings, mime types, ... before the MVC Route,
        /// and other host components pipeline is configured.
        ///
        /// Use this to configure you own settings that the various pipeline parts, middlewares or host components should use for configuration
        /// </summary>
        public override void ConfigureStatics(IServiceProvider serviceProvider)
        {
            Assert.NotNull(serviceProvider);

			var cmsSettings = serviceProvider.GetService<CmsSettingsHelper>();
			Assert.NotNull(cmsSettings);

			// The tests need an encryption key present in the loaded settings; startup stops here
			// if there is none.
			Assert.NotNull(cmsSettings.EncryptKey1);

            base.ConfigureStatics(serviceProvider);
        }

        /// <summary>
        /// Can be overritten to register maintenance handlers for automatic creation of the database, or anything else.
        /// Maintenance handlers will be executed at each start of the Host!
        /// </summary>
        public override void ConfigureMaintenance(IServiceProvider serviceProvider)
        {
        }

		/// <summary>
		/// Empty by default; subclasses override this to build the schema right after the provider
		/// is registered.
		/// </summary>
		public virtual void CreateDatabase(IServiceProvider serviceProvider)
        {
		}
    }
}
