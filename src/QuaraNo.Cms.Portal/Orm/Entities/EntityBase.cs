using System.Runtime.CompilerServices;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// A row of a table; <see cref="Id"/> is null until the row is stored.
    /// </summary>
    public interface iEntity
    {
        uint? Id { get; set; }
    }

    /// <summary>
    /// Names the table of an entity class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EntityTableAttribute : Attribute
    {
        public EntityTableAttribute(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>
    /// Base of the entities: values live in a dictionary, so the members that were set (null
    /// included) are known, and an update writes only those.
    /// </summary>
    public abstract class EntityBase : iEntity
    {
        readonly Dictionary<string, object> _values = new();

        public uint? Id { get => Get<uint?>(); set => Set(value); }

        /// <summary>
        /// The names of the members that were set.
        /// </summary>
        internal IReadOnlyCollection<string> SetMembers => _values.Keys;

        public bool Exists() => Id != null;

        protected T Get<T>([CallerMemberName] string name = null) => _values.TryGetValue(name, out var value) ? (T)value : default;

        protected void Set<T>(T value, [CallerMemberName] string name = null) => _values[name] = value;
    }

    /// <summary>
    /// The outcome of a write.
    /// </summary>
    public class EntityResult
    {
        public bool OK { get; set; }

        public Exception Exception { get; set; }
    }
}
