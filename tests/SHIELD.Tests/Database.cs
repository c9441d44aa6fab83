using System;
using System.IO;
using Microsoft.Data.Sqlite;
using SMP_WINDOWS;

namespace SHIELD.Tests
{
    /// <summary>
    /// The app's database in the tests' local app data, with rows written straight into it where
    /// the app's own writer is behind the licence check or not part of the data layer.
    /// </summary>
    internal static class Database
    {
        internal static DB_Helper Helper => DB_Helper.getInstance();

        internal static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ispw_shield.db");

        internal static long Execute(string sql, params object[] values)
        {
            DB_Helper.getInstance();
            using (var connection = new SqliteConnection("Data Source=" + FilePath + ";Pooling=False;Foreign Keys=False"))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql + "; SELECT last_insert_rowid();";
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }
    }
}
