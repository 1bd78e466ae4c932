using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms
{
    /// <summary>
    /// Renders Razor views to strings, also outside a request.
    /// </summary>
    public interface IViewRenderService
    {
        /// <summary>
        /// The output of the view at <paramref name="path"/> (e.g. <c>~/Views/Home/Index.cshtml</c>)
        /// with <paramref name="model"/> as its model.
        /// </summary>
        string RenderToString(string path, object model);
    }
}

namespace QuaraNo.Cms.ViewRenderService
{
    /// <summary>
    /// Scoped: renders through MVC's view engine on a stand-alone HTTP context whose services are
    /// the scope's, with the route data of the scope's URL helper (so views can build addresses).
    /// </summary>
    public class CmsViewRenderService : IViewRenderService
    {
        private readonly IServiceProvider _services;

        public CmsViewRenderService(IServiceProvider services)
        {
            _services = services;
        }

        public string RenderToString(string path, object model)
        {
            var httpContext = new DefaultHttpContext { RequestServices = _services };
            var routeData = _services.GetService<IUrlHelper>()?.ActionContext.RouteData ?? new RouteData();
            var actionContext = new ActionContext(httpContext, routeData, new ActionDescriptor());

            var viewEngine = _services.GetRequiredService<ICompositeViewEngine>();
            var result = viewEngine.GetView(null, path, true);
            if (!result.Success)
            {
                result = viewEngine.FindView(actionContext, path, true);
            }
            if (!result.Success)
            {
                throw new InvalidOperationException($"View '{path}' not found; searched: {string.Join(", ", result.SearchedLocations)}");
            }

            using var writer = new StringWriter();
            var viewData = new ViewDataDictionary(_services.GetRequiredService<IModelMetadataProvider>(), new ModelStateDictionary()) { Model = model };
            var tempData = _services.GetRequiredService<ITempDataDictionaryFactory>().GetTempData(httpContext);
            var viewContext = new ViewContext(actionContext, result.View, viewData, tempData, writer, new HtmlHelperOptions());
            result.View.RenderAsync(viewContext).GetAwaiter().GetResult();
            return writer.ToString();
        }
    }
}
