/*
 * Opens SQLite connections from a rewritten connection string. Each connection sets its own busy
 * timeout after opening, and the first connection a provider opens also switches the database to
 * WAL. TestConnection goes through the same path and returns failures inside its result.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using QuaraNo.Orm.Entities;

namespace QuaraNo.Orm.Sqlite
{
    /// <summary>
    /// SQLite through Microsoft.Data.Sqlite. The data source may carry flags after a comma
    /// (<c>Data Source=/tmp/x.db,SQLITE_CONFIG_MULTITHREAD</c>); they are left out of the file name.
    /// Connections wait up to 30 s for a lock, and the database runs in WAL mode.
    /// </summary>
    public class SqliteProvider : IEntityDataAccessProvider
    {
        const int BusyTimeoutSeconds = 30;
        readonly string _connectionString;
        /// <summary>
        /// Stays 0 until the first connection claims the WAL switch, then stays 1 for the
        /// provider's lifetime.
        /// </summary>
        int _walSet;

        public SqliteProvider(EntityProviderHandlerSettings settings) : this(settings.ConnectionString)
        {
        }

        public SqliteProvider(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder(connectionString);
            // For example, "/tmp/x.db, FLAG" becomes "/tmp/x.db". A name without a comma is kept
            // as it is.
            var comma = builder.DataSource.IndexOf(',');
            if (comma >= 0)
                builder.DataSource = builder.DataSource[..comma].Trim();
            builder.DefaultTimeout = BusyTimeoutSeconds;
            _connectionString = builder.ToString();
        }

        public DbConnection CreateConnection()
        {
            var connection = new SqliteConnection(_connectionString);
            try
            {
                connection.Open();
                using var command = connection.CreateCommand();
                command.CommandText = $"PRAGMA busy_timeout = {BusyTimeoutSeconds * 1000};";
                if (Interlocked.Exchange(ref _walSet, 1) == 0)
                    command.CommandText += "PRAGMA journal_mode = WAL;";
                command.ExecuteNonQuery();
                return connection;
            }
            catch
            {
                // The caller never receives a connection that failed to open or configure, so it
                // is disposed here.
                connection.Dispose();
                throw;
            }
        }

        public EntityResult TestConnection()
        {
            try
            {
                using var connection = CreateConnection();
                using var command = connection.CreateCommand();
                command.CommandText = "SELECT 1";
                return new EntityResult { OK = Convert.ToInt32(command.ExecuteScalar()) == 1 };
            }
            catch (Exception e)
            {
                return new EntityResult { Exception = e };
            }
        }
    }
}
