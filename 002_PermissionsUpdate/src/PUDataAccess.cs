/*
 * Reads database settings from the registry, builds a SQL Server or Oracle connection string, and
 * then runs every folder, file, machine and ACL query against whichever of the two databases was
 * configured. The constructor must finish first: it sets the connection string, the schema prefix,
 * the database type and the machine id, and every later call reads these fields. Each public query
 * method builds a WHERE clause, then hands it to a SQL Server or an Oracle twin according to
 * _dbtype. Read methods trace failures and return a table that may be empty. ACL updates call
 * stored procedures and let exceptions reach the caller.
 */
using System;
using System.Data;


using System.Data.OracleClient;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Linq;
using System.Diagnostics;

namespace PermissionsUpdate
{
    internal class PUDataAccess
    {
        private const string WA = "Windows Authentication";

        /// <summary>
        /// Connection string built by one of the two private SetConnstring overloads. It stays null
        /// if the registry key is missing or reading it throws.
        /// </summary>
        string _connstring;
        /// <summary>
        /// Schema name from the registry value "dbschema". It is put in front of every table and
        /// procedure name as "{schema}.NAME". If the value is empty, the names start with a bare
        /// dot.
        /// </summary>
        string _schema;

        /// <summary>
        /// Id of this machine's row in PAM_FS_MACHINES. It is -1 when no row matches or the lookup
        /// fails, and it is copied into every MACHINE_ID filter.
        /// </summary>
        public int _machineID;
        /// <summary>
        /// 0 selects the SQL Server code paths. 1 selects Oracle and is used for any "dbtype" other
        /// than exactly "sqlserver".
        /// </summary>
        int _dbtype;

        /// <summary>
        /// Chooses how LAST_UPDATE is compared with the caller's date. Before keeps rows updated at
        /// or before it, After keeps rows updated at or after it, and both also keep rows whose
        /// LAST_UPDATE is NULL.
        /// </summary>
        public enum TimeFilterType
        {
            NoFilter=0,
            Before,
            After
        }
   
        /// <summary>
        /// All configuration is loaded here. A false result from SetConnstring is ignored, so the
        /// object can exist with no connection string and _dbtype 0.
        /// </summary>
        public PUDataAccess()
        {
            SetConnstring();
        }
 
        /// <summary>
        /// Opens and immediately disposes a connection of the configured type. It returns false
        /// rather than throwing on any error, and the error message goes to Trace.
        /// </summary>
        public bool TestConnection()
        {
            bool ret = false;

            try
            {
                if (_dbtype == 0)
                {
                    using (SqlConnection conn = new SqlConnection(_connstring))
                    {
                        conn.Open();
                        ret = conn.State == ConnectionState.Open;
                    }
                }
                else
                {
                    using (OracleConnection conn = new OracleConnection(_connstring))
                    {
                        conn.Open();
                        ret = conn.State == ConnectionState.Open;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>TestConnection: " + ex.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Order matters. _dbtype, _connstring and _schema must be set before GetMachineID runs,
        /// because that lookup picks its provider and connection from them.
        /// </summary>
        public bool SetConnstring()
        {
            RegistryKey mKey = GetRegistryFsaPAM();
            try
            {
                if (mKey == null)
                {
                    Trace.WriteLine("PermissionsUpdate>>SetConnstring - regisry key not found ");
                    return false;
                }

                string dbType = mKey.GetValue("dbtype", "").ToString();

                string dbUser = mKey.GetValue("dbuser", "").ToString();
                string dbConnectionString = mKey.GetValue("dbconnectionstring", "").ToString();

                string dbPassword = "";
                // An empty user means no password is read or decrypted. For SQL Server, that same
                // empty user switches the connection to Windows integrated security.
                if (dbUser.Length > 0)
                {
                    dbPassword = PassEncryptClass.Decrypt(mKey.GetValue("dbpassword", "").ToString ());
                }

                _schema = mKey.GetValue("dbschema", "").ToString();

                // The comparison is exact and case-sensitive. "SqlServer" or an empty value falls
                // through to Oracle.
                if (dbType == "sqlserver")
                {
                    _dbtype = 0;
                    bool isWA = (dbUser.Length == 0);
                    SetConnstring(dbConnectionString, isWA, dbUser, dbPassword);
                }
                else
                {
                    _dbtype = 1;
                    SetConnstring(dbConnectionString, dbUser, dbPassword, true);
                }

                // An explicit "MachineName" registry value overrides the local computer name, so
                // the machine id can be looked up under a different name.
                string machineName = mKey.GetValue("MachineName", "").ToString();
                if (String.IsNullOrEmpty(machineName))
                {
                    machineName = Environment.MachineName;
                }

                _machineID = GetMachineID(machineName);

                // The key is closed only on this success path. If an earlier line throws, the
                // catch returns without closing it.
                mKey.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>SetConnstring : " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the 64-bit view of HKLM and tries four fixed subkey paths in order: two base
        /// folders, each directly under Software and under Wow6432Node. It returns the first key
        /// that exists and has a "dbtype" value, or null if none does. The caller owns the returned
        /// key and must close it.
        /// </summary>
        private RegistryKey GetRegistryFsaPAM()
        {
            RegistryKey ret = null;
            using (RegistryKey sKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                string[] paths = {
                                     "Software\\Brabefen\\fsaPAM",
                                     "Software\\Wow6432Node\\Brabefen\\fsaPAM",
                                     @"Software\Galmetor & Zenvano\fsaPAM",
                                     @"Software\Wow6432Node\Galmetor & Zenvano\fsaPAM"
                                 };


                int cnt = 0;
                // cnt is incremented inside the OpenSubKey call, so each pass tries the next path,
                // and the loop stops after the fourth path even if nothing matched.
                while(ret == null && cnt < 4)
                {
                    Trace.WriteLine("PermissionsUpdate>>SetConnstring: " + paths[cnt]);
                    ret = sKey.OpenSubKey(paths[cnt++]);
                    // A key that exists but has no "dbtype" value is rejected, so the search moves
                    // on to the next path.
                    if (ret != null && !ret.GetValueNames().Contains("dbtype"))
                        ret = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Keeps the server and database parts of the registry connection string. With Windows
        /// authentication it turns on IntegratedSecurity; otherwise it sets the user id and
        /// password and turns on PersistSecurityInfo.
        /// </summary>
        private void SetConnstring(string dbconnectionstring, bool isWindowsAuthentication, string user, string pass)
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.ConnectionString = dbconnectionstring;
            if (isWindowsAuthentication)
            {
                csb.IntegratedSecurity = true;
            }
            else
            {
                csb.PersistSecurityInfo = true;
                csb.UserID = user;
                csb.Password = pass;
            }
            _connstring = csb.ConnectionString;
        }
        
        /// <summary>
        /// Oracle connection string. It always gets user id, password and PersistSecurityInfo, even
        /// when the user is empty. The trailing bool is never read inside this method.
        /// </summary>
        private void SetConnstring(string dbconnectionstring, string user, string pass, bool dummy)
        {
            OracleConnectionStringBuilder csb = new OracleConnectionStringBuilder();
            csb.ConnectionString = dbconnectionstring;
            csb.PersistSecurityInfo = true;
            csb.UserID = user;
            csb.Password = pass;
            _connstring = csb.ConnectionString;
          
            
        }

        /// <summary>
        /// Returns the folders whose PARENT_ID is folderId on this machine. Rows come back with
        /// FOLDER_ID, FOLDER and ACL_ID, optionally narrowed by LAST_UPDATE.
        /// </summary>
        public DataTable GetArchivedSubFolders(int folderId, TimeFilterType timeFilterType, DateTime dateTimeFilter)
        {
            // prepare the dynamical where condition part 
            int filterType = 0;
            string dateFilter = "";
            // filterType 1 tells the provider method to bind the @dt parameter. It stays 0 only
            // for NoFilter.
            if (timeFilterType != TimeFilterType.NoFilter)
            {
                if (timeFilterType == TimeFilterType.After)
                {
                    dateFilter = "(LAST_UPDATE >= @dt OR LAST_UPDATE IS NULL)";
                }
                else if (timeFilterType == TimeFilterType.Before)
                {
                    dateFilter = "(LAST_UPDATE <= @dt OR LAST_UPDATE IS NULL)";
                }

                filterType = 1;
            }

            string folderFilter = "";
            switch (filterType)
            {
                case 1:
                    // Example with folderId 12, _machineID 3 and After: "PARENT_ID = 12 AND
                    // MACHINE_ID = 3 AND (LAST_UPDATE >= @dt OR LAST_UPDATE IS NULL)".
                    folderFilter = string.Format( "PARENT_ID = {0} AND MACHINE_ID = {1} AND {2}",folderId, _machineID, dateFilter);
                    break;
                default:
                    folderFilter = string.Format("PARENT_ID = {0} AND MACHINE_ID = {1}",folderId, _machineID);
                    break;
            }

            // Both providers get the same clause. The Oracle method rewrites the parameter marker
            // itself.
            if (_dbtype == 0)
            {
                return GetArchivedFoldersMssql(filterType, dateTimeFilter, folderFilter);
            }
            else
            {
                return GetArchivedFoldersOracle(filterType, dateTimeFilter, folderFilter);
            }
        }

        /// <summary>
        /// Same as the filtered GetArchivedSubFolders, except the clause matches the folder's own
        /// FOLDER_ID. The result is the single folder row, or no row.
        /// </summary>
        public DataTable GetArchivedFolders(int folderId, TimeFilterType timeFilterType, DateTime dateTimeFilter)
        {
            // prepare the dynamical where condition part 
            int filterType = 0;
            string dateFilter = "";
            if (timeFilterType != TimeFilterType.NoFilter)
            {
                if (timeFilterType == TimeFilterType.After)
                {
                    dateFilter = "(LAST_UPDATE >= @dt OR LAST_UPDATE IS NULL)";
                }
                else if (timeFilterType == TimeFilterType.Before)
                {
                    dateFilter = "(LAST_UPDATE <= @dt OR LAST_UPDATE IS NULL)";
                }

                filterType = 1;
            }

            string folderFilter = "";
            switch (filterType)
            {
                case 1:
                    folderFilter = string.Format("FOLDER_ID = {0} AND MACHINE_ID = {1} AND {2}", folderId, _machineID, dateFilter);
                    break;
                default:
                    folderFilter = string.Format("FOLDER_ID = {0} AND MACHINE_ID = {1}",folderId, _machineID);
                    break;
            }

            if (_dbtype == 0)
            {
                return GetArchivedFoldersMssql(filterType, dateTimeFilter, folderFilter);
            }
            else
            {
                return GetArchivedFoldersOracle(filterType, dateTimeFilter, folderFilter);
            }
        }

        /// <summary>
        /// Runs the clause built by the public overloads in a left join of PAM_FS_FOLDERS with
        /// PAM_FS_ACL. It fills a table named PAM_FS_FOLDERS.
        /// </summary>
        private DataTable GetArchivedFoldersMssql(int filterType, DateTime dateTimeFilter, string filter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_FOLDERS");

            try
            {
                using (SqlConnection conn = new SqlConnection(_connstring))
                {
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = 
                        string.Format(
@"SELECT f.FOLDER_ID, f.FOLDER, f.ACL_ID FROM {0}.PAM_FS_FOLDERS f left join {1}.PAM_FS_ACL a on a.ACL_ID = f.ACL_ID WHERE {2}",
_schema,
_schema, 
filter);
                    // the date filter
                    if (filterType == 1)
                    {
                        // Bound only when the clause contains @dt. Without a time filter the SQL
                        // has no parameter, so none is added.
                        cmd.Parameters.AddWithValue("dt", dateTimeFilter);
                    }
                    cmd.CommandType = CommandType.Text;
                
                    // fill datatable with the root data
                    conn.Open();
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_FOLDERS"]);              
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedFolders: " + ex.Message);
            }
            
            // Never null. On any exception the error is traced and the table comes back empty or
            // partly filled, so callers cannot tell a failure from no rows.
            return ds.Tables["PAM_FS_FOLDERS"];
        }

        /// <summary>
        /// Oracle version of the filtered folder query, with the same columns, join and table name.
        /// </summary>
        private DataTable GetArchivedFoldersOracle(int filterType, DateTime dateTimeFilter, string filter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_FOLDERS");

            // Turns every '@' in the clause into ':', so "@dt" becomes the Oracle bind marker
            // ":dt". Any other '@' in the clause would be changed too.
            filter = filter.Replace('@', ':');

            try
            {
                using (OracleConnection conn = new OracleConnection(_connstring))
                {
                    OracleCommand cmd = new OracleCommand();
                    cmd.Connection = conn;
                    cmd.CommandText = 
                        string.Format(@"SELECT f.FOLDER_ID, f.FOLDER, f.ACL_ID FROM {0}.PAM_FS_FOLDERS f left join {1}.PAM_FS_ACL a on a.ACL_ID = f.ACL_ID WHERE {2}",
_schema,
_schema, 
filter);

                    if (filterType == 1)
                    {
                        cmd.Parameters.AddWithValue("dt", dateTimeFilter);
                    }

                    cmd.CommandType = CommandType.Text;
                    conn.Open();
                    OracleDataAdapter da = new OracleDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_FOLDERS"]);                
                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedFolders: " + ex.Message);
            }
                        
            return ds.Tables["PAM_FS_FOLDERS"];
        }

        /// <summary>
        /// Lists the child folders of parentFolderID on this machine, returning FOLDER_ID,
        /// SHORTFOLDER and FOLDER.
        /// </summary>
        public DataTable GetArchivedSubFolders(int parentFolderID)
        {
            string filter = " MACHINE_ID = " + _machineID + " AND ";
            string folderFilter = "";

            // -1 stands for the top level and matches folders with no parent. With machine 3 the
            // clause is " MACHINE_ID = 3 AND  PARENT_ID IS NULL".
            if (parentFolderID == -1)
            {
                folderFilter = filter + " PARENT_ID IS NULL";
            }
            else
            {
                folderFilter = filter + " PARENT_ID = " + parentFolderID.ToString();
            }

            if (_dbtype == 0)
            {
                return GetArchivedFoldersMssql(folderFilter);
            }
            else
            {
                return GetArchivedFoldersOracle(folderFilter);
            }
        }

        /// <summary>
        /// Fetches one folder row by FOLDER_ID. Passing -1 produces "FOLDER_ID IS NULL".
        /// </summary>
        public DataTable GetArchivedFolders(int folderId)
        {
            string filter = " MACHINE_ID = " + _machineID + " AND ";
            string folderFilter = "";

            if (folderId == -1)
            {
                folderFilter = filter + " FOLDER_ID IS NULL";
            }
            else
            {
                folderFilter = filter + " FOLDER_ID = " + folderId.ToString();
            }

            if (_dbtype == 0)
            {
                return GetArchivedFoldersMssql(folderFilter);
            }
            else
            {
                return GetArchivedFoldersOracle(folderFilter);
            }
        }

        /// <summary>
        /// Unfiltered folder query for SQL Server. It takes no parameters, and on error it traces
        /// and returns the table empty.
        /// </summary>
        private DataTable GetArchivedFoldersMssql(string folderFilter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_FOLDERS");

            try
            {
                using (SqlConnection conn = new SqlConnection(_connstring))
                {
                    SqlCommand cmd = new SqlCommand(string.Format(@"SELECT FOLDER_ID, SHORTFOLDER, FOLDER FROM {0}.PAM_FS_FOLDERS WHERE {1}",_schema, folderFilter), conn);
                    conn.Open();
                    cmd.CommandType = CommandType.Text;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_FOLDERS"]);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedSubFolders: " + ex.Message);
            }

            return ds.Tables["PAM_FS_FOLDERS"];
        }

        /// <summary>
        /// Oracle version of the unfiltered folder query, with the same columns and the same error
        /// handling.
        /// </summary>
        private DataTable GetArchivedFoldersOracle(string folderFilter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_FOLDERS");

            try
            {
                using (OracleConnection conn = new OracleConnection(_connstring))
                {
                    OracleCommand cmd = new OracleCommand(string.Format(@"SELECT FOLDER_ID, SHORTFOLDER, FOLDER FROM {0}.PAM_FS_FOLDERS WHERE {1}",_schema, folderFilter), conn);
                    conn.Open();
                    cmd.CommandType = CommandType.Text;
                    OracleDataAdapter da = new OracleDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_FOLDERS"]);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedSubFolders: " + ex.Message);
            }

            return ds.Tables["PAM_FS_FOLDERS"];
        }


        /// <summary>
        /// Lists the documents in folder parentId on this machine, returning PAM_FS_DOC_ID,
        /// FILENAMEA and ACL_ID. It dispatches on _dbtype, and each provider method builds its own
        /// WHERE clause.
        /// </summary>
        public DataTable GetArchivedFiles(int parentId, TimeFilterType timeFilterTypeSet, DateTime dateTimeFilter)
        {
            if (_dbtype == 0)
            {
                return GetArchivedFilesMssql(parentId, timeFilterTypeSet, dateTimeFilter);
            }
            else
            {
                return GetArchivedFilesOracle(parentId, timeFilterTypeSet, dateTimeFilter);
            }
        }

        private DataTable GetArchivedFilesMssql(int parentId, TimeFilterType timeFilterTypeSet, DateTime dateTimeFilter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_DOCUMENT");

            string filterM = "MACHINE_Id = " + _machineID;
            string filter = "FOLDER_ID = " + parentId;
            string filterAnd = "";
            if (timeFilterTypeSet != TimeFilterType.NoFilter)
            {
                if (timeFilterTypeSet == TimeFilterType.After)
                {
                    // This string is appended after "FOLDER_ID = n" and starts with its own AND.
                    // With NoFilter it stays empty and the query simply ends after the folder
                    // condition.
                    filterAnd = " AND (LAST_UPDATE >= @dt OR LAST_UPDATE IS NULL)";
                }
                else if (timeFilterTypeSet == TimeFilterType.Before)
                {
                    filterAnd = " AND (LAST_UPDATE <= @dt OR LAST_UPDATE IS NULL)";
                }

            }

            try
            {

                using (SqlConnection conn = new SqlConnection(_connstring))
                {
                    SqlCommand cmd = new SqlCommand(string.Format(@"SELECT PAM_FS_DOC_ID, FILENAMEA, d.ACL_ID FROM {0}.PAM_FS_DOCUMENT d left join {1}.PAM_FS_ACL a on d.ACL_ID = a.ACL_ID WHERE {2} AND {3} {4}",
_schema,
_schema, 
filterM,
filter,
filterAnd), conn);
                    // Mirrors the filterAnd choice above, so @dt is bound exactly when it appears
                    // in the SQL.
                    if (timeFilterTypeSet != TimeFilterType.NoFilter)
                    {
                        cmd.Parameters.AddWithValue("dt", dateTimeFilter);
                    }

                    cmd.CommandType = CommandType.Text;
                    conn.Open();
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_DOCUMENT"]);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedFiles: " + ex.Message);
            }

            return ds.Tables["PAM_FS_DOCUMENT"];
        }

        /// <summary>
        /// Oracle twin of the document query. It writes ":dt" directly instead of rewriting '@'.
        /// </summary>
        private DataTable GetArchivedFilesOracle(int parentId, TimeFilterType timeFilterTypeSet, DateTime dateTimeFilter)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("PAM_FS_DOCUMENT");

            string filterM = "MACHINE_Id= " + _machineID;
            string filter = "FOLDER_ID= " + parentId;
            string filterAnd = "";
            if (timeFilterTypeSet != TimeFilterType.NoFilter)
            {
                if (timeFilterTypeSet == TimeFilterType.After)
                {
                    filterAnd = " AND (LAST_UPDATE >= :dt OR LAST_UPDATE IS NULL)";
                }
                else if (timeFilterTypeSet == TimeFilterType.Before)
                {
                    filterAnd = " AND (LAST_UPDATE <= :dt OR LAST_UPDATE IS NULL)";
                }

            }


            try
            {
                using (OracleConnection conn = new OracleConnection(_connstring))
                {
                    OracleCommand cmd = new OracleCommand(string.Format(@"SELECT PAM_FS_DOC_ID, FILENAMEA, d.ACL_ID FROM {0}.PAM_FS_DOCUMENT d left join {1}.PAM_FS_ACL a on d.ACL_ID = a.ACL_ID WHERE {2} AND {3} {4}",
_schema,
_schema, 
filterM, 
filter,filterAnd), conn);
                    if (timeFilterTypeSet != TimeFilterType.NoFilter)
                    {
                        cmd.Parameters.AddWithValue("dt", dateTimeFilter);
                    }

                    cmd.CommandType = CommandType.Text;
                    conn.Open();
                    OracleDataAdapter da = new OracleDataAdapter(cmd);
                    da.Fill(ds.Tables["PAM_FS_DOCUMENT"]);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetArchivedFiles: " + ex.Message);
            }

            return ds.Tables["PAM_FS_DOCUMENT"];
        }

        /// <summary>
        /// Looks up the ID whose NAME equals machineName in PAM_FS_MACHINES. The name is passed as
        /// a bound parameter.
        /// </summary>
        public int GetMachineID(string machineName)
        {
            if (_dbtype == 0)
            {
                return GetMachineID_MSSQL(machineName);
            }
            else
            {
                return GetMachineID_Oracle(machineName);
            }
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row. No matching row, or any traced
        /// exception, leaves machineId null, which becomes -1.
        /// </summary>
        private int GetMachineID_MSSQL(string machineName)
        {
            object machineId = null;

            try
            {
                using (SqlConnection conn = new SqlConnection(_connstring))
                {
                    SqlCommand cmd = new SqlCommand(string.Format(@"SELECT ID FROM {0}.PAM_FS_MACHINES WHERE NAME= @pName",_schema
), conn);
                    conn.Open();
                    cmd.Parameters.AddWithValue("@pName", machineName);
                    machineId = cmd.ExecuteScalar();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetMachineID: " + ex.Message);
            }

            // -1 makes later MACHINE_ID filters match no rows at all, instead of failing.
            if (machineId == null)
            {
                return -1;
            }
            return Convert.ToInt32(machineId);
        }

        private int GetMachineID_Oracle(string machineName)
        {
            object machineId = null;

            try
            {
                using (OracleConnection conn = new OracleConnection(_connstring))
                {
                    OracleCommand cmd = new OracleCommand(
String.Format(@"SELECT ID FROM {0}.PAM_FS_MACHINES WHERE NAME= :pName",_schema
), conn);
                    conn.Open();
                    // The Oracle parameter is named with its colon, the same way the SQL text
                    // writes it.
                    cmd.Parameters.AddWithValue(":pName", machineName);
                    machineId = cmd.ExecuteScalar();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("PermissionsUpdate>>PUDataAccess>>GetMachineID: " + ex.Message);
            }

            if (machineId == null)
            {
                return -1;
            }
            return Convert.ToInt32(machineId);
        }

        /// <summary>
        /// Updates the ACL of a document or folder identified by machine, path and file name
        /// through a stored procedure. Exceptions are not caught here.
        /// </summary>
        public bool UpdateACL(string sAcl, int doc0folder1, int machineId, string sPath, string sFileName)
        {
            if (_dbtype == 0)
            {
                return UpdateACL_MSSQL(sAcl, doc0folder1, machineId, sPath, sFileName);
            }
            else
            {
                return UpdateACL_ORA(sAcl, doc0folder1, machineId, sPath, sFileName);
            }
        }

        /// <summary>
        /// Calls {schema}.SP_PAM_FSUPDATEACL with the five inputs and reads the small-integer
        /// RESULT output.
        /// </summary>
        private bool UpdateACL_MSSQL(string sAcl, int doc0folder1, int machineId, string sPath, string sFileName)
        {
            bool ret = false;

            SqlConnection conn = new SqlConnection(_connstring);
            try
            {
                SqlCommand cmd = new SqlCommand(_schema+".SP_PAM_FSUPDATEACL", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("MACHINEID", SqlDbType.Int);
                cmd.Parameters["MACHINEID"].Value = machineId;

                cmd.Parameters.Add("DOC0FOLDER1", SqlDbType.SmallInt);
                cmd.Parameters["DOC0FOLDER1"].Value = doc0folder1;

                cmd.Parameters.Add("ACL", SqlDbType.NVarChar);
                cmd.Parameters["ACL"].Value = sAcl;

                cmd.Parameters.Add("PATH", SqlDbType.NVarChar);
                cmd.Parameters["PATH"].Value = sPath;

                cmd.Parameters.Add("FILENAME", SqlDbType.NVarChar);
                cmd.Parameters["FILENAME"].Value = sFileName;

                // set up the return value 
                SqlParameter outputP = new SqlParameter("RESULT", SqlDbType.SmallInt);
                outputP.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputP);

                conn.Open();
                int rowAffected = cmd.ExecuteNonQuery();
                int result = Convert.ToInt16(outputP.Value);

                // Success needs both a positive affected-row count and RESULT 0. RESULT 0 with
                // zero reported rows still returns false.
                if (rowAffected > 0 && result == 0)
                {
                    ret = true;
                }

            }
            finally
            {
                // Closes the connection whether or not the procedure threw. Any exception still
                // propagates to the caller.
                conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Oracle version of the path-based update. It calls the package procedure
        /// {schema}.FILEPAM.FSUPDATEACL with parameters named with a "p" prefix.
        /// </summary>
        private bool UpdateACL_ORA(string sAcl, int doc0folder1, int machineId, string sPath, string sFileName)
        {
            bool ret = false;

            OracleConnection conn = new OracleConnection(_connstring);
            try
            {
                OracleCommand cmd = new OracleCommand(_schema + ".FILEPAM.FSUPDATEACL", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("pMACHINE_ID", SqlDbType.Int);
                cmd.Parameters["pMACHINE_ID"].Value = machineId;

                cmd.Parameters.Add("pDOC0FOLDER1", SqlDbType.SmallInt);
                cmd.Parameters["pDOC0FOLDER1"].Value = doc0folder1;

                cmd.Parameters.Add("pACL", SqlDbType.NVarChar);
                cmd.Parameters["pACL"].Value = sAcl;

                cmd.Parameters.Add("pPATH", SqlDbType.NVarChar);
                cmd.Parameters["pPATH"].Value = sPath;

                cmd.Parameters.Add("pFILENAME", SqlDbType.NVarChar);
                cmd.Parameters["pFILENAME"].Value = sFileName;

                // set up the return value 
                OracleParameter outputP = new OracleParameter("pRESULT", SqlDbType.SmallInt);
                outputP.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputP);

                conn.Open();
                int rowAffected = cmd.ExecuteNonQuery();
                int result = Convert.ToInt16(outputP.Value);

                if (rowAffected > 0 && result == 0)
                {
                    ret = true;
                }

            }
            finally
            {
                conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Updates an ACL addressed by a numeric id. doc0folder1ACL2 is passed to the procedure
        /// unchanged. It returns 0 on success and -1 otherwise, and exceptions propagate.
        /// </summary>
        public int UpdateACL(string acl, int doc0folder1ACL2, Int64 id)
        {
            if (_dbtype == 0)
            {
                return UpdateACL_MSSQL(acl, doc0folder1ACL2, id);
            }
            else
            {
                return UpdateACL_ORACLE(acl, doc0folder1ACL2, id);
            }
        }

        /// <summary>
        /// The procedure name string ends in a space.
        /// </summary>
        private int UpdateACL_MSSQL(string acl, int doc0folder1ACL2, Int64 id)
        {
            int ret;

            SqlConnection conn = new SqlConnection(_connstring);
            try
            {
                SqlCommand cmd = new SqlCommand(_schema+".SP_PAM_FSUPDATEACLBYID ", conn);

                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("ID", SqlDbType.BigInt);
                cmd.Parameters["ID"].Value = id;

                cmd.Parameters.Add("ACL", SqlDbType.NVarChar);
                cmd.Parameters["ACL"].Value = acl;

                cmd.Parameters.Add("DOC0FOLDER1ACLID2", SqlDbType.SmallInt);
                cmd.Parameters["DOC0FOLDER1ACLID2"].Value = doc0folder1ACL2;

                SqlParameter outputP = new SqlParameter("RESULT", SqlDbType.SmallInt);
                outputP.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputP);

                conn.Open();

                int rowAffected = cmd.ExecuteNonQuery();
                ret = Convert.ToInt16(outputP.Value);

                // Any non-zero RESULT, or no affected rows, becomes -1. For example, RESULT 2 with
                // one affected row returns -1, so the procedure's own code is not passed back.
                if (rowAffected > 0 && ret == 0)
                {
                    ret = 0;
                }
                else
                {
                    ret = -1;
                }
            }
            finally
            {
                conn.Close();
            }

            return ret;
        }

        /// <summary>
        /// Oracle version of the update by id. It calls {schema}.FILEPAM.FSUPDATEACLBYID with the
        /// inputs pID, pACL and pDOC0FOLDER1ACLID2 and the output pRESULT.
        /// </summary>
        private int UpdateACL_ORACLE(string acl, int doc0folder1ACL2, Int64 id)
        {
            int ret;

            OracleConnection conn = new OracleConnection(_connstring);
            try
            {
                OracleCommand cmd = new OracleCommand(
String.Format(@"{0}.FILEPAM.FSUPDATEACLBYID ",_schema
), conn);


                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("pID", SqlDbType.BigInt);
                cmd.Parameters["pID"].Value = id;

                cmd.Parameters.Add("pACL", SqlDbType.NVarChar);
                cmd.Parameters["pACL"].Value = acl;

                cmd.Parameters.Add("pDOC0FOLDER1ACLID2", SqlDbType.SmallInt);
                cmd.Parameters["pDOC0FOLDER1ACLID2"].Value = doc0folder1ACL2;

                OracleParameter outputP = new OracleParameter("pRESULT", SqlDbType.SmallInt);
                outputP.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(outputP);

                conn.Open();

                int rowAffected = cmd.ExecuteNonQuery();
                ret = Convert.ToInt16(outputP.Value);

                if (rowAffected > 0 && ret == 0)
                {
                    ret = 0;
                }
                else
                {
                    ret = -1;
                }
            }
            finally
            {
                conn.Close();
            }

            return ret;
        }

    }

}
