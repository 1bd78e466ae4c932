/*
 * Builds an IHtmlHelper that tests can use outside a rendered view. Create takes the current HTTP
 * context or, when there is none, a fresh one bound to the factory's service provider. It wraps
 * that context in a ViewContext with a placeholder view, empty view data and a writer that
 * discards output, and contextualizes the helper resolved from the container with it.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Threading.Tasks;

namespace QuaraNo.Cms.Portal.Tests.Html
{
    public class CmsHtmlHelperFactory : ICmsHtmlHelperFactory
    {
        private readonly IHttpContextAccessor _contextAccessor;
        public readonly IServiceProvider ServiceProvider;
        public CmsHtmlHelperFactory(IServiceProvider serviceProvider, IHttpContextAccessor contextAccessor)
        {
            _contextAccessor = contextAccessor;
            ServiceProvider = serviceProvider;
        }

        public IHtmlHelper Create()
        {
            // Setting RequestServices on the fallback context lets code that resolves services
            // through the HttpContext reach the same provider as the factory.
            var httpContext = _contextAccessor.HttpContext ?? new DefaultHttpContext() { RequestServices = ServiceProvider };
            var metadataProvider = ServiceProvider.GetRequiredService<IModelMetadataProvider>();
            var tempDataProvider = ServiceProvider.GetRequiredService<ITempDataProvider>();
            var htmlHelper = ServiceProvider.GetRequiredService<IHtmlHelper>();
            // The helper can't be used until it is contextualized with a ViewContext, so every
            // argument gets a minimal value; TextWriter.Null drops anything written.
            var viewContext = new ViewContext(
              new ActionContext(
                httpContext,
                httpContext.GetRouteData(),
                new ControllerActionDescriptor()
              ),
              new FakeView(),
              new ViewDataDictionary(metadataProvider, new ModelStateDictionary()),
              new TempDataDictionary(httpContext, tempDataProvider),
              TextWriter.Null,
              new HtmlHelperOptions()
            );
            (htmlHelper as IViewContextAware)!.Contextualize(viewContext);
            return htmlHelper;
        }
        /// <summary>
        /// A view that ViewContext can hold; rendering it does nothing.
        /// </summary>
        public class FakeView : IView
        {
            public string Path { get; } = "View";
            public Task RenderAsync(ViewContext context) => Task.CompletedTask;
        }
    }
}
