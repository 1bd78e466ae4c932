using System.Data.Common;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Which data provider to use and where the database is.
    /// </summary>
    public class EntityProviderHandlerSettings
    {
        public static EntityProviderHandlerSettings Create() => new();

        /// <summary>
        /// Assembly-qualified type name of an <see cref="IEntityDataAccessProvider"/>.
        /// </summary>
        public string EntityDataProviderType { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Writes each SQL text to the trace listeners.
        /// </summary>
        public bool SqlDebug { get; set; }
    }

    /// <summary>
    /// Opens connections to one database.
    /// </summary>
    public interface IEntityDataAccessProvider
    {
        /// <summary>
        /// A new, opened connection.
        /// </summary>
        DbConnection CreateConnection();

        EntityResult TestConnection();
    }

    public interface IEntityProviderHandler
    {
        IEntityDataAccessProvider DataAccessProvider { get; }

        EntityProviderHandlerSettings Settings { get; }
    }

    /// <summary>
    /// Builds the data provider that the settings name; <see cref="RegisterGlobal"/> makes it the one
    /// that <see cref="EntityHelper.Create"/> uses.
    /// </summary>
    public class EntityProviderHandler : IEntityProviderHandler
    {
        static volatile IEntityProviderHandler _global;

        public EntityProviderHandler(EntityProviderHandlerSettings settings)
        {
            Settings = settings;
            var type = GetType(settings.EntityDataProviderType)
                ?? throw new TypeLoadException($"Entity data provider {settings.EntityDataProviderType} not found");
            DataAccessProvider = (IEntityDataAccessProvider)Activator.CreateInstance(type, settings);
        }

        /// <summary>
        /// The provider registered last by <see cref="RegisterGlobal"/>.
        /// </summary>
        public static IEntityProviderHandler Global => _global ?? throw new InvalidOperationException("No global entity provider registered");

        public IEntityDataAccessProvider DataAccessProvider { get; }

        public EntityProviderHandlerSettings Settings { get; }

        /// <summary>
        /// Replaces the process-wide provider with this one.
        /// </summary>
        public EntityProviderHandler RegisterGlobal()
        {
            _global = this;
            return this;
        }

        /// <summary>
        /// The type of an assembly-qualified (or full) name, searched in the loaded assemblies too.
        /// </summary>
        public static Type GetType(string assemblyQualifiedName)
        {
            if (string.IsNullOrEmpty(assemblyQualifiedName))
                return null;
            var type = Type.GetType(assemblyQualifiedName, false);
            if (type != null)
                return type;
            var fullName = assemblyQualifiedName.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
        }
    }
}
