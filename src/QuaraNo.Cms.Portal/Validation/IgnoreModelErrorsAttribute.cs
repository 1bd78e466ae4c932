using Microsoft.AspNetCore.Mvc.Filters;

namespace QuaraNo.Cms.Validation
{
    /// <summary>
    /// Removes the model-state entries of the named members (at any depth, e.g. <c>Email</c> and
    /// <c>model.Email</c>) before the action runs, so their errors do not count.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true)]
    public class IgnoreModelErrorsAttribute : ActionFilterAttribute
    {
        private readonly string[] _names;

        public IgnoreModelErrorsAttribute(params string[] names)
        {
            _names = names;
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var modelState = context.ModelState;
            foreach (var key in modelState.Keys.Where(k => _names.Any(n => k == n || k.EndsWith("." + n))).ToList())
            {
                modelState.Remove(key);
            }
        }
    }
}
