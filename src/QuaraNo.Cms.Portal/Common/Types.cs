using System.Reflection;

namespace QuaraNo.Common
{
    /// <summary>
    /// Type discovery over the loaded assemblies.
    /// </summary>
    public static class Types
    {
        /// <summary>
        /// Every type in the loaded, non-dynamic assemblies that implements the interface or derives
        /// from the class <paramref name="type"/>, the type itself excluded.
        /// </summary>
        public static IEnumerable<Type> FindTypesWithInterface(Type type) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
                .Where(t => t != type && type.IsAssignableFrom(t));

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
            catch
            {
                return Type.EmptyTypes;
            }
        }
    }
}
