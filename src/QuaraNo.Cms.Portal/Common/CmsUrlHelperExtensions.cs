using System.Linq.Expressions;
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Common;

namespace QuaraNo.Cms
{
    /// <summary>
    /// Addresses of actions, files and canonical pages.
    /// </summary>
    public static class CmsUrlHelperExtensions
    {
        /// <summary>
        /// The address of the action that the expression calls, e.g. <c>c => c.Login()</c>.
        /// </summary>
        public static string Action<TController>(this IUrlHelper urlHelper, Expression<Func<TController, object>> action) where TController : Controller
        {
            var body = action.Body is UnaryExpression unary ? unary.Operand : action.Body;
            if (body is not MethodCallExpression call)
            {
                throw new ArgumentException("The expression must call an action", nameof(action));
            }
            var actionName = call.Method.GetCustomAttribute<ActionNameAttribute>()?.Name ?? call.Method.Name;
            return urlHelper.Action(actionName, ControllerName(typeof(TController)));
        }

        /// <summary>
        /// The controller's route name: its type's name without "Controller".
        /// </summary>
        public static string ControllerName(Type controller) =>
            controller.Name.EndsWith("Controller") ? controller.Name[..^"Controller".Length] : controller.Name;

        /// <summary>
        /// The absolute address of the path on the host name, e.g. http://www.example.com/path.
        /// </summary>
        public static string Canonical(this IUrlHelper urlHelper, CmsRequestContext requestContext, HttpProtocols protocol, IDomainDnsEntity domainDns, string virtualPath)
        {
            var path = urlHelper.Content(string.IsNullOrEmpty(virtualPath) ? "~/" : virtualPath);
            if (!path.StartsWith("/"))
            {
                path = "/" + path;
            }
            return $"{protocol.ToString().ToLowerInvariant()}://{domainDns.Dns}{path}";
        }

        /// <summary>
        /// The escaped address of a file below the web root.
        /// </summary>
        public static string Content(this IUrlHelper urlHelper, FileInfo file)
        {
            var applicationInfo = urlHelper.ActionContext.HttpContext.RequestServices.GetService<CmsApplicationInfo>();
            var relative = Path.GetRelativePath(applicationInfo.WebRootPath, file.FullName).Replace('\\', '/');
            var escaped = string.Join("/", relative.Split('/').Select(Uri.EscapeDataString));
            return urlHelper.Content("~/" + escaped);
        }
    }
}
