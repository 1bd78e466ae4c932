using System.Reflection;

namespace QuaraNo.Cms
{
    /// <summary>
    /// Whether an action, or every action of a controller, needs a signed-in account (401
    /// without one, 419 when the session expired). The nearest one counts: the action's, else
    /// the controller's, else its base classes' in order.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class AuthorizationRequiredAttribute : Attribute
    {
        public AuthorizationRequiredAttribute(bool required = true)
        {
            Required = required;
        }

        public bool Required { get; }

        /// <summary>
        /// The nearest attribute of the type or its base classes, or null.
        /// </summary>
        public static AuthorizationRequiredAttribute Of(Type type)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var attribute = current.GetCustomAttributes<AuthorizationRequiredAttribute>(false).FirstOrDefault();
                if (attribute != null)
                    return attribute;
            }
            return null;
        }

        /// <summary>
        /// The action's own attribute, else its controller's.
        /// </summary>
        public static AuthorizationRequiredAttribute Of(MethodInfo action, Type controller) =>
            action.GetCustomAttribute<AuthorizationRequiredAttribute>(true) ?? Of(controller);
    }

    /// <summary>
    /// On a controller: its own authorization, in place of its base class's.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class OverrideAuthorizationAttribute : AuthorizationRequiredAttribute
    {
        public OverrideAuthorizationAttribute(bool required = true) : base(required)
        {
        }
    }
}
