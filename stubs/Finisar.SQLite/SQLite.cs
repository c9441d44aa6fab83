// Stand-in for the Finisar.SQLite provider (not on NuGet): the members DB_Helper calls, over Microsoft.Data.Sqlite.
using System;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    public class SQLiteConnection : IDisposable
    {
        private readonly SqliteConnection connection;
        private readonly string dataSource;
        private readonly bool createNew;

        /// <summary>
        /// Takes Finisar's keys: Data Source, Version (3), New (True makes a new, empty file) and
        /// Compress (ignored). Without New=True the file must exist. Foreign keys are not enforced,
        /// as in Finisar's SQLite.
        /// </summary>
        public SQLiteConnection(string connectionString)
        {
            var keys = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // The Version key is read by nothing, so in this stub every file opens as SQLite 3,
            // unlike Finisar, which uses Version=2 to open the older SQLite 2 format.
            dataSource = Convert.ToString(keys["Data Source"]);
            createNew = keys.ContainsKey("New") && Convert.ToBoolean(keys["New"]);
            connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = dataSource,
                Mode = createNew ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite,
                Pooling = false,
                ForeignKeys = false
            }.ToString());
        }

        public void Open()
        {
            if (createNew && File.Exists(dataSource))
                File.Delete(dataSource);
            connection.Open();
        }

        public void Close() => connection.Close();

        public SQLiteCommand CreateCommand() => new SQLiteCommand(connection.CreateCommand());

        public SQLiteTransaction BeginTransaction() => new SQLiteTransaction(connection.BeginTransaction());

        public void Dispose() => connection.Dispose();
    }

    public class SQLiteTransaction
    {
        internal readonly SqliteTransaction transaction;

        internal SQLiteTransaction(SqliteTransaction transaction) => this.transaction = transaction;

        public void Commit() => transaction.Commit();

        public void Rollback() => transaction.Rollback();
    }

    public class SQLiteCommand : IDisposable
    {
        private readonly SqliteCommand command;
        private SQLiteTransaction transaction;

        internal SQLiteCommand(SqliteCommand command)
        {
            this.command = command;
            Parameters = new SQLiteParameterCollection(command.Parameters);
        }

        public string CommandText { get => command.CommandText; set => command.CommandText = value; }

        public int CommandTimeout { get => command.CommandTimeout; set => command.CommandTimeout = value; }

        public SQLiteTransaction Transaction
        {
            get => transaction;
            set { transaction = value; command.Transaction = value?.transaction; }
        }

        public SQLiteParameterCollection Parameters { get; }

        public SQLiteDataReader ExecuteReader() => new SQLiteDataReader(command.ExecuteReader());

        public int ExecuteNonQuery() => command.ExecuteNonQuery();

        public void Dispose() => command.Dispose();
    }

    public class SQLiteParameterCollection
    {
        private readonly SqliteParameterCollection parameters;

        internal SQLiteParameterCollection(SqliteParameterCollection parameters) => this.parameters = parameters;

        /// <summary>
        /// A null value is stored as NULL.
        /// </summary>
        public void AddWithValue(string name, object value) => parameters.AddWithValue(name, value ?? DBNull.Value);
    }

    public class SQLiteDataReader : IDisposable
    {
        private readonly SqliteDataReader reader;

        internal SQLiteDataReader(SqliteDataReader reader) => this.reader = reader;

        public bool Read() => reader.Read();

        /// <summary>
        /// The column is found by name, ignoring case when no exact match exists.
        /// </summary>
        public object this[string name] => reader[name];

        public void Close() => reader.Close();

        public void Dispose() => reader.Dispose();
    }
}
