// Stand-in for Microsoft SQL Server: runs T-SQL on SQLite (Mono.Data.Sqlite, in memory).
// The T-SQL that the callers send and SQLite lacks is rewritten: table hints such as (nolock), isnull(a,b).
// CREATE PROCEDURE is kept as a procedure; EXEC binds its arguments by position and runs the body,
// where SET @x = expr assigns, so that output parameters come back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    public class Result
    {
        public List<Column> Columns;
        public List<object[]> Rows = new List<object[]>();
        public int RowsAffected;
        public string Verb = "";
    }

    public class Column
    {
        public string Name;
        public string DeclaredType;
    }

    public class Declared
    {
        public string Name;
        public string Type;
        public string Default;
        public bool Output;
    }

    class Procedure
    {
        public List<Declared> Parameters;
        public string Body;
    }

    public class Engine
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly SqliteConnection db;
        private readonly Dictionary<string, Procedure> procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        public Engine()
        {
            // All data lives in one in-memory SQLite database and is gone when the process exits,
            // unlike SQL Server, which keeps its databases on disk.
            db = new SqliteConnection("Data Source=:memory:");
            db.Open();
        }

        // Splits a script at GO lines; keeps CREATE PROCEDURE as a procedure and runs the rest.
        public void RunScript(string script)
        {
            foreach (string chunk in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
            {
                Match m = Regex.Match(chunk, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w\.\[\]]+)(.*?)\bAS\b(.*)$", Options);
                if (m.Success)
                {
                    string parameters = m.Groups[2].Value.Trim();
                    if (parameters.StartsWith("(") && parameters.EndsWith(")")) parameters = parameters.Substring(1, parameters.Length - 2);
                    Procedure p = new Procedure();
                    p.Parameters = ParseDeclarations(parameters);
                    p.Body = m.Groups[3].Value;
                    procedures[Unquote(m.Groups[1].Value)] = p;
                }
                else if (chunk.Trim() != "")
                {
                    Execute(chunk, new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase));
                }
            }
        }

        // Runs a batch with the given variables; output variables are updated in place.
        public List<Result> Execute(string sql, Dictionary<string, Value> vars)
        {
            // Every batch from every connection runs under this one lock, one at a time, whereas
            // SQL Server runs sessions concurrently.
            lock (db)
            {
                List<Result> results = new List<Result>();
                foreach (string statement in SplitStatements(sql)) RunStatement(statement, vars, results);
                return results;
            }
        }

        private void RunStatement(string statement, Dictionary<string, Value> vars, List<Result> results)
        {
            Match exec = Regex.Match(statement, @"^EXEC(?:UTE)?\s+([\w\.\[\]]+)\s*(.*)$", Options);
            if (exec.Success)
            {
                CallProcedure(Unquote(exec.Groups[1].Value), exec.Groups[2].Value, vars, results);
                return;
            }
            Match set = Regex.Match(statement, @"^SET\s+(@\w+)\s*=\s*(.*)$", Options);
            if (set.Success)
            {
                Result r = Query("SELECT " + set.Groups[2].Value, vars);
                vars[set.Groups[1].Value] = new Value(r.Rows.Count > 0 ? r.Rows[0][0] : null);
                return;
            }
            results.Add(Query(statement, vars));
        }

        private void CallProcedure(string name, string argumentText, Dictionary<string, Value> vars, List<Result> results)
        {
            Procedure proc;
            if (!procedures.TryGetValue(name, out proc))
                throw new Exception("Could not find stored procedure '" + name + "'.");
            List<string> args = SplitTopLevel(argumentText, ',');
            if (args.Count == 1 && args[0].Trim() == "") args.Clear();
            if (args.Count > proc.Parameters.Count)
                throw new Exception("Procedure or function " + name + " has too many arguments specified.");
            Dictionary<string, Value> locals = new Dictionary<string, Value>(StringComparer.OrdinalIgnoreCase);
            string[] outputs = new string[proc.Parameters.Count];
            for (int i = 0; i < proc.Parameters.Count; i++)
            {
                Declared p = proc.Parameters[i];
                if (i >= args.Count)
                {
                    if (p.Default == null && !p.Output)
                        throw new Exception("Procedure or function '" + name + "' expects parameter '" + p.Name + "', which was not supplied.");
                    // An OUTPUT parameter with no default that is left out gets null here, while
                    // SQL Server requires it and raises the not-supplied error.
                    locals[p.Name] = new Value(p.Default == null ? null : Query("SELECT " + p.Default, locals).Rows[0][0]);
                    continue;
                }
                // Arguments bind by position only: a named argument such as @p = 1 is not matched
                // by name as SQL Server would match it. Its whole text is looked up as a variable,
                // so the parameter gets null.
                string arg = args[i].Trim();
                Match output = Regex.Match(arg, @"^(.*?)\s+OUT(?:PUT)?$", Options);
                if (output.Success) arg = output.Groups[1].Value.Trim();
                if (arg.StartsWith("@"))
                {
                    Value v;
                    locals[p.Name] = new Value(vars.TryGetValue(arg, out v) ? v.Data : null);
                    if (output.Success) outputs[i] = arg;
                }
                else
                {
                    locals[p.Name] = new Value(Query("SELECT " + arg, locals).Rows[0][0]);
                }
            }
            foreach (string statement in SplitStatements(proc.Body)) RunStatement(statement, locals, results);
            for (int i = 0; i < outputs.Length; i++)
                if (outputs[i] != null) vars[outputs[i]] = locals[proc.Parameters[i].Name];
        }

        // Runs one statement on SQLite, binding the variables that it names.
        private Result Query(string statement, Dictionary<string, Value> vars)
        {
            string sql = Regex.Replace(statement, @"\(\s*nolock\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            Result result = new Result();
            using (SqliteCommand cmd = new SqliteCommand(sql, db))
            {
                HashSet<string> bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Regex.Matches(sql, @"@\w+"))
                {
                    if (!bound.Add(m.Value)) continue;
                    Value v;
                    // A variable that was never declared binds as NULL here, where SQL Server
                    // raises a must-declare error.
                    object data = vars.TryGetValue(m.Value, out v) ? ToSqlite(v.Data) : null;
                    cmd.Parameters.Add(new SqliteParameter(m.Value, data ?? DBNull.Value));
                }
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        reader.Close();
                        result.RowsAffected = Math.Max(reader.RecordsAffected, 0);
                        result.Verb = sql.TrimStart().Split(' ', '\t', '\r', '\n')[0].ToUpperInvariant();
                        return result;
                    }
                    result.Columns = new List<Column>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        Column c = new Column();
                        c.Name = reader.GetName(i);
                        c.DeclaredType = reader.GetDataTypeName(i);
                        result.Columns.Add(c);
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        result.Rows.Add(row);
                    }
                }
            }
            return result;
        }

        private static object ToSqlite(object data)
        {
            if (data is Guid) return ((Guid)data).ToString();
            if (data is DateTime) return ((DateTime)data).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (data is bool) return (bool)data ? 1L : 0L;
            // Decimals become SQLite integers or doubles, so a value with a fraction keeps only
            // double precision, unlike SQL Server's exact decimal.
            if (data is decimal) return decimal.Truncate((decimal)data) == (decimal)data ? (object)(long)(decimal)data : (double)(decimal)data;
            return data;
        }

        // "@a nvarchar(40), @b int = 0 OUTPUT" as an sp_executesql @params or a procedure's parameter list.
        public static List<Declared> ParseDeclarations(string text)
        {
            List<Declared> list = new List<Declared>();
            foreach (string item in SplitTopLevel(text, ','))
            {
                Match m = Regex.Match(item.Trim(), @"^(@\w+)\s+(?:AS\s+)?(.+?)(?:\s*=\s*(.+?))?(\s+OUT(?:PUT)?)?(?:\s+READONLY)?$", Options);
                if (!m.Success) continue;
                Declared d = new Declared();
                d.Name = m.Groups[1].Value;
                d.Type = m.Groups[2].Value.Trim();
                d.Default = m.Groups[3].Success ? m.Groups[3].Value.Trim() : null;
                d.Output = m.Groups[4].Success;
                list.Add(d);
            }
            return list;
        }

        private static List<string> SplitStatements(string sql)
        {
            List<string> statements = new List<string>();
            foreach (string s in SplitTopLevel(sql, ';'))
                if (s.Trim() != "") statements.Add(s.Trim());
            return statements;
        }

        // Splits at a separator outside quotes and parentheses; drops -- comments.
        private static List<string> SplitTopLevel(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    current.Append(c);
                    if (c == '\'') quoted = false;
                    continue;
                }
                if (c == '-' && i + 1 < text.Length && text[i + 1] == '-')
                {
                    while (i < text.Length && text[i] != '\n') i++;
                    current.Append('\n');
                    continue;
                }
                if (c == '\'') quoted = true;
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == separator && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static string Unquote(string name)
        {
            name = name.Replace("[", "").Replace("]", "");
            return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
        }
    }
}
