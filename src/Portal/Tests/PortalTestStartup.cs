/*
 * Sets up the web host that the portal tests share and seeds its database. ConfigureServices runs
 * the base registrations first and then adds test services, so several base services are replaced
 * by mockups or test versions. Some base hooks are overridden with empty bodies, so the test host
 * does not run them. CreateDatabase works in a fixed order. It sets the host domain name, checks
 * the schema of every concrete iEntity type and confirms there are no domains yet. It then builds
 * an in-memory CmsDump with two domains and two cultures, checks a few log, tracking and OAuth
 * tables, and imports the dump.
 */
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using JWT.Serializers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using QuaraNo.Cms.Account;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.OAuthService.Common.Entities;
using QuaraNo.Cms.Portal.Common.ServiceWorker;
using QuaraNo.Cms.Portal.TestHelper;
using QuaraNo.Cms.Portal.Tests;
using QuaraNo.Cms.Portal.Tests.Configuration;
using QuaraNo.Cms.Portal.Tests.Html;
using QuaraNo.Cms.Portal.Tests.OauthService;
using QuaraNo.Cms.Testing.Host.Import;
using QuaraNo.Common;
using QuaraNo.Common.Imaging;
using QuaraNo.Common.ImageMagick;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Cms.Portal.Tests;


public class PortalTestStartup : TestStartupBase
{
    public PortalTestStartup(IWebHostEnvironment env, IConfiguration configuration) : base(env, configuration)
    {
    }

    /// <summary>
    /// Label of the authorization group that CreateDatabase creates. The seeded admin account links
    /// to the group through this same string, so renaming one side alone breaks the link.
    /// </summary>
    public const string AuthorizationAdmin = "Admin";

    /// <summary>
    /// Empty override: the base implementation is not called, so this hook configures no logging
    /// for the test host.
    /// </summary>
    public override void ConfigureLogging(IApplicationBuilder app, IWebHostEnvironment env,
        ILoggerFactory loggerFactory)
    {
    }

    public override void ConfigureServices(IServiceCollection services)
    {
        // Base registrations come first. With Microsoft DI a single-service resolve returns the
        // last registration for a type, so each service registered again below takes over from the
        // base one.
        base.ConfigureServices(services);
        services.AddSingleton<QuaraNo.Cms.Testing.Host.Import.CmsDumpImportService>();
        services.AddSingleton<DebugOAuthService>();

        // Override some injections
        services.AddSingleton<IAccountMutationHandler, MockupAccountMutationHandler>();

        // Injected models
        services.AddSingleton<ASingletonModel>();
        services.AddScoped<AScopedModel>();
        services.AddTransient<ATransientModel>();

        // Injected service
        services.AddTransient<ITestScopedService, TestScopedService>();
        services.AddTransient<ITestTransientService, TestTransientService>();
        services.AddSingleton<SerilogConfiguration>();

        // CmsHtmlHelper
        services.AddTransient<ICmsHtmlHelperFactory, CmsHtmlHelperFactory>();

        // Replace CmsServiceWorkerService for testing only
        services.AddSingleton<ICmsServiceWorkerService, MockupCmsServiceWorkerService>();

        services.AddSingleton<ImageMagickHelper>();
        // Resolves ImageConversionHelper to the same singleton instance as ImageMagickHelper
        // instead of building a second object. This only compiles because ImageMagickHelper can be
        // assigned to ImageConversionHelper.
        services.AddSingleton<ImageConversionHelper>(s => s.GetService<ImageMagickHelper>());
    }

    /// <summary>
    /// Left empty, so no request logging is registered for the test host.
    /// </summary>
    public override void ConfigureServiceRequestLogging(IServiceCollection services)
    {
    }

    public override void ConfigureServicesApplicationInfo(IServiceCollection services)
    {
        // Runs after the base method, so TestCmsApplicationInfo is the CmsApplicationInfo that
        // gets resolved.
        base.ConfigureServicesApplicationInfo(services);
        services.AddSingleton<CmsApplicationInfo, TestCmsApplicationInfo>();
    }

    /// <summary>
    /// Empty override; the base extender setup is not run.
    /// </summary>
    public override void ConfigureExtender(IApplicationBuilder app, IWebHostEnvironment env,
        ILoggerFactory loggerFactory)
    {
    }


    /// <summary>
    /// Credentials of the single account seeded into the "CMS" domain. They are public constants so
    /// other code can refer to the seeded account without repeating the values.
    /// </summary>
    public class AdminAccount
    {
        public const string Name = "Test admin user";
        public const string Email = "test";
        public const string Password = "Welkom123!";
    }

    /// <summary>
    /// The order matters here. The domain name must be set before the dump is built because the
    /// dump reads it, and the schema checks must pass before the import.
    /// </summary>
    public override void CreateDatabase(IServiceProvider serviceProvider)
    {
        // Inject testhostDomain domainname
        var domainname = serviceProvider.GetService<TestHostDomainName>();
        // This value becomes the default DNS entry of the "CMS" domain below, so the seeded
        // primary domain answers to localhost.
        domainname.DomainName = "localhost";

        // The helper is disposed when the method returns, after the import.
        using var entityHelper = EntityHelper.Create();
        //Create the database
        var importService = serviceProvider.GetService<CmsDumpImportService>();
        // Fails at once if CmsDumpImportService was not registered in ConfigureServices.
        Assert.NotNull(importService);
        // Every non-abstract type that implements iEntity is passed, so each concrete entity table
        // is checked before the import.
        var types = Types.FindTypesWithInterface(typeof(iEntity)).Where(t => !t.IsAbstract);
        importService.ValidateSchema(types);

        // Should be empty
        Assert.Empty(entityHelper.FetchCollection<DomainEntity>());

        var cmsDump = new CmsDump()
        {
            Domains = new List<CmsDumpDomain>
            {
                new CmsDumpDomain()
                {
                    // First domain: primary role without forced primary DNS, and two DNS names
                    // with the host domain as default. It alone carries the admin authorization
                    // group and the admin account.
                    label = "CMS",
                    Role = QuaraNo.Cms.Common.DomainRole.Primary,
                    ForcePrimaryDns = false,
                    Dns = new List<CmsDumpDomainDns>()
                    {
                        new()
                        {
                            Dns = "localhost.localdomain",
                        },
                        new()
                        {
                            Dns = domainname.DomainName,
                            Default = true,
                        }
                    },

                    SiteOwner = new()
                    {
                        Description = "Site owner info",
                    },
                    LanguageCode = AvailableCultures.NlNl,
                    Authorization = new List<CmsDumpDomainAuthorization>()
                    {
                        new()
                        {
                            // Matches the entry in the account's Authorizations list, which is how
                            // the account gets ViewAdmin and ManageAccountAuthorization.
                            Label = AuthorizationAdmin,
                            Roles = new List<QuaraNo.Cms.Authentication.CmsAuthorizationRoles>()
                            {
                                QuaraNo.Cms.Authentication.CmsAuthorizationRoles.ViewAdmin,
                                QuaraNo.Cms.Authentication.CmsAuthorizationRoles.ManageAccountAuthorization,
                            }
                        },
                    },
                    Accounts = new List<CmsDumpAccount>()
                    {
                        new()
                        {
                            Name = AdminAccount.Name,
                            Email = AdminAccount.Email,
                            Password = AdminAccount.Password,
                            Active = true,
                            Authorizations = new List<string>()
                            {
                                AuthorizationAdmin,
                            }
                        },
                    }
                },
                new CmsDumpDomain()
                {
                    label = "primairy_dns",
                    Role = QuaraNo.Cms.Common.DomainRole.Primary,
                    ForcePrimaryDns = true,
                    Dns = new List<CmsDumpDomainDns>()
                    {
                        new()
                        {
                            // Second domain: also primary, but ForcePrimaryDns is true. The entry
                            // marked Default is the first of its two names.
                            Dns = "primary.mydomain.local",
                            Default = true,
                        },
                        new()
                        {
                            Dns = "secondairy.mydomain.local",
                        }
                    }
                },
            },
            Culture = new List<CmsDumpCulture>()
            {
                new()
                {
                    // Two cultures are seeded, nl-NL and en-GB. The "CMS" domain uses the Dutch
                    // one through its LanguageCode.
                    Culture = "nl-NL",
                    Language = "nl",
                    LanguageCode = AvailableCultures.NlNl,
                },
                new()
                {
                    Culture = "en-GB",
                    Language = "en",
                    LanguageCode = AvailableCultures.EnGb,
                }
            }
        };

        // Validate schema
        entityHelper.ValidateSchema(new LogEntity());
        entityHelper.ValidateSchema(new LogCategoryEntity());
        entityHelper.ValidateSchema(new TrackMutationsEntity());
        entityHelper.ValidateSchema(new TrackMutationSourceEntity());
        // The four OAuth tables (app, scope, token, token-scope) are checked one at a time through
        // entityHelper.
        entityHelper.ValidateSchema(new OauthAppEntity());
        entityHelper.ValidateSchema(new OauthScopeEntity());
        entityHelper.ValidateSchema(new OauthTokenEntity());
        entityHelper.ValidateSchema(new OauthTokenScopeEntity());

        // Import dump
        importService.Import(serviceProvider, cmsDump);
    }
}
