using Microsoft.AspNetCore.Mvc;

namespace QuaraNo.Cms
{
    /// <summary>
    /// One controller action and its address.
    /// </summary>
    public class CmsEndpointModel
    {
        public string Controller { get; set; }

        public string Action { get; set; }

        /// <summary>
        /// The action's address; null when its route needs values that are not known.
        /// </summary>
        public string Url { get; set; }
    }

    /// <summary>
    /// Lists the host's controller actions with their addresses.
    /// </summary>
    public interface ICmsEndpointHelper
    {
        List<CmsEndpointModel> GetEndpoints(CmsRequestContext context, IUrlHelper urlHelper);
    }

    /// <inheritdoc />
    public class CmsEndpointHelper : ICmsEndpointHelper
    {
        private readonly CmsService _cmsService;

        public CmsEndpointHelper(CmsService cmsService)
        {
            _cmsService = cmsService;
        }

        public List<CmsEndpointModel> GetEndpoints(CmsRequestContext context, IUrlHelper urlHelper)
        {
            return _cmsService.GetActions(context.Services)
                .Select(a => new CmsEndpointModel
                {
                    Controller = a.ControllerName,
                    Action = a.ActionName,
                    Url = urlHelper.Action(a.ActionName, a.ControllerName),
                })
                .OrderBy(e => e.Controller).ThenBy(e => e.Action)
                .ToList();
        }
    }
}
