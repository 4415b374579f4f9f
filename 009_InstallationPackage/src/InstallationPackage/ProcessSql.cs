using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.Collections;
using System.Windows.Forms;
using SmoServer = Microsoft.SqlServer.Management.Smo.Server;
using SmoUser = Microsoft.SqlServer.Management.Smo.User;

namespace InstallationPackage
{
    /// <summary>   A process SQL. </summary>
    public class ProcessSql
    {
        private string _serverName = string.Empty;
        private string _userName = string.Empty;
        private string _schema = string.Empty;
        private string _productDB = string.Empty;
        private string _password = string.Empty;
        private bool _loginSecure = true;
        private string _loginName = string.Empty;
        /// <summary>
        /// These credentials are used only to connect the installer itself when LoginSecure is
        /// false. They are separate from the user and password set by InitSql.
        /// </summary>
        private string _loginPass = string.Empty;
        private string _lastError = string.Empty;

        private SmoServer _srv = null;
        /// <summary>   Gets or sets the database schema pair. </summary>
        ///
        /// <value> The database schema pair. </value>
        public IDictionary<string, string> DbSchemaPair
        {
            get { return _dbSchemaPair; }
            set { _dbSchemaPair = value; }
        }

        private IDictionary<string, string> _dbSchemaPair = new Dictionary<string, string>();
        /// <summary>   Gets or sets a value indicating whether the login secure. </summary>
        ///
        /// <value> true if login secure, false if not. </value>
        public bool LoginSecure
        {
            get { return _loginSecure; }
            set { _loginSecure = value; }
        }

        /// <summary>   Gets or sets the name of the login. </summary>
        ///
        /// <value> The name of the login. </value>
        public string LoginName
        {
            get { return _loginName; }
            set { _loginName = value; }
        }

        /// <summary>   Gets or sets the login pass. </summary>
        ///
        /// <value> The login pass. </value>
        public string LoginPass
        {
            get { return _loginPass; }
            set { _loginPass = value; }
        }

        /// <summary>   Gets the last error. </summary>
        ///
        /// <value> The last error. </value>
        public string LastError
        {
            get { return _lastError; }
        }

        private string _serviceName = string.Empty;

        /// <summary>   Gets the name of the service. </summary>
        ///
        /// <value> The name of the service. </value>
        public string ServiceName
        {
            get { return _serviceName; }
        }

        private string _hostName = string.Empty;

        /// <summary>   Gets the name of the host. </summary>
        ///
        /// <value> The name of the host. </value>
        public string HostName
        {
            get { return _hostName; }
        }

        private bool _useDefaultSchema = false;

        /// <summary>   Gets a value indicating whether the use default schema. </summary>
        ///
        /// <value> true if use default schema, false if not. </value>
        public bool UseDefaultSchema
        {
            get { return _useDefaultSchema; }
        }

        /// <summary>   Initializes a new instance of the ProcessSql class. </summary>
        public ProcessSql()
        {

        }

        /// <summary>   Initialises the SQL. </summary>
        ///
        /// <param name="user">     The user. </param>
        /// <param name="schema">   The schema. </param>
        /// <param name="pass">     The pass. </param>
        /// <param name="server">   The server. </param>
        ///
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool InitSql(string user, string schema, string pass, string server)
        {
            try
            {
                _serverName = server;
                _userName = user;
                _schema = schema;
                _password = pass ?? string.Empty;

                System.Diagnostics.Trace.WriteLine(string.Format("ProcessSql >> user: '{0}'", user));
                System.Diagnostics.Trace.WriteLine(string.Format("ProcessSql >> schema: '{0}'", schema));
                System.Diagnostics.Trace.WriteLine(string.Format("ProcessSql >> _loginName: '{0}'", _loginName));
                System.Diagnostics.Trace.WriteLine(string.Format("ProcessSql >> Connecting to server '{0}'", server));
                var connection = new ServerConnection(server);
                connection.LoginSecure = _loginSecure;
                if (!_loginSecure)
                {
                    connection.Login = _loginName;
                    connection.Password = _loginPass;
                }
                _srv = new SmoServer(connection);
                System.Diagnostics.Trace.WriteLine(string.Format("ProcessSql >> Connected to server '{0}'; Version: {1}", server, _srv.Information.Version));
                return true;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.WriteLine("ProcessSql >> ErrorMessage >> " + exc.Message);
                return false;
            }
        }

        /// <summary>   Creates the database. </summary>
        ///
        /// <param name="dbName">   Name of the database. </param>
        ///
        /// <returns>   A Database. </returns>
        private Database CreateDB(string dbName)
        {
            Database result = null;
            try
            {
                result = _srv.Databases[dbName];
                if (result == null)
                {
                    Logger.WriteLine("CreateDB >> Creating new database with name: " + dbName);
                    result = new Database(_srv, dbName);
                    result.RecoveryModel = RecoveryModel.Simple;
                    result.Create();
                    Logger.WriteLine(string.Format("CreateDB >> Database '{0}' created", dbName));

                }
                else
                {
                    Logger.WriteLine(string.Format("CreateDB >> Database '{0}' already exists", dbName));
                }

                return result;
            }
            catch (SqlServerManagementException smex)
            {
                Logger.WriteLine("CreateDB >> Error >> " + smex.Message);
                _lastError = smex.Message;
                return null;
            }
            catch (Exception exc)
            {
                Logger.WriteLine("CreateDB >> Error >> " + exc.Message);
                _lastError = exc.Message;
                return null;
            }
        }

        /// <summary>   Ensures database. </summary>
        ///
        /// <param name="dbName">           Name of the database. </param>
        /// <param name="ErrorMessage">     Message describing the error. </param>
        ///
        /// <returns>   true if it succeeds, false if it fails. </returns>
        public bool EnsureDatabase(string dbName, ref string ErrorMessage)
        {
            Logger.WriteLine("EnsureDatabase >> Creating database: " + dbName);
            try
            {
                Database db = CreateDB(dbName);
                if (db != null)
                {
                    //------------- create schema
                    Schema schem = null;
                    string schemaName = null;
                    SmoUser user = null;
                    // Any domain prefix is dropped, so "DOMAIN\\svc" becomes schema "svc".
                    schemaName = CorrectSchema(_schema);
                    Logger.WriteLine("EnsureDatabase >> SchemaName: " + schemaName);
                    try
                    {
                        schem = db.Schemas[schemaName];
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLine(string.Format("EnsureDatabase >> Checking error '{0}'", exc));
                    }
                    if (schem == null)
                    {
                        Logger.WriteLine(string.Format("EnsureDatabase >> Creating new schema '{0}' for database '{1}'", schemaName, dbName));
                        schem = new Schema();
                        schem.Name = schemaName;
                        schem.Parent = db;
                        schem.Create();
                        // The database default schema is changed only when the schema is newly
                        // created.
                        db.DefaultSchema = schemaName;
                        db.Alter();

                        Logger.WriteLine(string.Format("EnsureDatabase >> Schema '{0}' for database '{1}' was created", schemaName, dbName));
                    }
                    if (DbSchemaPair.ContainsKey(dbName))
                    {
                        DbSchemaPair[dbName] = schemaName;
                    }
                    else
                    {
                        DbSchemaPair.Add(dbName, schemaName);
                    }
                    //--------------- login
                    // The installer's own account may have no login of its own (see CreateLogin).
                    Login normlogin = GetCorrectLogin(_srv.Logins, _userName);
                    string usernameInDb = normlogin == null ? null : normlogin.GetDatabaseUser(dbName);
                    if (string.IsNullOrEmpty(usernameInDb))
                    {
                        Logger.WriteLine(string.Format("EnsureDatabase >> database '{0}' has probably windows account as owner", dbName));
                    }
                    else
                        user = db.Users[usernameInDb];
                    if (user == null)
                    {
                        // Falls back to a user named after the account without its domain part.
                        user = db.Users[CorrectSchema(_userName)];
                        if (user != null)
                            Logger.WriteLine(string.Format("EnsureDatabase >> User '{0}' already exists for login '{1}'", user.Name, user.Login));
                    }

                    if (user == null)
                    {
                        Logger.WriteLine(string.Format("EnsureDatabase >> Creating new user '{0}' for database '{1}'", _userName, dbName));

                        user = new SmoUser();
                        user.Name = CorrectSchema(_userName);

                        user.Parent = db;
                        user.Login = _userName;

                        user.DefaultSchema = schemaName;
                        user.Create();
                        Logger.WriteLine(string.Format("EnsureDatabase >> User '{0}' for database '{1}' was created", _userName, dbName));
                    }
                    else
                    {
                        Logger.WriteLine(string.Format("EnsureDatabase >> User '{0}' already exists in database '{1}'", _userName, dbName));
                    }

                    try
                    {
                        // Ownership transfer failures are only traced, because the schema may
                        // already be owned or in use.
                        schem.Owner = user.Name;
                        schem.Alter();
                    }
                    catch (Exception exc)
                    {
                        Tools.TraceOutput("EnsureDatabase", dbName, exc.Message);
                    }

                    if (user != null && !user.IsSystemObject)
                    {
                        Logger.WriteLine("EnsureDatabase >> granting DB_OWNER for user " + user.Name);

                        user.AddToRole("db_owner");
                        user.Alter();
                    }
                    DatabaseMapping dbmap = normlogin == null ? null : new DatabaseMapping(normlogin.Name, db.Name, normlogin.Name);
                    return true;
                }
                else
                {
                    Logger.WriteLine("EnsureDatabase >> Database was not created.");
                    return false;
                }
            }
            catch (Exception exc)
            {
                ErrorMessage = exc.Message;
                Logger.WriteLine("EnsureDatabase >> " + exc.ToString());
            }
            return false;
        }

        /// <summary>   Creates the login. </summary>
        ///
        /// <param name="userName"> Name of the user. </param>
        public void CreateLogin(string userName)
        {
            try
            {
                Logger.WriteLine(string.Format("CreateLogin >> Creating  login: '{0}'", userName));
                Logger.WriteLine(string.Format("CreateLogin >> login secure: '{0}'", _loginSecure));
                Logger.WriteLine(string.Format("CreateLogin >> login name: '{0}'", LoginName));
                Logger.WriteLine(string.Format("CreateLogin >> DB server: '{0}'", _srv.Name));

                //we search for login with this username
                Login login = GetCorrectLogin(_srv.Logins, userName);
                if (login == null)
                {

                    Logger.WriteLine(string.Format("CreateLogin >> login '{0}' does not exists in the database.", userName));
                    login = new Login();

                    login.Name = userName;
                    login.Parent = _srv;
                    login.DefaultDatabase = "Master";
                    // For Windows authentication, no login is created (nor enabled) when the
                    // account is the one running the installer.
                    if (_loginSecure)
                    {
                        string currentUserName = SystemInformation.UserDomainName + "\\" + SystemInformation.UserName;
                        if (!currentUserName.Equals(userName))
                        {
                            login.LoginType = LoginType.WindowsUser;
                            login.Create();
                            login.Enable();
                        }
                    }
                    else
                    {
                        login.LoginType = LoginType.SqlLogin;
                        login.Create(_password);
                        login.Enable();
                    }
                    Logger.WriteLine(string.Format("CreateLogin >> Database login '{0}' created", userName));
                }
                else
                {
                    Logger.WriteLine(string.Format("CreateLogin >> Database login '{0}' already exists", userName));
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine("CreateLogin >> " + ex.Message);
                throw;
            }
        }

        /// <summary>   Corrects the schema described by schema. </summary>
        ///
        /// <param name="schema">    The schema. </param>
        ///
        /// <returns>   A string. </returns>
        public static string CorrectSchema(string schema)
        {
            string s = schema;
            int junctionIndex = s.IndexOf("\\");
            if (junctionIndex >= 0)
                s = s.Substring(junctionIndex + 1);
            return s;
        }

        /// <summary>   Gets a correct login. </summary>
        ///
        /// <exception cref="Exception">    Thrown when an Exception error occurs. </exception>
        ///
        /// <param name="logins">   The logins. </param>
        /// <param name="userName"> Name of the user. </param>
        ///
        /// <returns>   The correct login. </returns>
        private Login GetCorrectLogin(LoginCollection logins, string userName)
        {
            try
            {
                Login result = null;
                IEnumerator iter = logins.GetEnumerator();
                while (iter.MoveNext())
                {
                    Login item = (Login)iter.Current;
                    if (item.Name.ToLower() == userName.ToLower())
                    {
                        result = item;
                        break;
                    }
                }

                if (_loginSecure)
                {
                    if (result == null)
                    {
                        // "DOMAIN\user" and "user" both look for "<server>\user".
                        string userLogin = "\\" + CorrectSchema(userName);
                        result = logins[_serverName + userLogin];
                    }
                }
                return result;
            }
            catch (Exception exc)
            {
                Logger.WriteLine("Could not find login >> " + exc.Message);
                throw;
            }
        }
    }
}
