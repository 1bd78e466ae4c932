/*
 * Reads and writes entities through one lazily created connection taken from the handler's data
 * provider. Writes build INSERT, UPDATE and DELETE text from an EntityTable's fields, and reads
 * fill entities from rows keyed by column alias. Every value is added to a SqlParameters list,
 * which hands back its placeholder name; Command then binds the list to @p0, @p1 and so on in list
 * order. A transaction begun with Transaction() is attached to each later command until Commit,
 * Rollback or Dispose ends it, so it must be begun before the writes it should cover.
 */
using System.Data.Common;
using System.Diagnostics;
using System.Text;

namespace QuaraNo.Orm.Entities
{
    /// <summary>
    /// Reads and writes entities over its own connection (opened on first use), optionally in one
    /// transaction; disposing rolls back a transaction that is still open. Every value goes to SQL as
    /// a parameter.
    /// </summary>
    public class EntityHelper : IDisposable
    {
        readonly IEntityProviderHandler _handler;
        DbConnection _connection;
        DbTransaction _transaction;

        public EntityHelper(IEntityProviderHandler handler) => _handler = handler;

        /// <summary>
        /// A helper on the global provider.
        /// </summary>
        public static EntityHelper Create() => new(EntityProviderHandler.Global);

        /// <summary>
        /// The interface documents CreateConnection as giving an already opened connection, which
        /// is why nothing here calls Open.
        /// </summary>
        DbConnection Connection => _connection ??= _handler.DataAccessProvider.CreateConnection();

        #region Transactions

        /// <summary>
        /// Begins a transaction unless one is open.
        /// </summary>
        public void Transaction() => _transaction ??= Connection.BeginTransaction();

        public void Commit()
        {
            _transaction?.Commit();
            EndTransaction();
        }

        public void Rollback()
        {
            _transaction?.Rollback();
            EndTransaction();
        }

        void EndTransaction()
        {
            // Clearing the field lets a later Transaction() begin a new transaction, since its ??=
            // only acts on null.
            _transaction?.Dispose();
            _transaction = null;
        }

        public void Dispose()
        {
            // Rollback does nothing when no transaction is open, so work already committed is
            // kept; the finally block still disposes the connection if the rollback throws.
            try
            {
                Rollback();
            }
            finally
            {
                _connection?.Dispose();
                _connection = null;
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Inserts the entity when its Id is null (and sets the Id), else updates its set members.
        /// </summary>
        public EntityResult Save(iEntity entity)
        {
            try
            {
                var table = EntityTable.Get(entity.GetType());
                // Id is left out of the column list: an insert lets the database assign it, and an
                // update uses it only in the WHERE clause.
                var fields = Members(table, entity).Where(f => f.Name != nameof(iEntity.Id)).ToList();
                var parameters = new SqlParameters();
                if (entity.Id == null)
                {
                    // Example: with Title and Rank set, this gives INSERT INTO "T" ("Title",
                    // "Rank") VALUES (@p0, @p1). With nothing set, DEFAULT VALUES is used.
                    var sql = fields.Count == 0 ? $"INSERT INTO {table.Sql} DEFAULT VALUES"
                        : $"INSERT INTO {table.Sql} ({string.Join(", ", fields.Select(f => EntityTable.Quote(f.Name)))}) VALUES ({string.Join(", ", fields.Select(f => parameters.Add(f.Property.GetValue(entity))))})";
                    // The SQLite function last_insert_rowid gives the new row's id on this same
                    // connection. Assigning it through Id also adds Id to an EntityBase's set
                    // members.
                    entity.Id = Convert.ToUInt32(Scalar(sql + "; SELECT last_insert_rowid()", parameters));
                    return new EntityResult { OK = true };
                }
                // No set members counts as success and sends no SQL. The Id condition renders only
                // inside Update, after the SET values, so with two fields it takes @p2.
                return new EntityResult { OK = fields.Count == 0 || Update(table, entity, fields, table["Id"] == entity.Id, parameters) > 0 };
            }
            catch (Exception e)
            {
                // Errors are returned inside the result rather than thrown, and OK stays false.
                return new EntityResult { Exception = e };
            }
        }

        public EntityResult Delete(iEntity entity)
        {
            try
            {
                var table = EntityTable.Get(entity.GetType());
                // OK only when at least one row was removed.
                return new EntityResult { OK = Delete(table, table["Id"] == entity.Id) > 0 };
            }
            catch (Exception e)
            {
                return new EntityResult { Exception = e };
            }
        }

        /// <summary>
        /// Deletes the rows that match (all rows without a condition); gives the count.
        /// </summary>
        public int DeleteEntities<T>(Condition condition = null) where T : class, iEntity, new() => Delete(EntityTable.Get<T>(), condition);

        /// <summary>
        /// Sets the members that were set on <paramref name="values"/> (null included) on every row
        /// that matches; gives the count.
        /// </summary>
        public int UpdateDirect<T>(T values, Condition condition) where T : class, iEntity, new()
        {
            var table = EntityTable.Get<T>();
            // A null condition leaves out the WHERE clause, so every row of the table is updated.
            return Update(table, values, Members(table, values).Where(f => f.Name != nameof(iEntity.Id)).ToList(), condition, new SqlParameters());
        }

        /// <summary>
        /// As <see cref="UpdateDirect{T}(T, Condition)"/>, on the rows of T's table that the query selects.
        /// </summary>
        public int UpdateDirect<T>(T values, Query query) where T : class, iEntity, new()
        {
            var table = EntityTable.Get<T>();
            var parameters = new SqlParameters();
            var fields = Members(table, values).Where(f => f.Name != nameof(iEntity.Id)).ToList();
            // InQuery renders the query's FROM text straight away, so the query's values get the
            // first parameter numbers. The SET values follow them, and the returned condition adds
            // none, so one shared list keeps every name matched to its value.
            return Update(table, values, fields, InQuery(table, query, parameters), parameters);
        }

        int Update(EntityTable table, iEntity values, List<EntityField> fields, Condition condition, SqlParameters parameters)
        {
            // Nothing to set means no statement is run and the count is 0.
            if (fields.Count == 0)
                return 0;
            var sql = new StringBuilder("UPDATE ").Append(table.Sql).Append(" SET ")
                .AppendJoin(", ", fields.Select(f => EntityTable.Quote(f.Name) + " = " + parameters.Add(f.Property.GetValue(values))));
            if (condition is not null)
                sql.Append(" WHERE ").Append(condition.Render(parameters));
            return Execute(sql.ToString(), parameters);
        }

        int Delete(EntityTable table, Condition condition)
        {
            var parameters = new SqlParameters();
            return Execute($"DELETE FROM {table.Sql}" + (condition is null ? "" : " WHERE " + condition.Render(parameters)), parameters);
        }

        /// <summary>
        /// Id IN (the ids of the table that the query selects).
        /// </summary>
        static Condition InQuery(EntityTable table, Query query, SqlParameters parameters)
        {
            var from = query.From(parameters, out var tables);
            // The ids are selected from this table, so the query must join it.
            if (!tables.Contains(table))
                throw new ArgumentException($"Query does not hold table {table.Name}", nameof(query));
            // The condition ignores its parameter argument, because the FROM text was already
            // rendered with the shared parameters above.
            return new Condition(_ => $"{table["Id"].Sql} IN (SELECT {table["Id"].Sql}{from})");
        }

        /// <summary>
        /// Entities that do not derive from EntityBase write every field, so members never assigned
        /// are written with their default values.
        /// </summary>
        static IEnumerable<EntityField> Members(EntityTable table, iEntity entity) =>
            entity is EntityBase b ? table.Fields.Where(f => b.SetMembers.Contains(f.Name)) : table.Fields;

        #endregion

        #region Reading

        public T FetchEntity<T>(Condition condition) where T : class, iEntity, new() =>
            FetchCollection<T>(new Query().SetTable(EntityTable.Get<T>()).AddCondition(condition).AddLimit(1)).FirstOrDefault();

        public T FetchEntity<T>(Query query) where T : class, iEntity, new() => FetchCollection<T>(query).FirstOrDefault();

        /// <summary>
        /// The entity the condition selects; when there is none, the new one saved and given back.
        /// </summary>
        public T FetchOrCreate<T>(Condition condition, Func<T> create) where T : class, iEntity, new()
        {
            var entity = FetchEntity<T>(condition);
            if (entity == null)
            {
                entity = create();
                // The Save result is not checked. If the insert fails, the entity comes back with
                // a null Id.
                Save(entity);
            }
            return entity;
        }

        /// <summary>
        /// The cast is needed because a bare null would match both the Condition and the Query
        /// overloads.
        /// </summary>
        public List<T> FetchCollection<T>() where T : class, iEntity, new() => FetchCollection<T>((Condition)null);

        public List<T> FetchCollection<T>(Condition condition) where T : class, iEntity, new() =>
            FetchCollection<T>(new Query().SetTable(EntityTable.Get<T>()).AddCondition(condition));

        /// <summary>
        /// Runs the query and fills a T from T's own table's columns of each row.
        /// </summary>
        public List<T> FetchCollection<T>(Query query) where T : class, iEntity, new()
        {
            var table = EntityTable.Get<T>();
            var parameters = new SqlParameters();
            // Each field is looked up in the row by its alias. A column absent from the query
            // leaves that property at the default of new T().
            return Rows(query.Select(parameters, table), parameters).Select(row =>
            {
                var entity = new T();
                foreach (var field in table.Fields)
                {
                    // FromDb converts the stored value. For example, an INTEGER read as a long is
                    // changed to a uint for Id, and NULL becomes null for nullable types or the
                    // type's default otherwise.
                    if (row.TryGetValue(field.Alias, out var value))
                        field.Property.SetValue(entity, EntityTable.FromDb(value, field.Property.PropertyType));
                }
                return entity;
            }).ToList();
        }

        public int Count<T>(Condition condition) where T : class, iEntity, new()
        {
            var parameters = new SqlParameters();
            // The list of joined tables is not needed for a count, so it is discarded.
            var from = new Query().SetTable(EntityTable.Get<T>()).AddCondition(condition).From(parameters, out _);
            return Convert.ToInt32(Scalar("SELECT COUNT(*)" + from, parameters));
        }

        /// <summary>
        /// The rows of a query, each as alias to value (DBNull as null).
        /// </summary>
        internal List<Dictionary<string, object>> Rows(Query query)
        {
            var parameters = new SqlParameters();
            return Rows(query.Select(parameters), parameters);
        }

        List<Dictionary<string, object>> Rows(string sql, SqlParameters parameters)
        {
            // All rows are copied into dictionaries before the reader and command are disposed, so
            // callers can use them afterwards.
            using var command = Command(sql, parameters);
            using var reader = command.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(reader.FieldCount);
                for (var i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }

        #endregion

        #region Schema

        /// <summary>
        /// Creates the entity's table, or adds the columns that it lacks.
        /// </summary>
        public bool ValidateSchema(iEntity entity)
        {
            var table = EntityTable.Get(entity.GetType());
            var existing = Rows($"PRAGMA table_info({table.Sql})", new SqlParameters()).Select(r => (string)r["name"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Id is left out because the CREATE statement declares it itself as INTEGER PRIMARY
            // KEY AUTOINCREMENT.
            var columns = table.Fields.Where(f => f.Name != nameof(iEntity.Id)).Select(f => EntityTable.Quote(f.Name) + " " + EntityTable.SqlType(f.Property.PropertyType));
            if (existing.Count == 0)
                Execute($"CREATE TABLE IF NOT EXISTS {table.Sql} (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT{string.Concat(columns.Select(c => ", " + c))})", new SqlParameters());
            else
            {
                // Names are compared without regard to case, so a column that differs only in case
                // is not added again.
                foreach (var field in table.Fields.Where(f => !existing.Contains(f.Name)))
                    Execute($"ALTER TABLE {table.Sql} ADD COLUMN {EntityTable.Quote(field.Name)} {EntityTable.SqlType(field.Property.PropertyType)}", new SqlParameters());
            }
            // Always true: failures surface as exceptions from Execute.
            return true;
        }

        #endregion

        DbCommand Command(string sql, SqlParameters parameters)
        {
            // Tracing needs both Settings to be present and SqlDebug to be true.
            if (_handler.Settings?.SqlDebug == true)
                Trace.WriteLine(sql, "SQL");
            var command = Connection.CreateCommand();
            command.CommandText = sql;
            // This is null when no transaction is open, and the command then runs on its own.
            command.Transaction = _transaction;
            for (var i = 0; i < parameters.Count; i++)
            {
                var parameter = command.CreateParameter();
                // These names must match the "@p" plus index that SqlParameters.Add returns for
                // the same position.
                parameter.ParameterName = "@p" + i;
                // Values were already converted by ToDb when they were added, with null stored as
                // DBNull.
                parameter.Value = parameters[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }

        int Execute(string sql, SqlParameters parameters)
        {
            using var command = Command(sql, parameters);
            // Gives the number of rows affected, which Save, Delete and the update methods pass on
            // as their counts.
            return command.ExecuteNonQuery();
        }

        object Scalar(string sql, SqlParameters parameters)
        {
            using var command = Command(sql, parameters);
            return command.ExecuteScalar();
        }
    }
}
