using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Razor.Compilation;
using Microsoft.Extensions.DependencyInjection;

namespace QuaraNo.Cms
{
    /// <summary>
    /// The host's controller actions and compiled Razor views, as MVC knows them.
    /// </summary>
    public class CmsService
    {
        private readonly ApplicationPartManager _partManager;

        public CmsService(ApplicationPartManager partManager)
        {
            _partManager = partManager;
        }

        /// <summary>
        /// The controller actions of MVC's action descriptor collection.
        /// </summary>
        public List<ControllerActionDescriptor> GetActions(IServiceProvider services)
        {
            return services.GetRequiredService<IActionDescriptorCollectionProvider>().ActionDescriptors.Items
                .OfType<ControllerActionDescriptor>().ToList();
        }

        /// <summary>
        /// The compiled Razor views of the application parts.
        /// </summary>
        public IList<CompiledViewDescriptor> GetViews()
        {
            var feature = new ViewsFeature();
            _partManager.PopulateFeature(feature);
            return feature.ViewDescriptors;
        }
    }
}
