/*
 * Builds an IHtmlHelper that works outside a normal MVC view render. It uses the current
 * HttpContext, or creates a default one that resolves services from the factory's provider. It
 * gets the model metadata provider, the temp data provider and the helper itself from the
 * container. It wraps them in a ViewContext whose view renders nothing and whose writer throws
 * away output, then attaches that context to the helper. MVC services must be registered, because
 * each GetRequiredService call throws when its service is missing.
 */
using System;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Threading.Tasks;

namespace QuaraNo.Cms.Portal.Tests
{

    /// <summary>
    /// Lets callers get a ready-to-use HTML helper without building view state themselves.
    /// </summary>
    public interface ICmsHtmlHelperFactory
    {
        IHtmlHelper Create();
    }
    public class CmsHtmlHelperFactory : ICmsHtmlHelperFactory
    {
        private readonly IHttpContextAccessor _contextAccessor;
        /// <summary>
        /// The provider is public because the fallback HttpContext also uses it as RequestServices.
        /// </summary>
        public readonly IServiceProvider ServiceProvider;

        public CmsHtmlHelperFactory(IServiceProvider serviceProvider, IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
            ServiceProvider = serviceProvider;
        }

        public IHtmlHelper Create()
        {
            var httpContext = _contextAccessor.HttpContext;

            // Create and set a default http context if one does not exist.
            // For example when we are not running within a web context.
            // See: https://github.com/aspnet/Mvc/issues/8545
            if (httpContext == null)
            {
                // RequestServices is set so that code which resolves services through the context
                // finds the same container.
                httpContext = new DefaultHttpContext
                {
                    RequestServices = ServiceProvider
                };
            }

            // An empty ControllerActionDescriptor is enough to build the context, and the route
            // data comes from whichever context was chosen.
            var actionContext = new ActionContext(
                httpContext,
                httpContext.GetRouteData(),
                new ControllerActionDescriptor());
            
            // metadataProvider
            var metadataProvider =
                ServiceProvider.GetRequiredService<IModelMetadataProvider>();
            
            var tempDataProvider =
                ServiceProvider.GetRequiredService<ITempDataProvider>();
            
            // Whether the same helper instance comes back on later calls depends on how
            // IHtmlHelper is registered, and each call contextualizes it again.
            var helper =
                ServiceProvider.GetRequiredService<IHtmlHelper>();
            
            // view context
            var viewContext = new ViewContext(
                actionContext,
                new FakeView(),
                new ViewDataDictionary(metadataProvider,
                    new ModelStateDictionary()),
                new TempDataDictionary(httpContext, tempDataProvider),
                System.IO.TextWriter.Null,
                new HtmlHelperOptions());
            ((IViewContextAware)helper).Contextualize(viewContext);
            // The cast above throws InvalidCastException when the registered helper does not
            // implement IViewContextAware.
            return helper;
        }

        /// <summary>
        /// Placeholder view for ViewContext: its RenderAsync finishes at once and writes nothing.
        /// </summary>
        public class FakeView : IView
        {
            public string Path { get; } = "View";


            public Task RenderAsync(ViewContext context)
            {
                return Task.CompletedTask;
            }
        }
    }

}
