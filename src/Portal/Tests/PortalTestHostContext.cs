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
using QuaraNo.Orm.Entities;
using System.Collections.Concurrent;

using QuaraNo.Orm.Sqlite;

using System.Diagnostics.CodeAnalysis;
using QuaraNo.Cms.Common.Hosting;

using Autofac;
using Autofac.Extensions.DependencyInjection;
using QuaraNo.Cms.ViewRenderService;
using QuaraNo.Cms.Requests;


namespace QuaraNo.Cms.Portal.Tests
{
    public class PortalTestHostContext : UnitTestHostContext<PortalTestStartup>
    {
        public PortalTestHostContext()
        {
            // ApplicationBasePath points at the test output folder; the five ".." steps climb from
            // there to the repo root.
            var appLocation = Microsoft.Extensions.PlatformAbstractions.PlatformServices.Default.Application.ApplicationBasePath;

            // Na bin mappen
            var contentPath = Path.GetFullPath(Path.Combine(appLocation, "../../../../../src/QuaraNo.Cms.Portal"));

            // Fails fast if the folder layout differs, because views and appsettings are loaded
            // from this path.
            Assert.True(Directory.Exists(contentPath));

            // With this settings VS Code will convert the
            // appsettings.json path to the sourcelocation in UnitTestHostContext
            // this way we always get the latest version of the appsettings config!
            ContentPath = contentPath;

            // Matches TestHostDomainName's default, so domain resolution sees the same host name.
            Hostname = "localhost";
        }
    }
}
