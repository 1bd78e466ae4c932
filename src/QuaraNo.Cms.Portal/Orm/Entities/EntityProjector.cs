using System.Collections;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// On a model property: with a field attribute, the key that rows are grouped by
    /// (<c>isRootKey</c> on the root model); on a <c>List&lt;X&gt;</c>, a nested list filled from
    /// the same rows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityProjectorAttribute : Attribute
    {
        public EntityProjectorAttribute(bool isRootKey = false) => IsRootKey = isRootKey;

        public bool IsRootKey { get; }
    }

    /// <summary>
    /// Maps a model property to a column of an entity table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EntityFieldAttribute : Attribute
    {
        public EntityFieldAttribute(Type entityType, string column)
        {
            EntityType = entityType;
            Column = column;
        }

        public Type EntityType { get; }

        public string Column { get; }

        public EntityField Field => EntityTable.Get(EntityType)[Column];
    }

    /// <summary>
    /// Projects the rows of a (joined) query onto models: the properties with a field attribute take
    /// their column's value, functions added with <see cref="Add{TValue}"/> fill any other member,
    /// and rows are grouped into models and nested lists by their <see cref="EntityProjectorAttribute"/> keys.
    /// </summary>
    public class EntityProjector<T> where T : class, new()
    {
        readonly Node _root = new(typeof(T));

        /// <summary>
        /// The columns that the model's field attributes map.
        /// </summary>
        internal IEnumerable<EntityField> Fields => _root.Fields();

        /// <summary>
        /// A projector of the model's field attributes.
        /// </summary>
        public static EntityProjector<T> CreateFromModel()
        {
            var projector = new EntityProjector<T>();
            projector._root.FromModel();
            return projector;
        }

        /// <summary>
        /// Fills the member (a path that may go through list indexers and nested objects) of every
        /// item at that place with the function's value, called with the root model and the row's
        /// values; missing intermediate objects are created.
        /// </summary>
        public EntityProjector<T> Add<TValue>(Expression<Func<T, TValue>> member, Func<T, IDictionary<string, object>, TValue> function)
        {
            var node = _root;
            var path = new List<PropertyInfo>();
            foreach (var (property, each) in Parse(member.Body))
            {
                path.Add(property);
                if (!each)
                    continue;
                var child = node.Children.FirstOrDefault(c => c.Path.SequenceEqual(path)).Node;
                if (child == null)
                    node.Children.Add((path.ToArray(), child = new Node(ItemType(property.PropertyType))));
                node = child;
                path.Clear();
            }
            if (path.Count == 0)
                throw new ArgumentException("The member path ends on a list item", nameof(member));
            node.Mappings.RemoveAll(m => m.Path.SequenceEqual(path));
            node.Mappings.Add(new Mapping(path.ToArray(), null, (root, values) => function((T)root, values)));
            return this;
        }

        /// <summary>
        /// Runs the query and groups its rows into models. Fields whose table is not in the query stay unset.
        /// </summary>
        public List<T> Merge(EntityHelper helper, Query query)
        {
            var result = new List<T>();
            var index = new Dictionary<string, Entry>();
            foreach (var row in helper.Rows(query))
                _root.Merge(result, index, row, null);
            return result;
        }

        static List<(PropertyInfo Property, bool Each)> Parse(Expression expression)
        {
            var segments = new List<(PropertyInfo, bool)>();
            while (expression is not ParameterExpression)
            {
                switch (expression)
                {
                    case UnaryExpression { NodeType: ExpressionType.Convert } convert:
                        expression = convert.Operand;
                        break;
                    case MemberExpression { Member: PropertyInfo property } member:
                        segments.Insert(0, (property, false));
                        expression = member.Expression;
                        break;
                    case MethodCallExpression { Method.Name: "get_Item", Object: MemberExpression { Member: PropertyInfo list } listMember }:
                        segments.Insert(0, (list, true));
                        expression = listMember.Expression;
                        break;
                    default:
                        throw new ArgumentException($"Unsupported member path {expression}");
                }
            }
            return segments;
        }

        /// <summary>
        /// X of a property type that a <c>List&lt;X&gt;</c> can be assigned to, else null.
        /// </summary>
        static Type ItemType(Type type) =>
            type.IsGenericType && type.GetGenericArguments() is [var item] && type.IsAssignableFrom(typeof(List<>).MakeGenericType(item)) ? item : null;

        /// <summary>
        /// The object at the path below <paramref name="target"/>, created when missing.
        /// </summary>
        static object Walk(object target, IEnumerable<PropertyInfo> path)
        {
            foreach (var property in path)
            {
                var next = property.GetValue(target);
                if (next == null)
                {
                    var type = ItemType(property.PropertyType) is { } item ? typeof(List<>).MakeGenericType(item) : property.PropertyType;
                    property.SetValue(target, next = Activator.CreateInstance(type));
                }
                target = next;
            }
            return target;
        }

        /// <summary>
        /// Sets one member from a column or a function.
        /// </summary>
        record Mapping(PropertyInfo[] Path, EntityField Field, Func<object, IDictionary<string, object>, object> Function)
        {
            public bool TryGet(object root, Dictionary<string, object> row, out object value)
            {
                if (Field is null)
                {
                    value = Function(root, row);
                    return true;
                }
                var found = row.TryGetValue(Field.Alias, out value);
                if (found)
                    value = EntityTable.FromDb(value, Path[^1].PropertyType);
                return found;
            }

            public void Apply(object target, object root, Dictionary<string, object> row)
            {
                if (TryGet(root, row, out var value))
                    Path[^1].SetValue(Walk(target, Path[..^1]), value);
            }
        }

        /// <summary>
        /// A model (or list item) seen so far, with the index of its nested lists' items.
        /// </summary>
        class Entry
        {
            public object Item;
            public readonly Dictionary<Node, Dictionary<string, Entry>> Children = new();
        }

        /// <summary>
        /// A model type: its mappings, its key and its nested lists.
        /// </summary>
        class Node
        {
            public Node(Type type) => Type = type;

            public Type Type { get; }

            public Mapping Key { get; private set; }

            public List<Mapping> Mappings { get; } = new();

            public List<(PropertyInfo[] Path, Node Node)> Children { get; } = new();

            public void FromModel()
            {
                foreach (var property in Type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
                {
                    var field = property.GetCustomAttribute<EntityFieldAttribute>(true);
                    var projector = property.GetCustomAttribute<EntityProjectorAttribute>(true);
                    if (field != null)
                    {
                        var mapping = new Mapping(new[] { property }, field.Field, null);
                        Mappings.Add(mapping);
                        if (projector != null && (Key == null || projector.IsRootKey))
                            Key = mapping;
                    }
                    else if (projector != null && ItemType(property.PropertyType) is { } item)
                    {
                        var child = new Node(item);
                        child.FromModel();
                        Children.Add((new[] { property }, child));
                    }
                }
            }

            public IEnumerable<EntityField> Fields() =>
                Mappings.Where(m => m.Field is not null).Select(m => m.Field).Concat(Children.SelectMany(c => c.Node.Fields()));

            /// <summary>
            /// Finds or adds the item of the row in <paramref name="list"/> (by key, or by the whole row
            /// without a key; a null key adds nothing), then merges the row into its nested lists.
            /// </summary>
            public void Merge(IList list, Dictionary<string, Entry> index, Dictionary<string, object> row, object root)
            {
                string key;
                if (Key == null)
                    key = string.Join("\u001f", row.Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
                else if (Key.TryGet(root, row, out var value) && value != null)
                    key = Convert.ToString(value, CultureInfo.InvariantCulture);
                else
                    return;
                if (!index.TryGetValue(key, out var entry))
                {
                    index[key] = entry = new Entry { Item = Activator.CreateInstance(Type) };
                    list.Add(entry.Item);
                    foreach (var child in Children)
                        Walk(entry.Item, child.Path);
                    foreach (var mapping in Mappings)
                        mapping.Apply(entry.Item, root ?? entry.Item, row);
                }
                foreach (var (path, node) in Children)
                {
                    if (!entry.Children.TryGetValue(node, out var childIndex))
                        entry.Children[node] = childIndex = new();
                    node.Merge((IList)Walk(entry.Item, path), childIndex, row, root ?? entry.Item);
                }
            }
        }
    }
}
