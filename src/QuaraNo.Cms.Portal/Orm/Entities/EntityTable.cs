using System.Collections;
using System.Globalization;
using System.Reflection;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// The table of an entity type: its name and its columns, the public read/write properties of a
    /// supported type (the column name is the property name).
    /// </summary>
    public class EntityTable
    {
        static readonly Dictionary<Type, EntityTable> _tables = new();

        EntityTable(Type type)
        {
            EntityType = type;
            Name = type.GetCustomAttribute<EntityTableAttribute>(true)?.Name
                ?? throw new InvalidOperationException($"{type.FullName} has no [EntityTable] attribute");
            Fields = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && SqlType(p.PropertyType) != null)
                .OrderBy(p => p.Name == nameof(iEntity.Id) ? 0 : 1)
                .Select(p => new EntityField(this, p)).ToList();
        }

        public string Name { get; }

        public Type EntityType { get; }

        public IReadOnlyList<EntityField> Fields { get; }

        /// <summary>
        /// The column <paramref name="name"/>.
        /// </summary>
        public EntityField this[string name] => Fields.FirstOrDefault(f => f.Name == name)
            ?? throw new ArgumentException($"Table {Name} has no column {name}", nameof(name));

        internal string Sql => Quote(Name);

        /// <summary>
        /// The one table instance of an entity type.
        /// </summary>
        public static EntityTable Get(Type entityType)
        {
            lock (_tables)
            {
                if (!_tables.TryGetValue(entityType, out var table))
                    _tables[entityType] = table = new EntityTable(entityType);
                return table;
            }
        }

        public static EntityTable Get<T>() where T : iEntity => Get(typeof(T));

        internal static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// The SQLite column type of a property type, null when the type is not a column type.
        /// </summary>
        internal static string SqlType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum || t == typeof(uint) || t == typeof(int) || t == typeof(long) || t == typeof(bool))
                return "INTEGER";
            if (t == typeof(double))
                return "REAL";
            if (t == typeof(decimal))
                return "NUMERIC";
            return t == typeof(string) || t == typeof(DateTime) || t == typeof(Guid) ? "TEXT" : null;
        }

        /// <summary>
        /// A value as it is bound to a parameter: Guid as text, enums as numbers, null as DBNull.
        /// </summary>
        internal static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            Guid g => g.ToString(),
            Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
            _ => value
        };

        /// <summary>
        /// A value as read from the database, converted to <paramref name="type"/>.
        /// </summary>
        internal static object FromDb(object value, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull)
                return t.IsValueType && t == type ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(value))
                return value;
            if (t == typeof(Guid))
                return value is byte[] b ? new Guid(b) : Guid.Parse(value.ToString());
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (t == typeof(DateTime) && value is string s)
                return DateTime.Parse(s, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A column of an entity table; comparing it with a value gives a <see cref="Condition"/>.
    /// </summary>
    public class EntityField
    {
        internal EntityField(EntityTable table, PropertyInfo property)
        {
            Table = table;
            Property = property;
        }

        public EntityTable Table { get; }

        public string Name => Property.Name;

        internal PropertyInfo Property { get; }

        /// <summary>
        /// The name a query selects this column under, unique over tables.
        /// </summary>
        internal string Alias => Table.Name + "." + Name;

        internal string Sql => Table.Sql + "." + EntityTable.Quote(Name);

        static Condition Compare(EntityField field, string op, object value) => new(p => value switch
        {
            EntityField other => $"{field.Sql} {op} {other.Sql}",
            null when op == "=" => $"{field.Sql} IS NULL",
            null when op == "<>" => $"{field.Sql} IS NOT NULL",
            _ => $"{field.Sql} {op} {p.Add(value)}"
        });

        /// <summary>Equal to the value; <c>== null</c> gives IS NULL.</summary>
        public static Condition operator ==(EntityField field, object value) => Compare(field, "=", value);

        public static Condition operator !=(EntityField field, object value) => Compare(field, "<>", value);

        public static Condition operator <(EntityField field, object value) => Compare(field, "<", value);

        public static Condition operator >(EntityField field, object value) => Compare(field, ">", value);

        public static Condition operator <=(EntityField field, object value) => Compare(field, "<=", value);

        public static Condition operator >=(EntityField field, object value) => Compare(field, ">=", value);

        /// <summary>
        /// The column holds one of the values (no values: nothing matches).
        /// </summary>
        public Condition In(IEnumerable values) => new(p =>
        {
            var names = values.Cast<object>().Select(p.Add).ToList();
            return names.Count == 0 ? "0 = 1" : $"{Sql} IN ({string.Join(", ", names)})";
        });

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => Alias.GetHashCode();

        public override string ToString() => Alias;
    }

    /// <summary>
    /// A WHERE condition; <c>&amp;</c> and <c>|</c> combine them.
    /// </summary>
    public class Condition
    {
        readonly Func<SqlParameters, string> _render;

        internal Condition(Func<SqlParameters, string> render) => _render = render;

        internal string Render(SqlParameters parameters) => _render(parameters);

        public static Condition operator &(Condition a, Condition b) =>
            a is null ? b : b is null ? a : new(p => $"({a.Render(p)} AND {b.Render(p)})");

        public static Condition operator |(Condition a, Condition b) =>
            a is null ? b : b is null ? a : new(p => $"({a.Render(p)} OR {b.Render(p)})");
    }

    /// <summary>
    /// Two columns that join two tables.
    /// </summary>
    public class EntityRelation
    {
        public EntityRelation(EntityField left, EntityField right)
        {
            Left = left;
            Right = right;
        }

        public EntityField Left { get; }

        public EntityField Right { get; }
    }

    /// <summary>
    /// The values of one SQL text, named @p0, @p1, ...
    /// </summary>
    internal class SqlParameters : List<object>
    {
        public new string Add(object value)
        {
            base.Add(EntityTable.ToDb(value));
            return "@p" + (Count - 1);
        }
    }
}
