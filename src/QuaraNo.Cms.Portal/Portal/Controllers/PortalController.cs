/*
 * Renders the portal's home view from the node service's nodes. Hidden nodes are dropped, and the
 * rest are sorted by Order and grouped by tab group.
 */
using Microsoft.AspNetCore.Mvc;

namespace QuaraNo.Cms.Portal.Controllers
{
    /// <summary>
    /// The portal's home: its visible nodes by tab group.
    /// </summary>
    [Route("cms/portal")]
    public class PortalController : PortalControllerBase
    {
        private readonly ICmsPortalNodeService _nodeService;

        public PortalController(CmsRequestContext requestContext, ICmsPortalNodeService nodeService) : base(requestContext)
        {
            _nodeService = nodeService;
        }

        [HttpGet("")]
        public IActionResult Index()
        {
            // GroupBy keeps source order inside each group, so each tab lists its nodes by Order.
            // Nodes without a tab group share the empty-string group.
            var tabs = _nodeService.NodeContainer.NodeByAttribute.Values
                .Where(n => !n.Node.Hide)
                .OrderBy(n => n.Node.Order)
                .GroupBy(n => n.Node.Tabgroup ?? "")
                .ToList();
            return View("~/Portal/Views/Portal/Index.cshtml", tabs);
        }
    }
}
