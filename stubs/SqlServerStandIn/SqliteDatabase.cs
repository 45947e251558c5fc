// SQL Server stand-in: not SQL Server. It runs the T-SQL that System.Data.SqlClient sends on SQLite,
// rewriting the few statement forms that SQLite spells otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs.SqlServer
{
    /// <summary>A result set of one statement, with each column's declared T-SQL type.</summary>
    internal sealed class StatementResult
    {
        public List<(string Name, string Type)> Columns { get; } = new();

        public List<object?[]> Rows { get; } = new();

        public int RecordsAffected { get; set; }
    }

    /// <summary>The rows of a table-valued parameter, as text, in the column order of its type.</summary>
    internal sealed record TableParameter(string Name, string Schema, string TypeName, int ColumnCount, List<string?[]> Rows);

    /// <summary>
    /// The stored data: a folder of SQLite files, one for the default schema, one for each CREATE
    /// SCHEMA and one ("sys") for the catalog of table types that CREATE TYPE declares. Each client
    /// session has its own connection, so its transaction is its own.
    /// </summary>
    internal sealed class SqliteDatabase : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("sqlserver-standin-").FullName;

        /// <summary>Opens a connection with the catalog and every declared schema attached.</summary>
        public SqliteConnection Open()
        {
            var connection = OpenWithCatalog();
            var schemas = new List<string>();
            using (var command = new SqliteCommand("SELECT name FROM sys.schemas", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    schemas.Add(reader.GetString(0));
                }
            }
            schemas.ForEach(schema => Attach(connection, schema));
            return connection;
        }

        private SqliteConnection OpenWithCatalog()
        {
            var connection = new SqliteConnection($"Data Source={Path.Combine(_folder, "main.db")};Pooling=False");
            connection.Open();
            Attach(connection, "sys");
            return connection;
        }

        private void Attach(SqliteConnection connection, string schema)
        {
            using var command = new SqliteCommand($"ATTACH DATABASE @file AS {Quote(schema)}", connection);
            command.Parameters.AddWithValue("@file", Path.Combine(_folder, schema + ".db"));
            command.ExecuteNonQuery();
        }

        /// <summary>Runs a T-SQL script: comment lines dropped, batches split on GO lines.</summary>
        public void RunScript(string script)
        {
            using (var connection = OpenWithCatalog())
            {
                NonQuery(connection, "CREATE TABLE sys.schemas (schema_id INTEGER PRIMARY KEY, name nvarchar(128))");
                NonQuery(connection, "CREATE TABLE sys.table_types (type_table_object_id INTEGER PRIMARY KEY, name nvarchar(128), schema_id bigint)");
                NonQuery(connection, "CREATE TABLE sys.columns (object_id bigint, column_id bigint, name nvarchar(128), type_declaration nvarchar(128))");
            }
            var lines = script.Split('\n').Where(line => !line.TrimStart().StartsWith("--"));
            var batches = Regex.Split(string.Join("\n", lines), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            foreach (var batch in batches.Where(batch => batch.Trim().Length > 0))
            {
                using var connection = Open();
                RunScriptBatch(connection, batch.Trim());
            }
        }

        private void RunScriptBatch(SqliteConnection connection, string batch)
        {
            var schema = Regex.Match(batch, @"^CREATE\s+SCHEMA\s+\[?(\w+)\]?$", RegexOptions.IgnoreCase);
            var type = Regex.Match(batch, @"^CREATE\s+TYPE\s+\[?(\w+)\]?\.\[?(\w+)\]?\s+AS\s+TABLE\s*\((.*)\)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (schema.Success)
            {
                NonQuery(connection, "INSERT INTO sys.schemas (name) VALUES (@name)", ("@name", schema.Groups[1].Value));
            }
            else if (type.Success)
            {
                NonQuery(connection, "INSERT INTO sys.table_types (name, schema_id) SELECT @name, schema_id FROM sys.schemas WHERE name = @schema",
                    ("@name", type.Groups[2].Value), ("@schema", type.Groups[1].Value));
                var columns = Regex.Matches(type.Groups[3].Value, @"\[?(\w+)\]?\s+(\w+(?:\s*\([^)]*\))?)[^,(]*(?:,|$)");
                for (var i = 0; i < columns.Count; i++)
                {
                    NonQuery(connection, "INSERT INTO sys.columns (object_id, column_id, name, type_declaration) VALUES ((SELECT max(type_table_object_id) FROM sys.table_types), @id, @name, @type)",
                        ("@id", i + 1), ("@name", columns[i].Groups[1].Value), ("@type", columns[i].Groups[2].Value));
                }
            }
            else
            {
                NonQuery(connection, SqliteTypes(batch));
            }
        }

        /// <summary>
        /// Runs one sp_executesql statement with its scalar and table-valued parameters, all or
        /// nothing, as SQL Server runs one statement.
        /// </summary>
        public StatementResult Execute(SqliteConnection connection, string sql, Dictionary<string, object> parameters, List<TableParameter> tables)
        {
            NonQuery(connection, "SAVEPOINT rpc");
            try
            {
                foreach (var table in tables)
                {
                    sql = Regex.Replace(sql, Regex.Escape(table.Name) + @"\b", "temp." + Quote(FillTable(connection, table)), RegexOptions.IgnoreCase);
                }
                var result = Run(connection, Rewrite(sql), parameters);
                foreach (var table in tables)
                {
                    NonQuery(connection, "DROP TABLE temp." + Quote(TempName(table)));
                }
                NonQuery(connection, "RELEASE rpc");
                return result;
            }
            catch
            {
                NonQuery(connection, "ROLLBACK TO rpc");
                NonQuery(connection, "RELEASE rpc");
                throw;
            }
        }

        private static string TempName(TableParameter table) => "tvp_" + table.Name.TrimStart('@');

        /// <summary>
        /// Copies a table-valued parameter into a temporary table of its row type, converting each
        /// text value to the column's declared type.
        /// </summary>
        private string FillTable(SqliteConnection connection, TableParameter table)
        {
            var columns = new List<(string Name, string Type)>();
            using (var command = new SqliteCommand(@"SELECT c.name, c.type_declaration FROM sys.table_types tt
                    INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id
                    INNER JOIN sys.schemas s ON tt.schema_id = s.schema_id
                    WHERE tt.name = @name AND s.name = @schema ORDER BY c.column_id", connection))
            {
                command.Parameters.AddWithValue("@name", table.TypeName);
                command.Parameters.AddWithValue("@schema", table.Schema);
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    columns.Add((reader.GetString(0), reader.GetString(1)));
                }
            }
            if (columns.Count == 0)
            {
                throw new InvalidOperationException($"Cannot find data type {table.Schema}.{table.TypeName}.");
            }
            if (columns.Count != table.ColumnCount)
            {
                throw new InvalidOperationException($"Trying to pass a table-valued parameter with {table.ColumnCount} column(s) where the corresponding user-defined table type requires {columns.Count} column(s).");
            }

            var name = TempName(table);
            // Lengths such as nvarchar(20) are only declared here. SQLite stores a longer value
            // whole, unlike SQL Server, which rejects it with a truncation error.
            NonQuery(connection, $"CREATE TEMP TABLE {Quote(name)} ({string.Join(", ", columns.Select(c => Quote(c.Name) + " " + SqliteTypes(c.Type)))})");
            using var insert = new SqliteCommand($"INSERT INTO temp.{Quote(name)} VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})", connection);
            foreach (var row in table.Rows)
            {
                insert.Parameters.Clear();
                for (var i = 0; i < columns.Count; i++)
                {
                    insert.Parameters.AddWithValue("@p" + i, Convert(row[i], columns[i].Type));
                }
                insert.ExecuteNonQuery();
            }
            return name;
        }

        /// <summary>Converts text to a declared type as SQL Server converts it ('True' to bit 1).</summary>
        private static object Convert(string? value, string type)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            var column = TdsSession.ColumnType.Of(type);
            return column.Type switch
            {
                TdsSession.DecimalNType => Math.Round(decimal.Parse(value, NumberStyles.Number, CultureInfo.InvariantCulture), column.Scale),
                TdsSession.IntNType => long.Parse(value, CultureInfo.InvariantCulture),
                TdsSession.BitNType => bool.TryParse(value, out var flag) ? (flag ? 1 : 0) : (long.Parse(value, CultureInfo.InvariantCulture) != 0 ? 1 : 0),
                _ => value,
            };
        }

        /// <summary>
        /// Rewrites the T-SQL join forms of UPDATE and DELETE, which SQLite spells with FROM and
        /// EXISTS; other statements run as they are.
        /// </summary>
        private static string Rewrite(string sql)
        {
            const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            var update = Regex.Match(sql, @"^\s*UPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\S+)\s+(\w+)\s+INNER\s+JOIN\s+(\S+)\s+(\w+)\s+ON\s+(.*)$", options);
            if (update.Success && update.Groups[1].Value == update.Groups[4].Value)
            {
                var alias = update.Groups[1].Value;
                var assignments = Regex.Replace(update.Groups[2].Value, @"(^|,\s*)" + alias + @"\.", "$1");
                return $"UPDATE {update.Groups[3].Value} AS {alias} SET {assignments} FROM {update.Groups[5].Value} AS {update.Groups[6].Value} WHERE {update.Groups[7].Value}";
            }
            var delete = Regex.Match(sql, @"^\s*DELETE\s+(\w+)\s+FROM\s+(\S+)\s+(\w+)\s+INNER\s+JOIN\s+(\S+)\s+(\w+)\s+ON\s+(.*)$", options);
            if (delete.Success && delete.Groups[1].Value == delete.Groups[3].Value)
            {
                return $"DELETE FROM {delete.Groups[2].Value} AS {delete.Groups[3].Value} WHERE EXISTS (SELECT 1 FROM {delete.Groups[4].Value} AS {delete.Groups[5].Value} WHERE {delete.Groups[6].Value})";
            }
            return sql;
        }

        private static StatementResult Run(SqliteConnection connection, string sql, Dictionary<string, object> parameters)
        {
            using var command = new SqliteCommand(sql, connection);
            foreach (var parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            using var reader = command.ExecuteReader();
            var result = new StatementResult();
            var schema = reader.FieldCount > 0 ? reader.GetSchemaTable() : null;
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // The reader gives the type without its length, precision and scale, so a column
                // of a table takes its whole declared type from the table.
                var column = schema!.Rows[i];
                // A column that comes from no table, such as a computed one, takes the name SQLite
                // reports (INTEGER, TEXT and the like). SQL Server would instead report the T-SQL
                // type of the expression.
                result.Columns.Add((reader.GetName(i), column["BaseTableName"] is string table && table.Length > 0
                    ? DeclaredType(connection, (string)column["BaseCatalogName"], table, (string)column["BaseColumnName"])
                    : reader.GetDataTypeName(i)));
            }
            while (reader.Read())
            {
                var row = new object?[reader.FieldCount];
                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                }
                result.Rows.Add(row);
            }
            result.RecordsAffected = Math.Max(reader.RecordsAffected, 0);
            return result;
        }

        private static string DeclaredType(SqliteConnection connection, string schema, string table, string column)
        {
            using var command = new SqliteCommand("SELECT type FROM pragma_table_info(@table, @schema) WHERE name = @column", connection);
            command.Parameters.AddWithValue("@table", table);
            command.Parameters.AddWithValue("@schema", schema);
            command.Parameters.AddWithValue("@column", column);
            return (string)command.ExecuteScalar()!;
        }

        /// <summary>SQLite takes no (max) length: nvarchar(max) becomes the longest nvarchar.</summary>
        private static string SqliteTypes(string sql) => Regex.Replace(sql, @"\(\s*max\s*\)", "(1073741823)", RegexOptions.IgnoreCase);

        private static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        public static void NonQuery(SqliteConnection connection, string sql, params (string Name, object Value)[] parameters)
        {
            using var command = new SqliteCommand(sql, connection);
            foreach (var (name, value) in parameters)
            {
                command.Parameters.AddWithValue(name, value);
            }
            command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
                // A session still holds a file; the temporary folder is left behind.
            }
        }
    }
}
