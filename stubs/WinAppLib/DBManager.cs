// Replaces the maker's WinAppLib (not served by any registry): the SQLite store, over Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using WinAppLib.Sqlite.Model;

namespace WinAppLib.SQLite
{
    /// <summary>
    /// Each call opens and closes its own connection, with pooling off, so the database file can
    /// be renamed between calls. Failures give Success = false.
    /// </summary>
    public static class DBManager
    {
        private static string _connectionString;

        /// <summary>
        /// Points every later call at the file dir/name.db.
        /// </summary>
        public static void Init(string name, string dir)
        {
            _connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(dir, name + ".db"),
                Pooling = false
            }.ToString();
        }

        public static DbResult CreateTable(string table, List<SQLiteHelper.SQLiteColumn> columns)
        {
            string columnDefs = string.Join(", ", columns.Select(c => "\"" + c.ColumnName + "\" " + c.ColDataType.ToString().ToUpperInvariant()));
            return Run(connection =>
            {
                using var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE IF NOT EXISTS \"" + table + "\" (" + columnDefs + ")";
                command.ExecuteNonQuery();
                return null;
            });
        }

        /// <summary>
        /// Inserts all rows in one transaction. sqlOrTable is either an INSERT whose @names are the
        /// row keys, or a table name, for which the INSERT is built from the keys of the first row.
        /// </summary>
        public static DbResult BulkInsert(string sqlOrTable, List<Dictionary<string, object>> rows)
        {
            return Run(connection =>
            {
                using var transaction = connection.BeginTransaction();
                using var command = connection.CreateCommand();
                foreach (var row in rows)
                {
                    if (command.Parameters.Count == 0)
                    {
                        command.CommandText = sqlOrTable.Contains(' ') ? sqlOrTable
                            : "INSERT INTO \"" + sqlOrTable + "\" (" + string.Join(", ", row.Keys.Select(k => "\"" + k + "\""))
                              + ") VALUES (" + string.Join(", ", row.Keys.Select(k => "@" + k)) + ")";
                        foreach (string key in row.Keys)
                        {
                            command.Parameters.Add(new SqliteParameter("@" + key, null));
                        }
                    }
                    foreach (var pair in row)
                    {
                        command.Parameters["@" + pair.Key].Value = pair.Value ?? DBNull.Value;
                    }
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
                return null;
            });
        }

        /// <summary>
        /// Runs a query whose parameter keys carry their "@"; Data is the resulting DataTable.
        /// </summary>
        public static DbResult Select(string sql, Dictionary<string, object> parameters)
        {
            return Run(connection =>
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                foreach (var pair in parameters)
                {
                    command.Parameters.AddWithValue(pair.Key, pair.Value);
                }
                using var reader = command.ExecuteReader();
                var table = new DataTable();
                table.Load(reader);
                return table;
            });
        }

        private static DbResult Run(Func<SqliteConnection, object> work)
        {
            try
            {
                using var connection = new SqliteConnection(_connectionString);
                connection.Open();
                return new DbResult { Success = true, Data = work(connection) };
            }
            catch (Exception)
            {
                return new DbResult { Success = false };
            }
        }
    }
}
