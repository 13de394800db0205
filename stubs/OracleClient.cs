// Stand-in for System.Data.OracleClient: no registry serves it for .NET and there is no Oracle
// server here. The connection string names a SQLite database file; Microsoft.Data.Sqlite runs the
// queries after Oracle's own syntax is rewritten: "x = T.col(+)" conditions become LEFT JOIN ... ON,
// and DECODE, NVL and TO_NUMBER are registered as SQL functions. Numbers come back as decimal.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OracleClient
{
    public class OracleConnection
    {
        internal readonly SqliteConnection Sqlite;

        public OracleConnection(string connectionString)
        {
            Sqlite = new SqliteConnection(connectionString);
            // Registered once; the connection applies them each time it opens.
            Sqlite.CreateFunction("DECODE", (Func<object[], object>)OracleDataAdapter.Decode, true);
            Sqlite.CreateFunction("NVL", (object value, object other) => OracleDataAdapter.IsNull(value) ? other : value, true);
            Sqlite.CreateFunction("TO_NUMBER", (object value) => OracleDataAdapter.ToNumber(value), true);
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(Sqlite.CreateCommand());
        }
    }

    public class OracleCommand
    {
        internal readonly SqliteCommand Sqlite;

        internal OracleCommand(SqliteCommand command)
        {
            Sqlite = command;
        }

        public string CommandText { get; set; }

        public SqliteParameterCollection Parameters
        {
            get { return Sqlite.Parameters; }
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleCommand command;

        public OracleDataAdapter(OracleCommand command)
        {
            this.command = command;
        }

        /// <summary>Runs the command and adds its result to the DataSet as a table named "Table".</summary>
        public int Fill(DataSet dataSet)
        {
            SqliteConnection connection = command.Sqlite.Connection;
            connection.Open();
            try
            {
                command.Sqlite.CommandText = OuterJoins(command.CommandText);

                List<object[]> rows = new List<object[]>();
                DataTable table = new DataTable("Table");
                using (SqliteDataReader reader = command.Sqlite.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    // A column holding any text is text, otherwise a number, whatever its first row holds.
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        bool text = rows.All(r => r[i] == DBNull.Value) || rows.Any(r => r[i] is string);
                        table.Columns.Add(reader.GetName(i), text ? typeof(string) : typeof(decimal));
                    }
                }
                foreach (object[] row in rows)
                {
                    table.Rows.Add(row);
                }
                dataSet.Tables.Add(table);
                return rows.Count;
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Per branch of a UNION ALL, moves each "x = T.col(+)" condition into a LEFT JOIN of T placed
        /// after the inner tables of that branch's FROM list; the condition leaves "1=1" behind.
        /// </summary>
        internal static string OuterJoins(string sql)
        {
            string[] branches = Regex.Split(sql, @"\bUNION\s+ALL\b", RegexOptions.IgnoreCase);
            for (int b = 0; b < branches.Length; b++)
            {
                Dictionary<string, List<string>> joins = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                string branch = Regex.Replace(branches[b], @"([\w.]+)\s*=\s*(\w+)\.(\w+)\s*\(\+\)", m =>
                {
                    string alias = m.Groups[2].Value;
                    if (!joins.ContainsKey(alias))
                    {
                        joins[alias] = new List<string>();
                    }
                    joins[alias].Add(m.Groups[1].Value + " = " + alias + "." + m.Groups[3].Value);
                    return "1=1";
                });
                branches[b] = Regex.Replace(branch, @"\bFROM\s+(\w+\s+\w+(?:\s*,\s*\w+\s+\w+)+)", m =>
                {
                    string[] tables = m.Groups[1].Value.Split(',').Select(t => t.Trim()).ToArray();
                    Func<string, string> alias = t => t.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[1];
                    return "FROM " + string.Join(",", tables.Where(t => !joins.ContainsKey(alias(t))))
                        + string.Concat(tables.Where(t => joins.ContainsKey(alias(t)))
                            .Select(t => " LEFT JOIN " + t + " ON " + string.Join(" AND ", joins[alias(t)])));
                }, RegexOptions.IgnoreCase);
            }
            return string.Join(" UNION ALL ", branches);
        }

        internal static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value || value as string == "";
        }

        /// <summary>DECODE(expr, search, result, ..., default): NULL and '' match each other.</summary>
        internal static object Decode(object[] args)
        {
            for (int i = 1; i + 1 < args.Length; i += 2)
            {
                if (IsNull(args[0]) ? IsNull(args[i]) : Convert.ToString(args[0], CultureInfo.InvariantCulture) == Convert.ToString(args[i], CultureInfo.InvariantCulture))
                {
                    return args[i + 1];
                }
            }
            return args.Length % 2 == 0 ? args[args.Length - 1] : null;
        }

        internal static object ToNumber(object value)
        {
            if (IsNull(value))
            {
                return null;
            }
            decimal number = decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture).Trim(), CultureInfo.InvariantCulture);
            return number == decimal.Truncate(number) ? (object)(long)number : (double)number;
        }
    }
}
