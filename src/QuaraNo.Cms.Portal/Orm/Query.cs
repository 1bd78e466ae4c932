using System.Text;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm
{
    /// <summary>
    /// A SELECT over a table, its LEFT JOINs, conditions (ANDed), fields, order and limit. Selected
    /// columns are aliased <c>table.column</c>, so equal column names of two tables never clash.
    /// </summary>
    public class Query
    {
        readonly List<EntityRelation> _joins = new();
        readonly List<Condition> _conditions = new();
        readonly List<EntityField> _fields = new();
        readonly List<(EntityField Field, bool Descending)> _orders = new();
        int? _limit;

        internal EntityTable Table { get; private set; }

        public Query SetTable(EntityTable table)
        {
            Table = table;
            return this;
        }

        /// <summary>
        /// LEFT JOINs the side of the relation that is not yet in the query.
        /// </summary>
        public Query AddJoin(EntityRelation relation)
        {
            _joins.Add(relation);
            return this;
        }

        public Query AddCondition(Condition condition)
        {
            if (condition is not null)
                _conditions.Add(condition);
            return this;
        }

        /// <summary>
        /// Selects all columns of the table.
        /// </summary>
        public Query AddField(EntityTable table)
        {
            _fields.AddRange(table.Fields);
            return this;
        }

        public Query AddField(EntityField field)
        {
            _fields.Add(field);
            return this;
        }

        public Query AddOrder(EntityField field, bool descending = false)
        {
            _orders.Add((field, descending));
            return this;
        }

        public Query AddLimit(int limit)
        {
            _limit = limit;
            return this;
        }

        /// <summary>
        /// Selects the fields that the projector maps; those whose table the query lacks are left out.
        /// </summary>
        public Query AddGroupingAndFields<T>(EntityProjector<T> projector) where T : class, new()
        {
            _fields.AddRange(projector.Fields);
            return this;
        }

        /// <summary>
        /// The tables of the query in join order, and the FROM/JOIN/WHERE text.
        /// </summary>
        internal string From(SqlParameters parameters, out List<EntityTable> tables)
        {
            if (Table == null)
                throw new InvalidOperationException("Query has no table");
            tables = new List<EntityTable> { Table };
            var sql = new StringBuilder(" FROM ").Append(Table.Sql);
            foreach (var join in _joins)
            {
                var (known, added) = tables.Contains(join.Left.Table) ? (join.Left, join.Right) : (join.Right, join.Left);
                tables.Add(added.Table);
                sql.Append(" LEFT JOIN ").Append(added.Table.Sql).Append(" ON ").Append(known.Sql).Append(" = ").Append(added.Sql);
            }
            if (_conditions.Count > 0)
                sql.Append(" WHERE ").AppendJoin(" AND ", _conditions.Select(c => c.Render(parameters)));
            return sql.ToString();
        }

        /// <summary>
        /// The SELECT text; <paramref name="include"/>'s columns are selected as well when it is in the query.
        /// </summary>
        internal string Select(SqlParameters parameters, EntityTable include = null)
        {
            var from = From(parameters, out var tables);
            var fields = _fields.Concat(include?.Fields ?? Enumerable.Empty<EntityField>()).Where(f => tables.Contains(f.Table)).Distinct().ToList();
            if (fields.Count == 0)
                fields.AddRange(Table.Fields);
            var sql = new StringBuilder("SELECT ").AppendJoin(", ", fields.Select(f => f.Sql + " AS " + EntityTable.Quote(f.Alias))).Append(from);
            if (_orders.Count > 0)
                sql.Append(" ORDER BY ").AppendJoin(", ", _orders.Select(o => o.Field.Sql + (o.Descending ? " DESC" : "")));
            if (_limit != null)
                sql.Append(" LIMIT ").Append(parameters.Add(_limit));
            return sql.ToString();
        }
    }
}
