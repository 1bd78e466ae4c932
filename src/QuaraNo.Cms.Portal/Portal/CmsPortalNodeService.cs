using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using QuaraNo.Cms.Nodes;
using QuaraNo.Cms.Portal.Controllers;
using QuaraNo.Common;

namespace QuaraNo.Cms.Portal
{
    /// <summary>
    /// The portal's nodes: the <see cref="PortalNodeAttribute"/> actions of the portal's controllers.
    /// </summary>
    public interface ICmsPortalNodeService
    {
        NodeContainer NodeContainer { get; }
    }

    /// <summary>
    /// Finds the portal's nodes on the <see cref="PortalControllerBase"/> controllers of all
    /// loaded assemblies that use the CMS, once.
    /// </summary>
    public class CmsPortalNodeService : ICmsPortalNodeService
    {
        private readonly Lazy<NodeContainer> _nodeContainer;

        public CmsPortalNodeService()
        {
            _nodeContainer = new Lazy<NodeContainer>(CreateNodeContainer);
        }

        public NodeContainer NodeContainer => _nodeContainer.Value;

        /// <summary>
        /// The concrete <see cref="PortalControllerBase"/> types of the loaded assemblies.
        /// </summary>
        public List<Type> FindAllControllerBaseTypesIncludingAssemblies()
        {
            return Types.FindTypesWithInterface(typeof(PortalControllerBase)).Where(t => t.IsClass && !t.IsAbstract).ToList();
        }

        private NodeContainer CreateNodeContainer()
        {
            var container = new NodeContainer();
            foreach (var type in FindAllControllerBaseTypesIncludingAssemblies())
            {
                var authorization = AuthorizationRequiredAttribute.Of(type);
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    var node = method.GetCustomAttribute<PortalNodeAttribute>();
                    if (node == null)
                        continue;
                    container.NodeByAttribute[node] = new PortalSiteNode
                    {
                        Node = node,
                        Controller = CmsUrlHelperExtensions.ControllerName(type),
                        Action = method.GetCustomAttribute<ActionNameAttribute>()?.Name ?? method.Name,
                        AuthorizationAttribute = authorization
                    };
                }
            }
            return container;
        }
    }
}
