// Stands in for SQL Server: runs the T-SQL of one connection on SQLite. The database is the SQLite file
// <data folder>/<name>.sqlite attached as "dbo"; statements are parsed with ScriptDom, control flow
// (DECLARE, SET, IF, WHILE, BEGIN/END, RETURN, EXEC) is run here, the rest is passed to SQLite token by token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServer
{
    internal class SqlError : Exception
    {
        public readonly int Number;
        public readonly byte Severity;
        /// <summary>The batch line of the failing statement (SqlException.LineNumber).</summary>
        public int Line = 1;

        public SqlError(int number, string message, byte severity = 16) : base(message)
        {
            Number = number;
            Severity = severity;
        }
    }

    internal partial class Session : IDisposable
    {
        private class Var
        {
            public SqlType Type;
            public object Value;
        }

        private class ReturnSignal : Exception
        {
            public readonly int Status;
            public ReturnSignal(int status) { Status = status; }
        }

        private class Names : TSqlFragmentVisitor
        {
            public readonly List<SchemaObjectName> List = new List<SchemaObjectName>();
            public override void Visit(SchemaObjectName node) { List.Add(node); }
        }

        private const string Now = "strftime('%Y-%m-%d %H:%M:%f','now','localtime')";
        private readonly string _data;
        private readonly SqliteConnection _db;
        private readonly Dictionary<string, ProcedureStatementBody> _procedures = new Dictionary<string, ProcedureStatementBody>();
        private string _database;
        private long _rowCount;
        private bool _noCount;

        public Session(string data, string login)
        {
            _data = data;
            _login = login;
            _db = new SqliteConnection("Data Source=:memory:");
            _db.Open();
            Sql("PRAGMA busy_timeout = 10000", null);
        }

        public void Dispose() { _db.Dispose(); }

        private string FileOf(string database) { return Path.Combine(_data, database + ".sqlite"); }

        /// <summary>Attaches the database's file as dbo; master always exists, other databases only as files.</summary>
        public void Use(string database, TdsWriter w)
        {
            string file = FileOf(database);
            if (!database.Equals("master", StringComparison.OrdinalIgnoreCase) && !File.Exists(file))
            {
                throw new SqlError(w == null ? 4060 : 911, w == null
                    ? "Cannot open database \"" + database + "\" requested by the login. The login failed."
                    : "Database '" + database + "' does not exist. Make sure that the name is entered correctly.");
            }
            if (_database != null) Sql("DETACH DATABASE dbo", null);
            using (SqliteCommand cmd = new SqliteCommand("ATTACH DATABASE @file AS dbo", _db))
            {
                cmd.Parameters.Add(new SqliteParameter("@file", file));
                cmd.ExecuteNonQuery();
            }
            string old = _database ?? "master";
            _database = database;
            if (w != null) w.EnvChange(1, database, old);
        }

        /// <summary>A pooled connection taken again: the login's database and default options.</summary>
        public void Reset(string database)
        {
            // Only NOCOUNT and the current database are reset here, whereas SQL Server's
            // connection reset also restores the other SET options.
            _noCount = false;
            Use(database, null);
        }

        /// <summary>A SQL batch, or the statement of sp_executesql with its parameters (output ones are set back).</summary>
        public void Execute(string sql, List<Param> args, TdsWriter w, bool inProc)
        {
            Dictionary<string, Var> vars = NewFrame();
            foreach (Param p in args) vars[p.Name] = new Var { Type = p.Type, Value = p.Value };
            TSqlScript script = Parse(sql);
            int line = 1;
            try
            {
                Guard(() =>
                {
                    try
                    {
                        // Every GO-separated batch of the request runs here in one call, whereas
                        // SQL Server itself rejects GO as a syntax error because GO is only a
                        // client-tool separator.
                        foreach (TSqlBatch batch in script.Batches)
                            foreach (TSqlStatement s in batch.Statements) { line = s.StartLine; Run(s, vars, w, inProc); }
                    }
                    catch (ReturnSignal) { }
                });
            }
            catch (SqlError e)
            {
                e.Line = line;
                throw;
            }
            foreach (Param p in args) if (p.Output) p.Value = vars[p.Name].Value;
        }

        /// <summary>An RPC call of a stored procedure; returns its return status.</summary>
        public int Call(string name, List<Param> args, TdsWriter w)
        {
            int status = 0;
            Guard(() => status = Call(name, args, w, true));
            return status;
        }

        private static Dictionary<string, Var> NewFrame() { return new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase); }

        private static TSqlScript Parse(string sql)
        {
            IList<ParseError> errors;
            TSqlFragment f = new TSql160Parser(true).Parse(new StringReader(sql), out errors);
            // Every parse error is reported as error 102 here with the parser's message, whereas
            // SQL Server uses different error numbers for different syntax errors.
            if (errors.Count > 0) throw new SqlError(102, errors[0].Message) { Line = errors[0].Line };
            return (TSqlScript)f;
        }

        private static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (SqliteException e)
            {
                string m = e.Message.Substring(e.Message.IndexOf('\n') + 1).Trim();
                if (m.StartsWith("no such table: ")) throw new SqlError(208, "Invalid object name '" + m.Substring(15) + "'.");
                if (m.StartsWith("no such column: ")) throw new SqlError(207, "Invalid column name '" + m.Substring(16) + "'.");
                if (m.StartsWith("UNIQUE constraint failed")) throw new SqlError(2627, "Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key (" + m.Substring(26) + ").", 14);
                if (m.StartsWith("NOT NULL constraint failed: ")) throw new SqlError(515, "Cannot insert the value NULL into column '" + m.Substring(28) + "'; column does not allow nulls.");
                throw new SqlError(50000, m);
            }
        }

        private int Call(string name, List<Param> args, TdsWriter w, bool rpc)
        {
            string procName = name.Split('.').Last().Trim().Trim('[', ']');
            if (SystemProcedure(procName, args)) return 0;
            object text = null;
            if (Scalar("SELECT count(*) FROM dbo.sqlite_master WHERE name = '__procedures'", null).Equals(1L))
            {
                using (SqliteCommand cmd = new SqliteCommand("SELECT text FROM dbo.__procedures WHERE name = @name", _db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@name", procName));
                    text = cmd.ExecuteScalar();
                }
            }
            if (text == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");

            ProcedureStatementBody body;
            if (!_procedures.TryGetValue((string)text, out body))
            {
                body = (ProcedureStatementBody)Parse((string)text).Batches[0].Statements[0];
                _procedures[(string)text] = body;
            }

            Dictionary<string, Var> vars = NewFrame();
            // Arguments that match no declared parameter are ignored here, whereas SQL Server
            // raises an error for an unknown parameter name or for too many arguments.
            for (int i = 0; i < body.Parameters.Count; i++)
            {
                ProcedureParameter pp = body.Parameters[i];
                string pname = pp.VariableName.Value;
                Param arg = args.FirstOrDefault(a => pname.Equals(a.Name, StringComparison.OrdinalIgnoreCase))
                    ?? (i < args.Count && string.IsNullOrEmpty(args[i].Name) ? args[i] : null);
                Var v = new Var { Type = TypeOf(pp.DataType) };
                vars[pname] = v;
                if (arg != null) v.Value = Coerce(arg.Value, v.Type);
                else if (pp.Value != null) v.Value = Coerce(Eval(pp.Value, vars), v.Type);
                else throw new SqlError(201, "Procedure or function '" + procName + "' expects parameter '" + pname + "', which was not supplied.");
            }

            int status = 0;
            try
            {
                foreach (TSqlStatement s in body.StatementList.Statements) Run(s, vars, w, true);
            }
            catch (ReturnSignal r)
            {
                status = r.Status;
            }

            for (int i = 0; i < body.Parameters.Count; i++)
            {
                ProcedureParameter pp = body.Parameters[i];
                Param arg = args.FirstOrDefault(a => pp.VariableName.Value.Equals(a.Name, StringComparison.OrdinalIgnoreCase))
                    ?? (i < args.Count && string.IsNullOrEmpty(args[i].Name) ? args[i] : null);
                if (arg != null && arg.Output && pp.Modifier == ParameterModifier.Output) arg.Value = vars[pp.VariableName.Value].Value;
            }
            return status;
        }

        private void Run(TSqlStatement s, Dictionary<string, Var> vars, TdsWriter w, bool inProc)
        {
            if (s is PredicateSetStatement)
            {
                PredicateSetStatement p = (PredicateSetStatement)s;
                if ((p.Options & SetOptions.NoCount) != 0) _noCount = p.IsOn;
            }
            else if (s is SetIdentityInsertStatement)
            {
                // SQLite takes explicit values for an identity column at any time.
            }
            else if (s is PrintStatement)
            {
                w.Error(0, 0, Text(Eval(((PrintStatement)s).Expression, vars)), null, 0xAB);
            }
            else if (s is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement e in ((DeclareVariableStatement)s).Declarations)
                {
                    Var v = new Var { Type = TypeOf(e.DataType) };
                    vars[e.VariableName.Value] = v;
                    if (e.Value != null) v.Value = Coerce(Eval(e.Value, vars), v.Type);
                }
            }
            else if (s is SetVariableStatement)
            {
                SetVariableStatement sv = (SetVariableStatement)s;
                Assign(vars, sv.Variable.Name, Eval(sv.Expression, vars));
                _rowCount = 1;
            }
            else if (s is IfStatement)
            {
                IfStatement i = (IfStatement)s;
                if (Test(i.Predicate, vars)) Run(i.ThenStatement, vars, w, inProc);
                else if (i.ElseStatement != null) Run(i.ElseStatement, vars, w, inProc);
            }
            else if (s is WhileStatement)
            {
                WhileStatement wh = (WhileStatement)s;
                while (Test(wh.Predicate, vars)) Run(wh.Statement, vars, w, inProc);
            }
            else if (s is BeginEndBlockStatement)
            {
                foreach (TSqlStatement inner in ((BeginEndBlockStatement)s).StatementList.Statements) Run(inner, vars, w, inProc);
            }
            else if (s is ReturnStatement)
            {
                ReturnStatement r = (ReturnStatement)s;
                throw new ReturnSignal(r.Expression == null ? 0 : Convert.ToInt32(Eval(r.Expression, vars)));
            }
            else if (s is ExecuteStatement)
            {
                Exec((ExecuteStatement)s, vars, w);
            }
            else if (s is SelectStatement)
            {
                Select((SelectStatement)s, vars, w, inProc);
            }
            else if (s is InsertStatement || s is UpdateStatement || s is DeleteStatement)
            {
                using (SqliteCommand cmd = new SqliteCommand("", _db))
                {
                    cmd.CommandText = Translate(s, vars, cmd, null);
                    _rowCount = cmd.ExecuteNonQuery();
                }
                Done(w, inProc, s is InsertStatement ? TdsWriter.InsertCmd : s is UpdateStatement ? TdsWriter.UpdateCmd : TdsWriter.DeleteCmd, _rowCount);
            }
            else if (s is CreateTableStatement)
            {
                CreateTable((CreateTableStatement)s);
            }
            else if (s is DropTableStatement)
            {
                Sql(Translate(s, vars, null, null), null);
            }
            else if (s is ProcedureStatementBody)
            {
                ProcedureStatementBody p = (ProcedureStatementBody)s;
                string name = p.ProcedureReference.Name.BaseIdentifier.Value;
                Sql("CREATE TABLE IF NOT EXISTS dbo.__procedures (name TEXT PRIMARY KEY COLLATE NOCASE, text TEXT)", null);
                // Only CREATE checks for an existing row, so ALTER PROCEDURE on a missing
                // procedure silently creates it here, whereas SQL Server raises an error.
                if (s is CreateProcedureStatement && Scalar("SELECT count(*) FROM dbo.__procedures WHERE name = @name", name).Equals(1L))
                    throw new SqlError(2714, "There is already an object named '" + name + "' in the database.");
                using (SqliteCommand cmd = new SqliteCommand("INSERT OR REPLACE INTO dbo.__procedures (name, text) VALUES (@name, @text)", _db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@name", name));
                    cmd.Parameters.Add(new SqliteParameter("@text", Source(s)));
                    cmd.ExecuteNonQuery();
                }
            }
            else if (s is DropProcedureStatement)
            {
                // Dropping a procedure that does not exist deletes no row and raises no error
                // here, unlike SQL Server, which raises error 3701.
                foreach (SchemaObjectName n in ((DropProcedureStatement)s).Objects)
                    Sql("DELETE FROM dbo.__procedures WHERE name = @name", n.BaseIdentifier.Value);
            }
            else if (s is CreateDatabaseStatement)
            {
                string name = ((CreateDatabaseStatement)s).DatabaseName.Value;
                string file = FileOf(name);
                if (File.Exists(file) || name.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
                File.WriteAllBytes(file, new byte[0]);
                Master(_data, c => Scalar(c, "INSERT OR REPLACE INTO __databases VALUES (@a, @b, 'FULL', @c)", name, CompatibilityLevel, Sid));
            }
            else if (s is UseStatement)
            {
                Use(((UseStatement)s).DatabaseName.Value, w);
            }
            else if (RunCatalog(s, vars, w)) { }
            else if (s is BeginTransactionStatement) Sql("BEGIN", null);
            else if (s is CommitTransactionStatement) Sql("COMMIT", null);
            else if (s is RollbackTransactionStatement) Sql("ROLLBACK", null);
            else throw new SqlError(50000, "The SQL Server stand-in does not run " + s.GetType().Name + ".");
        }

        private void Done(TdsWriter w, bool inProc, byte curCmd, long count)
        {
            w.Done(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(TdsWriter.DoneMore | (_noCount ? 0 : TdsWriter.DoneCount)), curCmd, count);
        }

        private void Exec(ExecuteStatement s, Dictionary<string, Var> vars, TdsWriter w)
        {
            ExecutableProcedureReference e = s.ExecuteSpecification.ExecutableEntity as ExecutableProcedureReference;
            if (e == null && RunCatalog(s, vars, w)) return;
            if (e == null || e.ProcedureReference.ProcedureReference == null) throw new SqlError(50000, "The SQL Server stand-in runs EXEC of a named procedure only.");
            List<Param> args = new List<Param>();
            foreach (ExecuteParameter ep in e.Parameters)
            {
                args.Add(new Param { Name = ep.Variable == null ? null : ep.Variable.Name, Value = Eval(ep.ParameterValue, vars), Output = ep.IsOutput });
            }
            int status = Call(e.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value, args, w, false);
            for (int i = 0; i < args.Count; i++)
            {
                VariableReference target = e.Parameters[i].ParameterValue as VariableReference;
                if (args[i].Output && target != null) Assign(vars, target.Name, args[i].Value);
            }
            if (s.ExecuteSpecification.Variable != null) Assign(vars, s.ExecuteSpecification.Variable.Name, (long)status);
        }

        private void Select(SelectStatement s, Dictionary<string, Var> vars, TdsWriter w, bool inProc)
        {
            QuerySpecification q = s.QueryExpression as QuerySpecification;
            bool assigns = q != null && q.SelectElements.All(e => e is SelectSetVariable);
            HashSet<int> skip = new HashSet<int>();
            if (assigns)
            {
                foreach (SelectSetVariable sv in q.SelectElements.Cast<SelectSetVariable>())
                    for (int i = sv.FirstTokenIndex; i < sv.Expression.FirstTokenIndex; i++) skip.Add(i);
            }

            List<object[]> rows = new List<object[]>();
            List<Column> columns = new List<Column>();
            List<string> declared = new List<string>();
            using (SqliteCommand cmd = new SqliteCommand("", _db))
            {
                cmd.CommandText = Translate(s, vars, cmd, skip);
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string name = r.GetName(i);
                        SelectScalarExpression e = q != null && q.SelectElements.Count == r.FieldCount ? q.SelectElements[i] as SelectScalarExpression : null;
                        if (e != null && e.ColumnName == null && !(e.Expression is ColumnReferenceExpression)) name = "";
                        columns.Add(new Column { Name = name });
                        declared.Add(r.GetDataTypeName(i));
                    }
                    while (r.Read())
                    {
                        object[] row = new object[r.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = Normalize(r.GetValue(i));
                        rows.Add(row);
                    }
                }
            }
            _rowCount = rows.Count;

            if (assigns)
            {
                foreach (object[] row in rows)
                    for (int i = 0; i < row.Length; i++) Assign(vars, ((SelectSetVariable)q.SelectElements[i]).Variable.Name, row[i]);
            }
            else
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    SqlType? t = MapType(declared[i]);
                    object first = rows.Select(row => row[i]).FirstOrDefault(v => v != null);
                    columns[i].Type = t ?? (first is string ? SqlType.NVarChar : first is double ? SqlType.Float : first is byte[] ? SqlType.VarBinary
                        : rows.All(row => !(row[i] is long) || ((long)row[i] >= int.MinValue && (long)row[i] <= int.MaxValue)) ? SqlType.Int : SqlType.BigInt);
                }
                w.ColMetadata(columns);
                foreach (object[] row in rows) w.Row(columns, row);
            }
            Done(w, inProc, TdsWriter.SelectCmd, rows.Count);
        }

        /// <summary>CREATE TABLE in SQLite's form: IDENTITY becomes INTEGER PRIMARY KEY AUTOINCREMENT, character columns
        /// compare case-insensitively, and date/time columns keep one text form so that they compare in order.</summary>
        private void CreateTable(CreateTableStatement ct)
        {
            string table = "\"" + ct.SchemaObjectName.BaseIdentifier.Value + "\"";
            List<string> parts = new List<string>();
            List<string> dates = new List<string>();
            bool identity = ct.Definition.ColumnDefinitions.Any(c => c.IdentityOptions != null);
            foreach (ColumnDefinition c in ct.Definition.ColumnDefinitions)
            {
                string name = "\"" + c.ColumnIdentifier.Value + "\"";
                string type = TypeName(c.DataType);
                SqlType? mapped = MapType(type);
                StringBuilder sb = new StringBuilder(name);
                if (c.IdentityOptions != null)
                {
                    sb.Append(" INTEGER PRIMARY KEY AUTOINCREMENT");
                }
                else
                {
                    sb.Append(" ").Append(type);
                    foreach (ConstraintDefinition k in c.Constraints)
                    {
                        if (k is NullableConstraintDefinition && !((NullableConstraintDefinition)k).Nullable) sb.Append(" NOT NULL");
                        UniqueConstraintDefinition u = k as UniqueConstraintDefinition;
                        // When the table has an IDENTITY column, a PRIMARY KEY on another column
                        // becomes only UNIQUE here, because the identity column already takes
                        // SQLite's primary key.
                        if (u != null) sb.Append(u.IsPrimaryKey && !identity ? " PRIMARY KEY" : " UNIQUE");
                    }
                    if (mapped == SqlType.NVarChar) sb.Append(" COLLATE NOCASE");
                    if (c.DefaultConstraint != null) sb.Append(" DEFAULT (").Append(Translate(c.DefaultConstraint.Expression, NewFrame(), null, null)).Append(")");
                    if (mapped == SqlType.DateTime) dates.Add(name);
                }
                parts.Add(sb.ToString());
            }
            foreach (UniqueConstraintDefinition u in ct.Definition.TableConstraints.OfType<UniqueConstraintDefinition>())
            {
                string cols = string.Join(", ", u.Columns.Select(c => "\"" + c.Column.MultiPartIdentifier.Identifiers.Last().Value + "\""));
                // As with column constraints, a table-level PRIMARY KEY is written as UNIQUE when
                // an IDENTITY column exists.
                parts.Add((u.IsPrimaryKey && !identity ? "PRIMARY KEY (" : "UNIQUE (") + cols + ")");
            }
            Sql("CREATE TABLE dbo." + table + " (" + string.Join(", ", parts) + ")", null);
            foreach (string d in dates)
            {
                string set = " WHEN typeof(NEW." + d + ") = 'text' BEGIN UPDATE " + table + " SET " + d + " = strftime('%Y-%m-%d %H:%M:%f', NEW." + d + ") WHERE rowid = NEW.rowid; END";
                string trigger = ct.SchemaObjectName.BaseIdentifier.Value + "_" + d.Trim('"');
                Sql("CREATE TRIGGER dbo.\"" + trigger + "_i\" AFTER INSERT ON " + table + set, null);
                Sql("CREATE TRIGGER dbo.\"" + trigger + "_u\" AFTER UPDATE OF " + d + " ON " + table + set, null);
            }
        }

        private bool Test(BooleanExpression p, Dictionary<string, Var> vars)
        {
            using (SqliteCommand cmd = new SqliteCommand("", _db))
            {
                cmd.CommandText = "SELECT CASE WHEN " + Translate(p, vars, cmd, null) + " THEN 1 ELSE 0 END";
                return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
            }
        }

        private object Eval(ScalarExpression e, Dictionary<string, Var> vars)
        {
            using (SqliteCommand cmd = new SqliteCommand("", _db))
            {
                cmd.CommandText = "SELECT " + Translate(e, vars, cmd, null);
                return Normalize(cmd.ExecuteScalar());
            }
        }

        private void Assign(Dictionary<string, Var> vars, string name, object value)
        {
            Var v;
            if (!vars.TryGetValue(name, out v)) throw new SqlError(137, "Must declare the scalar variable \"" + name + "\".", 15);
            v.Value = Coerce(value, v.Type);
        }

        private void Sql(string sql, string name)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, _db))
            {
                if (name != null) cmd.Parameters.Add(new SqliteParameter("@name", name));
                cmd.ExecuteNonQuery();
            }
        }

        private object Scalar(string sql, string name)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, _db))
            {
                if (name != null) cmd.Parameters.Add(new SqliteParameter("@name", name));
                return cmd.ExecuteScalar();
            }
        }

        private static string Source(TSqlFragment f)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++) sb.Append(f.ScriptTokenStream[i].Text);
            return sb.ToString();
        }

        /// <summary>The fragment's tokens in SQLite's dialect; variables become parameters of cmd.</summary>
        private string Translate(TSqlFragment f, Dictionary<string, Var> vars, SqliteCommand cmd, HashSet<int> skip)
        {
            Names names = new Names();
            f.Accept(names);
            HashSet<int> schemas = new HashSet<int>(names.List.Where(n => n.SchemaIdentifier != null).Select(n => n.SchemaIdentifier.FirstTokenIndex));
            // Catalog views: sys.<view> is read from the table CatalogTable names (schema and name tokens).
            Dictionary<int, string> views = new Dictionary<int, string>();
            foreach (SchemaObjectName n in names.List.Where(n => n.SchemaIdentifier != null && n.SchemaIdentifier.Value.Equals("sys", StringComparison.OrdinalIgnoreCase)))
            {
                views[n.SchemaIdentifier.FirstTokenIndex] = CatalogTable(n.BaseIdentifier.Value);
                views[n.BaseIdentifier.FirstTokenIndex] = "";
            }
            HashSet<int> concats = Concatenations(f, vars);
            StringBuilder sb = new StringBuilder();
            int parens = 0;
            for (int i = f.FirstTokenIndex; i <= f.LastTokenIndex; i++)
            {
                if (skip != null && skip.Contains(i)) continue;
                TSqlParserToken t = f.ScriptTokenStream[i];
                string text = t.Text;
                if (parens > 0 && (t.TokenType == TSqlTokenType.LeftParenthesis || t.TokenType == TSqlTokenType.RightParenthesis)) { parens--; continue; }
                if (views.ContainsKey(i)) { sb.Append(views[i]); if (views[i].Length > 0) i++; continue; }
                if (concats.Contains(i)) { sb.Append("||"); continue; }
                // Every schema name is rewritten to dbo, so sales.Orders and dbo.Orders name the
                // same table here, unlike SQL Server, where they are separate tables.
                if (schemas.Contains(i)) { sb.Append("dbo"); continue; }
                switch (t.TokenType)
                {
                    case TSqlTokenType.Variable:
                        if (text.StartsWith("@@")) { sb.Append(Global(text)); break; }
                        Var v;
                        if (!vars.TryGetValue(text, out v)) throw new SqlError(137, "Must declare the scalar variable \"" + text + "\".", 15);
                        string pname = "@" + text.Substring(1).ToLowerInvariant();
                        if (!cmd.Parameters.Contains(pname)) cmd.Parameters.Add(new SqliteParameter(pname, v.Value ?? DBNull.Value));
                        sb.Append(pname);
                        break;
                    case TSqlTokenType.QuotedIdentifier:
                        sb.Append(text[0] == '[' ? "\"" + text.Substring(1, text.Length - 2).Replace("]]", "]").Replace("\"", "\"\"") + "\"" : text);
                        break;
                    case TSqlTokenType.UnicodeStringLiteral:
                        sb.Append(text.Substring(1));
                        break;
                    case TSqlTokenType.Identifier:
                        switch (text.ToUpperInvariant())
                        {
                            case "ISNULL": sb.Append("IFNULL"); break;
                            // SQLite's length counts trailing spaces, so LEN('a ') gives 2 here,
                            // whereas SQL Server's LEN ignores trailing spaces and gives 1.
                            case "LEN": sb.Append("LENGTH"); break;
                            case "SCOPE_IDENTITY": sb.Append("last_insert_rowid"); break;
                            case "GETDATE": case "SYSDATETIME": sb.Append(Now); parens = 2; break;
                            // USER_NAME gives 'dbo' for every session here, whereas SQL Server
                            // gives the database user of the current session.
                            case "USER_NAME": sb.Append("'dbo'"); parens = 2; break;
                            default: sb.Append(text); break;
                        }
                        break;
                    default:
                        sb.Append(text);
                        break;
                }
            }
            return sb.ToString();
        }

        private string Global(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT": return _rowCount.ToString(CultureInfo.InvariantCulture);
                case "@@IDENTITY": return "last_insert_rowid()";
                // @@ERROR is always 0 here, whereas SQL Server gives the error number of the
                // previous statement.
                case "@@ERROR": return "0";
                case "@@VERSION": return "'Microsoft SQL Server stand-in on SQLite " + _db.ServerVersion + "'";
                default: throw new SqlError(50000, name + " is not supported by the SQL Server stand-in.");
            }
        }

        private static string TypeName(DataTypeReference dt)
        {
            SqlDataTypeReference s = dt as SqlDataTypeReference;
            if (s == null) return dt.Name.BaseIdentifier.Value.ToUpperInvariant();
            string name = s.SqlDataTypeOption.ToString().ToUpperInvariant();
            if (s.Parameters.Count > 0 && s.Parameters.All(p => p is IntegerLiteral))
                name += "(" + string.Join(",", s.Parameters.Select(p => p.Value)) + ")";
            return name;
        }

        private static SqlType TypeOf(DataTypeReference dt) { return MapType(TypeName(dt)) ?? SqlType.NVarChar; }

        private static SqlType? MapType(string declared)
        {
            string t = (declared ?? "").Split('(')[0].Trim().ToUpperInvariant();
            switch (t)
            {
                case "INT": return SqlType.Int;
                case "INTEGER": case "BIGINT": return SqlType.BigInt;
                case "SMALLINT": return SqlType.SmallInt;
                case "TINYINT": return SqlType.TinyInt;
                case "BIT": return SqlType.Bit;
                // DECIMAL, NUMERIC, MONEY and SMALLMONEY become double here, so they lose SQL
                // Server's exact decimal arithmetic; for example, 0.1 + 0.2 is not exactly 0.3.
                case "FLOAT": case "REAL": case "DOUBLE": case "DECIMAL": case "NUMERIC": case "MONEY": case "SMALLMONEY": return SqlType.Float;
                case "DATETIME": case "DATETIME2": case "SMALLDATETIME": case "DATE": return SqlType.DateTime;
                case "VARBINARY": case "BINARY": case "IMAGE": case "BLOB": return SqlType.VarBinary;
                case "CHAR": case "VARCHAR": case "NCHAR": case "NVARCHAR": case "TEXT": case "NTEXT": case "SYSNAME": case "UNIQUEIDENTIFIER": case "XML": return SqlType.NVarChar;
                default: return null;
            }
        }

        /// <summary>Values as SQLite keeps them: long, double, string (dates as yyyy-MM-dd HH:mm:ss.fff), byte[] or null.</summary>
        private static object Normalize(object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is DateTime) return Text(v);
            if (v is bool) return (bool)v ? 1L : 0L;
            if (v is int || v is short || v is byte || v is uint || v is ushort || v is sbyte) return Convert.ToInt64(v);
            if (v is float || v is decimal) return Convert.ToDouble(v);
            return v;
        }

        private static object Coerce(object v, SqlType type)
        {
            v = Normalize(v);
            if (v == null) return null;
            try
            {
                switch (type)
                {
                    // No range check is made for the smaller integer types, so 300 fits a TINYINT
                    // variable here, whereas SQL Server raises an arithmetic overflow error.
                    case SqlType.Int: case SqlType.BigInt: case SqlType.SmallInt: case SqlType.TinyInt: case SqlType.Bit:
                        return v is double ? (long)Math.Truncate((double)v) : Convert.ToInt64(v, CultureInfo.InvariantCulture);
                    case SqlType.Float: return Convert.ToDouble(v, CultureInfo.InvariantCulture);
                    case SqlType.DateTime: return Text(v is string ? DateTime.Parse((string)v, CultureInfo.InvariantCulture) : v);
                    // No declared length is applied, so a VARCHAR(3) variable keeps 'abcdef' whole
                    // here, whereas SQL Server silently cuts it to 'abc'.
                    case SqlType.NVarChar: return Text(v);
                    default: return v;
                }
            }
            catch (FormatException)
            {
                throw new SqlError(245, "Conversion failed when converting the value '" + Text(v) + "' to data type " + type.ToString().ToLowerInvariant() + ".");
            }
        }

        public static string Text(object v)
        {
            if (v is DateTime) return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (v is double) return ((double)v).ToString("R", CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }
    }
}
