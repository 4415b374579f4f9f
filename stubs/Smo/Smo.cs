// Stand-in for SQL Server Management Objects, Microsoft.SqlServer.Management.Smo: the Server,
// Database, Schema, Login and User objects the installer creates and reads, each doing its work as
// T-SQL (catalog views sys.databases, sys.schemas, sys.server_principals, sys.database_principals)
// over the ServerConnection. Errors come as SqlServerManagementException, as SMO's do.
namespace Microsoft.SqlServer.Management.Smo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Microsoft.SqlServer.Management.Common;

    public enum RecoveryModel
    {
        Full = 1,
        BulkLogged = 2,
        Simple = 3
    }

    public enum LoginType
    {
        /// <summary>
        /// This enum has only the first three kinds of SMO's LoginType, so certificate and
        /// asymmetric-key logins have no member here.
        /// </summary>
        WindowsUser = 0,
        WindowsGroup = 1,
        SqlLogin = 2
    }

    public class ServerInformation
    {
        private readonly ServerConnection _connection;

        internal ServerInformation(ServerConnection connection)
        {
            _connection = connection;
        }

        public Version Version
        {
            get { return new Version(Smo.Run(() => _connection.ServerVersion, "Connect", _connection.ServerInstance)); }
        }
    }

    internal static class Smo
    {
        /// <summary>Runs an operation, giving its failure in SMO's "X failed for Y" form.</summary>
        internal static T Run<T>(Func<T> operation, string action, string name)
        {
            try
            {
                return operation();
            }
            catch (Exception exc)
            {
                throw new SqlServerManagementException(string.Format("{0} failed for '{1}'. {2}", action, name, exc.Message), exc);
            }
        }

        internal static void Run(Action operation, string action, string name)
        {
            Run<object>(() => { operation(); return null; }, action, name);
        }
    }

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            ConnectionContext = serverConnection;
            Information = new ServerInformation(serverConnection);
        }

        public ServerConnection ConnectionContext { get; private set; }

        public ServerInformation Information { get; private set; }

        public string Name
        {
            get { return ConnectionContext.ServerInstance; }
        }

        public DatabaseCollection Databases
        {
            // This makes a new collection each time, and each lookup reads the server. A database
            // made by other means therefore shows up at once, where SMO's collection is cached
            // until refreshed.
            get { return new DatabaseCollection(this); }
        }

        public LoginCollection Logins
        {
            get
            {
                LoginCollection logins = new LoginCollection();
                List<object[]> rows = Smo.Run(() => ConnectionContext.ExecuteRows(null,
                    "SELECT name FROM sys.server_principals WHERE type IN ('S', 'U', 'G')"), "Enumerate logins", Name);
                foreach (object[] row in rows)
                    logins.Add(new Login(this, (string)row[0]));
                return logins;
            }
        }
    }

    public class DatabaseCollection
    {
        private readonly Server _server;

        internal DatabaseCollection(Server server)
        {
            _server = server;
        }

        /// <summary>The database of that name, or null when the server has none.</summary>
        public Database this[string name]
        {
            get
            {
                List<object[]> rows = Smo.Run(() => _server.ConnectionContext.ExecuteRows(null,
                    "SELECT name FROM sys.databases WHERE name = @name", "@name", name), "Read database", name);
                return rows.Count == 0 ? null : new Database(_server, (string)rows[0][0]) { Exists = true };
            }
        }
    }

    public class Database
    {
        private RecoveryModel? _recoveryModel;
        private string _defaultSchema;

        public Database(Server server, string name)
        {
            Parent = server;
            Name = name;
        }

        public Server Parent { get; private set; }

        public string Name { get; private set; }

        internal bool Exists { get; set; }

        public RecoveryModel RecoveryModel
        {
            // Unless it is set, this gives Full rather than the recovery model the database has on
            // the server, which SMO reads. Create and Alter write the model only once it is set.
            get { return _recoveryModel ?? RecoveryModel.Full; }
            set { _recoveryModel = value; }
        }

        public string DefaultSchema
        {
            // Unless it is set, this gives dbo rather than the connected user's default schema
            // read from the server, as SMO gives it.
            get { return _defaultSchema ?? "dbo"; }
            set { _defaultSchema = value; }
        }

        public SchemaCollection Schemas
        {
            get { return new SchemaCollection(this); }
        }

        public UserCollection Users
        {
            get { return new UserCollection(this); }
        }

        public void Create()
        {
            Smo.Run(() =>
            {
                Parent.ConnectionContext.ExecuteNonQuery(null, "CREATE DATABASE " + ServerConnection.Quote(Name));
                Exists = true;
                AlterRecovery();
            }, "Create", Name);
        }

        /// <summary>Writes the recovery model and the connected user's default schema, if set.</summary>
        public void Alter()
        {
            Smo.Run(() =>
            {
                AlterRecovery();
                if (_defaultSchema != null)
                {
                    // dbo (the owner's and sysadmins' user) always keeps the schema dbo.
                    string user = (string)Parent.ConnectionContext.ExecuteRows(Name, "SELECT USER_NAME()")[0][0];
                    if (string.Compare(user, "dbo", true) != 0)
                        Parent.ConnectionContext.ExecuteNonQuery(Name, "ALTER USER " + ServerConnection.Quote(user)
                            + " WITH DEFAULT_SCHEMA = " + ServerConnection.Quote(_defaultSchema));
                }
            }, "Alter", Name);
        }

        private void AlterRecovery()
        {
            if (_recoveryModel == null)
                return;
            string model = _recoveryModel == RecoveryModel.Simple ? "SIMPLE" : _recoveryModel == RecoveryModel.BulkLogged ? "BULK_LOGGED" : "FULL";
            Parent.ConnectionContext.ExecuteNonQuery(null, "ALTER DATABASE " + ServerConnection.Quote(Name) + " SET RECOVERY " + model);
        }
    }

    public class SchemaCollection
    {
        private readonly Database _database;

        internal SchemaCollection(Database database)
        {
            _database = database;
        }

        public Schema this[string name]
        {
            get
            {
                List<object[]> rows = Smo.Run(() => _database.Parent.ConnectionContext.ExecuteRows(_database.Name,
                    "SELECT s.name, p.name FROM sys.schemas s LEFT JOIN sys.database_principals p ON p.principal_id = s.principal_id WHERE s.name = @name",
                    "@name", name), "Read schema", name);
                if (rows.Count == 0)
                    return null;
                return new Schema { Name = (string)rows[0][0], Parent = _database, _owner = rows[0][1] as string };
            }
        }
    }

    public class Schema
    {
        internal string _owner;
        private bool _ownerChanged;

        public string Name { get; set; }

        public Database Parent { get; set; }

        public string Owner
        {
            get { return _owner; }
            set { _owner = value; _ownerChanged = true; }
        }

        public void Create()
        {
            Smo.Run(() =>
            {
                string sql = "CREATE SCHEMA " + ServerConnection.Quote(Name);
                if (_ownerChanged)
                    sql += " AUTHORIZATION " + ServerConnection.Quote(_owner);
                Parent.Parent.ConnectionContext.ExecuteNonQuery(Parent.Name, sql);
                _ownerChanged = false;
            }, "Create", Name);
        }

        public void Alter()
        {
            if (!_ownerChanged)
                return;
            Smo.Run(() => Parent.Parent.ConnectionContext.ExecuteNonQuery(Parent.Name,
                "ALTER AUTHORIZATION ON SCHEMA::" + ServerConnection.Quote(Name) + " TO " + ServerConnection.Quote(_owner)), "Alter", Name);
            _ownerChanged = false;
        }
    }

    public class LoginCollection : IEnumerable
    {
        private readonly List<Login> _logins = new List<Login>();

        internal void Add(Login login)
        {
            _logins.Add(login);
        }

        public Login this[string name]
        {
            get { return _logins.Find(l => string.Compare(l.Name, name, true) == 0); }
        }

        public IEnumerator GetEnumerator()
        {
            return _logins.GetEnumerator();
        }
    }

    public class Login
    {
        public Login()
        {
        }

        internal Login(Server server, string name)
        {
            Parent = server;
            Name = name;
        }

        public string Name { get; set; }

        public Server Parent { get; set; }

        public string DefaultDatabase { get; set; }

        public LoginType LoginType { get; set; }

        public void Create()
        {
            // LoginType is ignored here, so this overload always makes a Windows login, whereas
            // SMO picks the kind of login from LoginType.
            Smo.Run(() => Parent.ConnectionContext.ExecuteNonQuery(null, "CREATE LOGIN " + ServerConnection.Quote(Name)
                + " FROM WINDOWS" + DefaultDatabaseClause(" WITH ")), "Create", Name);
        }

        /// <summary>Creates the SQL Server login with the password (passed as a parameter).</summary>
        public void Create(string password)
        {
            // LoginType is ignored here too, so this always makes a SQL Server login whatever
            // LoginType says.
            Smo.Run(() => Parent.ConnectionContext.ExecuteNonQuery(null,
                "DECLARE @sql nvarchar(max) = N'CREATE LOGIN ' + QUOTENAME(@name) + N' WITH PASSWORD = ' + QUOTENAME(@password, '''')"
                + " + N'" + DefaultDatabaseClause(", ").Replace("'", "''") + "'; EXEC (@sql)",
                "@name", Name, "@password", password ?? string.Empty), "Create", Name);
        }

        public void Enable()
        {
            Smo.Run(() => Parent.ConnectionContext.ExecuteNonQuery(null, "ALTER LOGIN " + ServerConnection.Quote(Name) + " ENABLE"), "Enable", Name);
        }

        /// <summary>The name of the user this login maps to in the database, or null.</summary>
        public string GetDatabaseUser(string databaseName)
        {
            List<object[]> rows = Smo.Run(() => Parent.ConnectionContext.ExecuteRows(databaseName,
                "SELECT dp.name FROM sys.database_principals dp JOIN sys.server_principals sp ON sp.sid = dp.sid WHERE sp.name = @login",
                "@login", Name), "Get database user", Name);
            return rows.Count == 0 ? null : (string)rows[0][0];
        }

        private string DefaultDatabaseClause(string prefix)
        {
            return string.IsNullOrEmpty(DefaultDatabase) ? string.Empty : prefix + "DEFAULT_DATABASE = " + ServerConnection.Quote(DefaultDatabase);
        }
    }

    public class UserCollection
    {
        private readonly Database _database;

        internal UserCollection(Database database)
        {
            _database = database;
        }

        public User this[string name]
        {
            get
            {
                List<object[]> rows = Smo.Run(() => _database.Parent.ConnectionContext.ExecuteRows(_database.Name,
                    "SELECT dp.name, sp.name, dp.principal_id, dp.default_schema_name FROM sys.database_principals dp LEFT JOIN sys.server_principals sp ON sp.sid = dp.sid"
                    + " WHERE dp.name = @name AND dp.type IN ('S', 'U', 'G')", "@name", name), "Read user", name);
                if (rows.Count == 0)
                    return null;
                object[] row = rows[0];
                return new User
                {
                    Name = (string)row[0],
                    Login = row[1] as string,
                    Parent = _database,
                    DefaultSchema = row[3] as string,
                    IsSystemObject = Convert.ToInt32(row[2]) < 5
                };
            }
        }
    }

    public class User
    {
        public string Name { get; set; }

        public Database Parent { get; set; }

        public string Login { get; set; }

        public string DefaultSchema { get; set; }

        /// <summary>dbo, guest, INFORMATION_SCHEMA and sys (principal IDs below 5).</summary>
        public bool IsSystemObject { get; internal set; }

        public void Create()
        {
            string sql = "CREATE USER " + ServerConnection.Quote(Name);
            if (!string.IsNullOrEmpty(Login))
                sql += " FOR LOGIN " + ServerConnection.Quote(Login);
            if (!string.IsNullOrEmpty(DefaultSchema))
                sql += " WITH DEFAULT_SCHEMA = " + ServerConnection.Quote(DefaultSchema);
            Smo.Run(() => Parent.Parent.ConnectionContext.ExecuteNonQuery(Parent.Name, sql), "Create", Name);
        }

        public void AddToRole(string role)
        {
            Smo.Run(() => Parent.Parent.ConnectionContext.ExecuteNonQuery(Parent.Name,
                "EXEC sp_addrolemember @role, @user", "@role", role, "@user", Name), "Add to role", Name);
        }

        /// <summary>Writes the default schema.</summary>
        public void Alter()
        {
            if (string.IsNullOrEmpty(DefaultSchema))
                return;
            Smo.Run(() => Parent.Parent.ConnectionContext.ExecuteNonQuery(Parent.Name, "ALTER USER " + ServerConnection.Quote(Name)
                + " WITH DEFAULT_SCHEMA = " + ServerConnection.Quote(DefaultSchema)), "Alter", Name);
        }
    }

    public class DatabaseMapping
    {
        public DatabaseMapping(string loginName, string dbName, string userName)
        {
            LoginName = loginName;
            DBName = dbName;
            UserName = userName;
        }

        public string LoginName { get; private set; }

        public string DBName { get; private set; }

        public string UserName { get; private set; }
    }
}
