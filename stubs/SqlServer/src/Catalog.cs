// Stands in for SQL Server's catalog and security statements, as the installer sends them: the views
// sys.databases and sys.server_principals (kept in <data folder>/master.sqlite: tables __databases and
// __logins), sys.database_principals and sys.schemas (kept in each database: __principals, __schemas,
// __role_members); CREATE/ALTER LOGIN, CREATE/ALTER USER, CREATE SCHEMA, ALTER AUTHORIZATION ON SCHEMA,
// ALTER DATABASE ... SET RECOVERY | COMPATIBILITY_LEVEL, sp_addrolemember, EXEC (@sql), QUOTENAME.
// Every login is a sysadmin here, so USER_NAME() is dbo; a login made by CREATE LOGIN needs its password.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace SqlServer
{
    [SqliteFunction(Name = "QUOTENAME", Arguments = -1, FuncType = FunctionType.Scalar)]
    internal class QuoteName : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull) return null;
            string q = args.Length > 1 ? Convert.ToString(args[1]) : "[";
            string close = q == "[" || q == "]" ? "]" : q == "(" || q == ")" ? ")" : q == "<" || q == ">" ? ">" : q;
            string open = close == "]" ? "[" : close == ")" ? "(" : close == ">" ? "<" : close;
            return open + Convert.ToString(args[0]).Replace(close, close + close) + close;
        }
    }

    internal partial class Session
    {
        private const int CompatibilityLevel = 160;
        private string _login = "sa";

        static Session()
        {
            SqliteFunction.RegisterFunction(typeof(QuoteName));
        }

        /// <summary>The login's security identifier: its lower-cased name.</summary>
        private string Sid { get { return _login.ToLowerInvariant(); } }

        /// <summary>False when the login was made by CREATE LOGIN with another password.</summary>
        public static bool CheckLogin(string data, string login, string password)
        {
            object stored = Master(data, c => Scalar(c, "SELECT password FROM __logins WHERE name = @a", login));
            return stored == null || stored is DBNull || (string)stored == Hash(password);
        }

        private static string Hash(string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(password ?? "")));
        }

        /// <summary>Runs on the server catalog in master.sqlite.</summary>
        private static T Master<T>(string data, Func<SqliteConnection, T> action)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + Path.Combine(data, "master.sqlite")))
            {
                c.Open();
                Scalar(c, "PRAGMA busy_timeout = 10000");
                Scalar(c, "CREATE TABLE IF NOT EXISTS __logins (name TEXT PRIMARY KEY COLLATE NOCASE, sid TEXT, type TEXT, password TEXT, is_disabled INTEGER, default_database_name TEXT)");
                Scalar(c, "INSERT OR IGNORE INTO __logins (name, sid, type, is_disabled, default_database_name) VALUES ('sa', 'sa', 'S', 0, 'master')");
                Scalar(c, "CREATE TABLE IF NOT EXISTS __databases (name TEXT PRIMARY KEY COLLATE NOCASE, compatibility_level INTEGER, recovery_model_desc TEXT, owner_sid TEXT)");
                return action(c);
            }
        }

        private static object Scalar(SqliteConnection c, string sql, params object[] args)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            {
                for (int i = 0; i < args.Length; i++) cmd.Parameters.Add(new SqliteParameter("@" + (char)('a' + i), args[i] ?? DBNull.Value));
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>The table a catalog view is read from: temp tables for the server's views, the database's own tables for its views.</summary>
        private string CatalogTable(string view)
        {
            switch (view.ToLowerInvariant())
            {
                case "databases": ServerView("sys_databases", Databases()); return "temp.sys_databases";
                case "server_principals":
                    ServerView("sys_server_principals", Master(_data, c => Rows(c, "SELECT rowid AS principal_id, name, sid, type, is_disabled, default_database_name FROM __logins")));
                    return "temp.sys_server_principals";
                case "database_principals": DatabaseCatalog(); return "dbo.__principals";
                case "schemas": DatabaseCatalog(); return "dbo.__schemas";
                default: throw new SqlError(208, "Invalid object name 'sys." + view + "'.");
            }
        }

        /// <summary>master, then every database file, with the level and recovery model set for it.</summary>
        private List<Dictionary<string, object>> Databases()
        {
            List<Dictionary<string, object>> settings = Master(_data, c => Rows(c, "SELECT * FROM __databases"));
            List<string> names = Directory.GetFiles(_data, "*.sqlite").Select(Path.GetFileNameWithoutExtension)
                .Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            names.Insert(0, "master");
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            for (int i = 0; i < names.Count; i++)
            {
                Dictionary<string, object> s = settings.FirstOrDefault(r => names[i].Equals((string)r["name"], StringComparison.OrdinalIgnoreCase));
                rows.Add(new Dictionary<string, object>
                {
                    { "name", names[i] },
                    { "database_id", i == 0 ? 1L : i + 4L },
                    { "compatibility_level", s == null ? CompatibilityLevel : s["compatibility_level"] },
                    { "recovery_model_desc", s == null ? "FULL" : s["recovery_model_desc"] },
                    { "owner_sid", s == null ? "sa" : s["owner_sid"] }
                });
            }
            return rows;
        }

        private static List<Dictionary<string, object>> Rows(SqliteConnection c, string sql)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using (SqliteCommand cmd = new SqliteCommand(sql, c))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.GetValue(i);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private void ServerView(string table, List<Dictionary<string, object>> rows)
        {
            Sql("DROP TABLE IF EXISTS temp." + table, null);
            string[] columns = rows.Count > 0 ? rows[0].Keys.ToArray() : new[] { "name" };
            Sql("CREATE TEMP TABLE " + table + " (" + string.Join(", ", columns.Select(c => c + (c.EndsWith("name") || c.EndsWith("_desc") ? " TEXT COLLATE NOCASE" : ""))) + ")", null);
            foreach (Dictionary<string, object> row in rows)
            {
                using (SqliteCommand cmd = new SqliteCommand("INSERT INTO temp." + table + " VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", _db))
                {
                    for (int i = 0; i < columns.Length; i++) cmd.Parameters.Add(new SqliteParameter("@p" + i, row[columns[i]] ?? DBNull.Value));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The database's principals and schemas, made on first use: dbo (mapped to the owner's login), guest,
        /// INFORMATION_SCHEMA, sys and the role db_owner.</summary>
        private void DatabaseCatalog()
        {
            if (Scalar("SELECT count(*) FROM dbo.sqlite_master WHERE name = '__principals'", null).Equals(1L)) return;
            string owner = _database.Equals("master", StringComparison.OrdinalIgnoreCase) ? "sa"
                : Convert.ToString(Master(_data, c => Scalar(c, "SELECT owner_sid FROM __databases WHERE name = @a", _database)) ?? "sa");
            Sql("CREATE TABLE dbo.__principals (principal_id INTEGER PRIMARY KEY, name TEXT UNIQUE COLLATE NOCASE, type TEXT, sid TEXT, default_schema_name TEXT COLLATE NOCASE)", null);
            Sql("CREATE TABLE dbo.__schemas (schema_id INTEGER PRIMARY KEY, name TEXT UNIQUE COLLATE NOCASE, principal_id INTEGER)", null);
            Sql("CREATE TABLE dbo.__role_members (role_principal_id INTEGER, member_principal_id INTEGER, UNIQUE (role_principal_id, member_principal_id))", null);
            Sql("INSERT INTO dbo.__principals VALUES (1, 'dbo', 'S', @name, 'dbo'), (2, 'guest', 'S', NULL, 'guest'), (3, 'INFORMATION_SCHEMA', 'S', NULL, NULL), (4, 'sys', 'S', NULL, NULL), (16384, 'db_owner', 'R', NULL, NULL)", owner);
            Sql("INSERT INTO dbo.__schemas VALUES (1, 'dbo', 1), (2, 'guest', 2), (3, 'INFORMATION_SCHEMA', 3), (4, 'sys', 4)", null);
        }

        private object PrincipalId(string name, string what)
        {
            DatabaseCatalog();
            object id = Scalar("SELECT principal_id FROM dbo.__principals WHERE name = @name", name);
            if (id == null) throw new SqlError(15151, "Cannot find the " + what + " '" + name + "', because it does not exist or you do not have permission.");
            return id;
        }

        private static string Option(IEnumerable<PrincipalOption> options, PrincipalOptionKind kind)
        {
            IdentifierPrincipalOption o = options.OfType<IdentifierPrincipalOption>().FirstOrDefault(x => x.OptionKind == kind);
            return o == null ? null : o.Identifier.Value;
        }

        /// <summary>The catalog and security statements; false for any other statement.</summary>
        private bool RunCatalog(TSqlStatement s, Dictionary<string, Var> vars, TdsWriter w)
        {
            if (s is CreateLoginStatement)
            {
                CreateLoginStatement cl = (CreateLoginStatement)s;
                PasswordCreateLoginSource pw = cl.Source as PasswordCreateLoginSource;
                IEnumerable<PrincipalOption> options = pw != null ? pw.Options : ((WindowsCreateLoginSource)cl.Source).Options;
                string password = pw == null ? null : Text(Eval(pw.Password, vars));
                string name = cl.Name.Value;
                Master(_data, c =>
                {
                    if (Scalar(c, "SELECT count(*) FROM __logins WHERE name = @a", name).Equals(1L))
                        throw new SqlError(15025, "The server principal '" + name + "' already exists.");
                    return Scalar(c, "INSERT INTO __logins VALUES (@a, @b, @c, @d, 0, @e)", name, name.ToLowerInvariant(), pw == null ? "U" : "S",
                        pw == null ? null : Hash(password), Option(options, PrincipalOptionKind.DefaultDatabase) ?? "master");
                });
            }
            else if (s is AlterLoginEnableDisableStatement)
            {
                AlterLoginEnableDisableStatement al = (AlterLoginEnableDisableStatement)s;
                object changed = Master(_data, c => { Scalar(c, "UPDATE __logins SET is_disabled = @a WHERE name = @b", al.IsEnable ? 0 : 1, al.Name.Value); return Scalar(c, "SELECT changes()"); });
                if (changed.Equals(0L)) throw new SqlError(15151, "Cannot alter the login '" + al.Name.Value + "', because it does not exist or you do not have permission.");
            }
            else if (s is AlterDatabaseSetStatement)
            {
                AlterDatabaseSetStatement ad = (AlterDatabaseSetStatement)s;
                string name = ad.DatabaseName.Value;
                Dictionary<string, object> db = Databases().FirstOrDefault(r => name.Equals((string)r["name"], StringComparison.OrdinalIgnoreCase));
                if (db == null) throw new SqlError(5011, "User does not have permission to alter database '" + name + "', the database does not exist, or the database is not in a state that allows access checks.", 14);
                foreach (DatabaseOption o in ad.Options)
                {
                    if (o is RecoveryDatabaseOption) db["recovery_model_desc"] = ((RecoveryDatabaseOption)o).Value.ToString().ToUpperInvariant().Replace("BULKLOGGED", "BULK_LOGGED");
                    else if (o.OptionKind == DatabaseOptionKind.CompatibilityLevel) db["compatibility_level"] = Convert.ToInt64(Eval(((LiteralDatabaseOption)o).Value, vars));
                    else throw new SqlError(50000, "The SQL Server stand-in does not set " + o.OptionKind + ".");
                }
                Master(_data, c => Scalar(c, "INSERT OR REPLACE INTO __databases VALUES (@a, @b, @c, @d)", db["name"], db["compatibility_level"], db["recovery_model_desc"], db["owner_sid"]));
            }
            else if (s is CreateUserStatement || s is AlterUserStatement)
            {
                UserStatement us = (UserStatement)s;
                string name = us.Name.Value, schema = Option(us.UserOptions, PrincipalOptionKind.DefaultSchema);
                DatabaseCatalog();
                if (s is CreateUserStatement)
                {
                    CreateUserStatement cu = (CreateUserStatement)s;
                    string login = cu.UserLoginOption != null && cu.UserLoginOption.Identifier != null ? cu.UserLoginOption.Identifier.Value : name;
                    if (Master(_data, c => Scalar(c, "SELECT count(*) FROM __logins WHERE name = @a", login)).Equals(0L))
                        throw new SqlError(15007, "'" + login + "' is not a valid login or you do not have permission.");
                    if (Scalar("SELECT count(*) FROM dbo.__principals WHERE name = @name", name).Equals(1L))
                        throw new SqlError(15023, "User, group, or role '" + name + "' already exists in the current database.");
                    using (SqliteCommand cmd = new SqliteCommand("INSERT INTO dbo.__principals (principal_id, name, type, sid, default_schema_name) VALUES ((SELECT max(principal_id) + 1 FROM dbo.__principals WHERE principal_id < 16384), @n, 'S', @s, @d)", _db))
                    {
                        cmd.Parameters.Add(new SqliteParameter("@n", name));
                        cmd.Parameters.Add(new SqliteParameter("@s", login.ToLowerInvariant()));
                        cmd.Parameters.Add(new SqliteParameter("@d", (object)schema ?? "dbo"));
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    PrincipalId(name, "user");
                    if (schema != null)
                    {
                        using (SqliteCommand cmd = new SqliteCommand("UPDATE dbo.__principals SET default_schema_name = @d WHERE name = @n", _db))
                        {
                            cmd.Parameters.Add(new SqliteParameter("@n", name));
                            cmd.Parameters.Add(new SqliteParameter("@d", schema));
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            else if (s is CreateSchemaStatement)
            {
                CreateSchemaStatement cs = (CreateSchemaStatement)s;
                object owner = cs.Owner == null ? 1L : PrincipalId(cs.Owner.Value, "user");
                if (Scalar("SELECT count(*) FROM dbo.__schemas WHERE name = @name", cs.Name.Value).Equals(1L))
                    throw new SqlError(2714, "There is already an object named '" + cs.Name.Value + "' in the database.");
                using (SqliteCommand cmd = new SqliteCommand("INSERT INTO dbo.__schemas (schema_id, name, principal_id) VALUES ((SELECT max(schema_id) + 1 FROM dbo.__schemas), @n, @o)", _db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@n", cs.Name.Value));
                    cmd.Parameters.Add(new SqliteParameter("@o", owner));
                    cmd.ExecuteNonQuery();
                }
            }
            else if (s is AlterAuthorizationStatement)
            {
                AlterAuthorizationStatement aa = (AlterAuthorizationStatement)s;
                if (aa.SecurityTargetObject.ObjectKind != SecurityObjectKind.Schema) throw new SqlError(50000, "The SQL Server stand-in changes the owner of schemas only.");
                string schema = aa.SecurityTargetObject.ObjectName.MultiPartIdentifier.Identifiers.Last().Value;
                object owner = PrincipalId(aa.PrincipalName.Value, "user");
                using (SqliteCommand cmd = new SqliteCommand("UPDATE dbo.__schemas SET principal_id = @o WHERE name = @n", _db))
                {
                    cmd.Parameters.Add(new SqliteParameter("@n", schema));
                    cmd.Parameters.Add(new SqliteParameter("@o", owner));
                    if (cmd.ExecuteNonQuery() == 0) throw new SqlError(15151, "Cannot find the schema '" + schema + "', because it does not exist or you do not have permission.");
                }
            }
            else if (s is ExecuteStatement && ((ExecuteStatement)s).ExecuteSpecification.ExecutableEntity is ExecutableStringList)
            {
                ExecutableStringList list = (ExecutableStringList)((ExecuteStatement)s).ExecuteSpecification.ExecutableEntity;
                string sql = string.Concat(list.Strings.Select(v => Text(Eval(v, vars))));
                foreach (TSqlBatch batch in Parse(sql).Batches)
                    foreach (TSqlStatement inner in batch.Statements) Run(inner, NewFrame(), w, true);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>sp_addrolemember @rolename, @membername; false for any other name.</summary>
        private bool SystemProcedure(string name, List<Param> args)
        {
            if (!name.Equals("sp_addrolemember", StringComparison.OrdinalIgnoreCase)) return false;
            if (args.Count < 2) throw new SqlError(201, "Procedure or function 'sp_addrolemember' expects parameter '@membername', which was not supplied.");
            object role = PrincipalId(Text(args[0].Value), "role"), member = PrincipalId(Text(args[1].Value), "user");
            using (SqliteCommand cmd = new SqliteCommand("INSERT OR IGNORE INTO dbo.__role_members VALUES (@r, @m)", _db))
            {
                cmd.Parameters.Add(new SqliteParameter("@r", role));
                cmd.Parameters.Add(new SqliteParameter("@m", member));
                cmd.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>The '+' tokens that join text (T-SQL's + on strings is SQLite's ||).</summary>
        private static HashSet<int> Concatenations(TSqlFragment f, Dictionary<string, Var> vars)
        {
            Concats v = new Concats(vars);
            f.Accept(v);
            return v.Tokens;
        }

        private class Concats : TSqlFragmentVisitor
        {
            public readonly HashSet<int> Tokens = new HashSet<int>();
            private readonly Dictionary<string, Var> _vars;

            public Concats(Dictionary<string, Var> vars) { _vars = vars; }

            private bool IsText(ScalarExpression e)
            {
                if (e is StringLiteral) return true;
                if (e is FunctionCall) return ((FunctionCall)e).FunctionName.Value.Equals("QUOTENAME", StringComparison.OrdinalIgnoreCase);
                if (e is ParenthesisExpression) return IsText(((ParenthesisExpression)e).Expression);
                if (e is BinaryExpression) return ((BinaryExpression)e).BinaryExpressionType == BinaryExpressionType.Add && (IsText(((BinaryExpression)e).FirstExpression) || IsText(((BinaryExpression)e).SecondExpression));
                Var v;
                return e is VariableReference && _vars != null && _vars.TryGetValue(((VariableReference)e).Name, out v) && v.Type == SqlType.NVarChar;
            }

            public override void Visit(BinaryExpression node)
            {
                if (!IsText(node)) return;
                for (int i = node.FirstExpression.LastTokenIndex + 1; i < node.SecondExpression.FirstTokenIndex; i++)
                    if (node.ScriptTokenStream[i].TokenType == TSqlTokenType.Plus) Tokens.Add(i);
            }
        }
    }
}
