/*
 * Lets the user set and test a database connection for each required component that has a
 * database, and can create missing MSSQL databases. Initialize adds one grid row per component,
 * with columns for display name, database type, a tested flag and the product value. For each row
 * it loads the stored settings into the property grid, tests them without creating anything and
 * saves them back; the first valid connection is then shared with components that are not
 * installed and did not validate. Selecting a row saves the previous row and loads the new one,
 * and edits in the property grid are copied into every component that is not installed. Validate
 * tests every row with creation allowed and then checks the MSSQL compatibility level.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Pam.Data;
using InstallationPackage.Common.Wizard;
using InstallationPackage.Wizard;
using SYBEMEX.Installer;
using System.Diagnostics;
using System.Linq;

namespace InstallationPackage.Common.Wizard
{
    public class DatabaseConnectionPage : WizardTabPageClass
    {
        #region Properties

        #endregion Properties

        #region Attributes

        /// <summary>
        /// Cleared at the start of every CheckDatabaseExists call. It is set true when no
        /// connection string can be built or when connecting or querying throws, which is the case
        /// where the user must change the connection settings rather than where the database is
        /// just absent.
        /// </summary>
        private bool CheckDatabaseErrorRequiredConnectionChange;
        /// <summary>
        /// Index of the grid row whose settings the property grid now shows. It is -100 while
        /// Initialize fills the grid, so SelectionChanged ignores the rows being added. It is -1
        /// once filling is done and no row has been loaded, so the first selection change has no
        /// previous row to save.
        /// </summary>
        private int currentRow = -1;

        /// <summary>
        /// Result of CheckDatabaseCompatibilityLevel. Validate lists a database when the result is
        /// greater than zero, so OK must stay 0 and both failure kinds must stay above it.
        /// </summary>
        private enum CompatibilityLevelTest
        {
            OK = 0,
            BadLevel = 1,
            Exception = 2
        };

        #endregion Attributes

        #region Constructor

        /// <summary>
        /// Only the base page is set up here. The grid rows are built later, in Initialize.
        /// </summary>
        public DatabaseConnectionPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        #endregion ComponentsPage

        #region Base Methods

        /// <summary>
        /// Rebuilds the grid from RequiredComponents each time it runs, so repeated calls do not
        /// pile up rows.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            currentRow = -100;
            // Every create flag is reset. ValidateDatabaseInformationForComponent sets a flag back
            // to true only after Validate has tested that component with creation allowed, so
            // flags left over from an earlier pass cannot survive.
            ParentControl.InstallationInfo.Database.CreateIMAP = false;
            ParentControl.InstallationInfo.Database.CreateMtRoles = false;
            ParentControl.InstallationInfo.Database.CreatePAM4files = false;
            ParentControl.InstallationInfo.Database.CreatePAM4Exchange = false;         
            ParentControl.InstallationInfo.Database.CreateHSM = false;
            ParentControl.InstallationInfo.Database.CreateAudit = false;

            // Controls are found by name. Without the grid there is nothing to fill, and the
            // property grid is left untouched.
            DataGridView SQLServerGrid = GetControlByName("dataGridViewDB") as DataGridView;

            if (SQLServerGrid == null)
            {
                return;
            }

            // currentRow is already -100 at this point, so selection events raised while rows are
            // removed do not save a row that is being discarded.
            SQLServerGrid.Rows.Clear();
            SQLServerGrid.ClearSelection();
            // The last column holds the wizardProducts value that the rest of the page reads from
            // Cells[3]. It is hidden but must stay in that position. (Mono's GetLastColumn finds none.)
            (SQLServerGrid.Columns.GetLastColumn(DataGridViewElementStates.None, DataGridViewElementStates.None) ?? SQLServerGrid.Columns[SQLServerGrid.Columns.Count - 1]).Visible = false;
            // Shared by every row in the loop. Each call to
            // LoadDatabaseConfigurationSettingsIntoPropertyGridForComponent replaces its
            // SelectedObject.
            Control PropertyGridControl = GetControlByName("propertyGridDB");
            bool validConnection = true;
            // Collects products that are not installed and whose own settings failed, with no
            // duplicates. After the loop they receive the shared connection object.
            ArrayList productsForSharedConnection = new ArrayList();

            // The order of the keys sets the row order and decides which valid component supplies
            // the shared connection object.
            foreach (wizardProducts product in ParentControl.RequiredComponents.Keys)
            {
                //IMPORTANTE: Si un producto no tiene base de datos, ignorarlo en la próxima sentencia 
                if (product != wizardProducts.Search &&
                    product != wizardProducts.ArchiveWeb &&
                    product != wizardProducts.ExchangeExtensionEdition &&
                    product != wizardProducts.SMTP)
                {
                    ComponentInformation component = ParentControl.RequiredComponents[product];
                    // For these two products, a missing name or a name equal to the bare enum name
                    // is replaced with a display label, so column 0 shows something readable.
                    if (product.ToString() == "Auditing")
                    { 
                        if (string.IsNullOrEmpty(component.ProductName) || component.ProductName == "Auditing")
                        {
                            component.ProductName = "Brabefen Archive Manager Auditing";
                        }
                    }
                    if (product.ToString() == "Users")
                    {
                        if (string.IsNullOrEmpty(component.ProductName) || component.ProductName == "Users")
                        {
                            component.ProductName = "Brabefen Archive Manager Multitenant";
                        }
                    }
                    // Column 0 holds the display name, column 1 the type taken from the provider,
                    // column 2 the tested flag (set below) and column 3 the enum value. Later code
                    // casts Cells[3] back to wizardProducts, so that column must keep holding the
                    // enum.
                    SQLServerGrid.Rows.Add(component.ProductName, (SpecialTools.GetDatabaseType(component.DatabaseProvider)), "", product);
                    DataGridViewRow row = SQLServerGrid.Rows[SQLServerGrid.Rows.Count - 1];
                    // Reset for each product. It becomes true only if the settings load completely
                    // and the database check passes.
                    validConnection = false;
                    // Reading Handle makes the window handle exist, which Invoke needs before it
                    // can marshal a call.
                    IntPtr ptr = ParentControl.Handle;
                    // Invoke runs the delegate on the control's thread and waits for it to finish,
                    // so validConnection and the property grid are set before the following lines
                    // read them. Because createDatabase is false, the check creates nothing and
                    // shows no message box.
                    ParentControl.Invoke(new MethodInvoker(delegate()
                    {
                        if (LoadDatabaseConfigurationSettingsIntoPropertyGridForComponent(product))
                        {
                            validConnection = ValidateDatabaseInformationForComponent(row, false);
                        }
                    }));
                    // Only the first component that passes becomes the shared connection object.
                    // For example, with keys FilesEdition (fails) and then Users (passes), the
                    // Users connection object is stored and later valid components do not replace
                    // it.
                    if (validConnection && ParentControl.SqlServerObject == null)
                    {
                        ParentControl.SqlServerObject = ((PropertyGrid)PropertyGridControl).SelectedObject;
                    }
                    // Column 2 holds the test result. SelectionChanged and Validate read it back
                    // with Convert.ToBoolean.
                    row.Cells[2].Value = validConnection;

                    // Writes the object now in the property grid, which is the one just loaded for
                    // this product, back into this component. This keeps the component's fields
                    // and connection strings in line with the editor.
                    SaveSettingsForCurrentProduct(row, false);
                    // Only the name cell is locked here; the type cell is locked below only for
                    // installed components.
                    SQLServerGrid[0, SQLServerGrid.Rows.Count - 1].ReadOnly = true;

                    // An installed component that already connects keeps its settings. The
                    // property grid is disabled, and the type cell is greyed out and made
                    // read-only.
                    if (validConnection && ParentControl.InstalledComponents.Keys.Contains(product))
                    {
                        PropertyGridControl.Enabled = false;
                        if ((ParentControl.InstalledComponents.Keys.Contains(product)) 
                            || (product == wizardProducts.Users && (ParentControl.InstalledComponents.Keys.Contains(wizardProducts.FilesEdition)) || ParentControl.InstalledComponents.Keys.Contains(wizardProducts.ExchangeEdition)))
                        {
                            SQLServerGrid[1, SQLServerGrid.Rows.Count - 1].Style.ForeColor = Color.Gray;
                            SQLServerGrid[1, SQLServerGrid.Rows.Count - 1].ReadOnly = true;
                        }
                    }
                    else
                    {
                        // Any other case leaves the property grid editable, and a component that
                        // is not installed is queued for the shared connection.
                        if (!ParentControl.InstalledComponents.Keys.Contains(product) && !productsForSharedConnection.Contains(product))
                        {
                            productsForSharedConnection.Add(product);
                        }
                        PropertyGridControl.Enabled = true;
                    }
                }  

            }

            #region assing SQLServerObject to all components
            // With no valid connection at all, the queued components keep their own stored values.
            if (ParentControl.SqlServerObject != null)
            {
                foreach (wizardProducts component in productsForSharedConnection)
                {
                    // Because the object passed is the shared one, the MSSQL branch keeps each
                    // component's own database name and copies only the server, login, schema and
                    // provider. A component whose database type differs from the shared object
                    // copies nothing and only rebuilds its simple strings.
                    SaveSQLObjectIntoComponent(ParentControl.SqlServerObject, ParentControl.RequiredComponents[component], false);
                }
            }
            #endregion

            // From this point SelectionChanged reacts to changes. Its value of -1 means that the
            // first change has no earlier row to save.
            currentRow = -1;

            // Setting CurrentCell can raise SelectionChanged. With currentRow at -1 that handler
            // saves nothing and loads row 0's settings.
            if (SQLServerGrid.RowCount > 0)
            {
                SQLServerGrid.Rows[0].Selected = true;
                // Mono gives a hidden grid (express mode) no current row of its own; Validate saves and tests it.
                SQLServerGrid.CurrentCell = SQLServerGrid.Rows[0].Cells[0];
            }
        }

        // apparently it's standard to have the database name and server name be the same for Oracle
        //return the database name unless we're basing this off of an Oracle config
        private string GetComponentDatabaseName(wizardProducts product, ComponentInformation component)
        {
            // The type string is compared exactly, so AZURE, ORACLE and OLEDB components all
            // return the server name. For example, an AZURE component with server "X" yields "X"
            // whatever its DatabaseName holds.
            string databaseType = SpecialTools.GetDatabaseType(component.DatabaseProvider);
            if (databaseType != "MSSQL")
            {
                return component.DatabaseServer;
            }
            return GetDatabaseNameForProduct(product, component.DatabaseName);
        }

        /// <summary>
        /// True only for FullEdition and FilesEdition; every other product gets false.
        /// </summary>
        private bool IsPamServerUtilCryptoRequired(wizardProducts product)
        {
            if (product == wizardProducts.FullEdition || product == wizardProducts.FilesEdition)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an editor object for the component's database type from its stored fields, shows
        /// it in the property grid and refreshes the component's connection strings from it. The
        /// return value is the object's own Validate result, which checks that the values are
        /// filled in, not that a connection works. The AZURE case shows an empty object and leaves
        /// the component's strings as they were.
        /// </summary>
        private bool LoadDatabaseConfigurationSettingsIntoPropertyGridForComponent(wizardProducts product)
        {
            PropertyGrid databaseNameProperty = GetControlByName("propertyGridDB") as PropertyGrid;

            // In a base installation only properties marked with BasicInstallAttribute are listed.
            // Setting null returns the grid to its default filter, so all browsable properties
            // appear.
            if (ParentControl.isBaseInstallation)
            {
                databaseNameProperty.BrowsableAttributes = new AttributeCollection(new BasicInstallAttribute());
            }
            else
            {
                databaseNameProperty.BrowsableAttributes = null;
            }

            if (databaseNameProperty != null)
            {
                ComponentInformation component = ParentControl.RequiredComponents[product];
                // The editor is chosen from the provider string. Anything other than AZURE or
                // ORACLE, including an unrecognised type, gets the MSSQL editor.
                switch (SpecialTools.GetDatabaseType(component.DatabaseProvider))
                {
                    case "AZURE":
                        databaseNameProperty.SelectedObject = new ConnectionProperty.ConnectionAzure();
                        break;
                        
                    case "ORACLE":
                        {
                            ConnectionProperty.ConnectionOracle connection = new ConnectionProperty.ConnectionOracle();
                            // The Oracle editor always shows "Oracle client". PropertyValueChanged
                            // compares against this label before it copies TableOwner into
                            // components.
                            connection.Authentication = SetOracleAuthentication();
                            // Only non-empty stored fields overwrite the editor's defaults, so a
                            // component with nothing stored shows the defaults.
                            if (!String.IsNullOrEmpty(component.DatabaseServer))
                            {
                                connection.OracleNetName = component.DatabaseServer;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseAccount))
                            {
                                connection.UserLogin = component.DatabaseAccount;
                            }
                            if (!String.IsNullOrEmpty(component.DatabasePassword))
                            {
                                connection.Password = component.DatabasePassword;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseSchema))
                            {
                                connection.TableOwner = component.DatabaseSchema;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseProvider))
                            {
                                connection.Provider = component.DatabaseProvider;
                            }
                            // The full strings come from the editor object. The two simple strings
                            // below are built from the component's own fields and carry no
                            // password.
                            component.DatabaseConnectionString = connection.ToConnectionString();
                            component.DatabaseConnectionStringWithoutProvider = connection.ToConnectionStringWithoutProvider();
                            // One local holds both simple strings in turn; each builder writes its
                            // result into it before the value is stored.
                            string oracleConnectionString = "";
                            CreateBasicConnectionStringSimple(component, ref oracleConnectionString);
                            component.DatabaseConnectionStringSimple = oracleConnectionString;
                            CreateBasicConnectionStringSimpleWithoutProvider(component, ref oracleConnectionString);
                            component.DatabaseConnectionStringSimpleWithoutProvider = oracleConnectionString;

                            // The Oracle editor gets a larger grid, in pixels, in a base
                            // installation.
                            if (ParentControl.isBaseInstallation)
                            {
                                databaseNameProperty.Size = new System.Drawing.Size(661, 219);
                            }

                            databaseNameProperty.SelectedObject = connection;
                        }
                        break;

                    default:
                        {
                            ConnectionProperty.ConnectionMSSQL connection = new ConnectionProperty.ConnectionMSSQL();
                            // The label comes from the component's stored mode, using the same
                            // text that SetAuthentication returns.
                            connection.Authentication = SetAuthentication(component);
                            // This uses GetComponentDatabaseName, so the name is resolved
                            // through the MSSQL path or taken from the server name, as for any
                            // other component; a component without a name (a new system) gets the
                            // product's default name.
                            connection.DatabaseName = GetComponentDatabaseName(component.wizardProduct, component);
                            if (!String.IsNullOrEmpty(component.DatabaseServer))
                            {
                                connection.ServerName = component.DatabaseServer;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseAccount))
                            {
                                connection.UserLogin = component.DatabaseAccount;
                            }
                            if (!String.IsNullOrEmpty(component.DatabasePassword))
                            {
                                connection.Password = component.DatabasePassword;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseSchema))
                            {
                                connection.TableOwner = component.DatabaseSchema;
                            }
                            if (!String.IsNullOrEmpty(component.DatabaseProvider))
                            {
                                connection.Provider = component.DatabaseProvider;
                            }
                            // Same refresh as in the Oracle case, so both editors leave the
                            // component with all four strings set.
                            component.DatabaseConnectionString = connection.ToConnectionString();
                            component.DatabaseConnectionStringWithoutProvider = connection.ToConnectionStringWithoutProvider();
                            string mssqlConnectionString = "";
                            CreateBasicConnectionStringSimple(component, ref mssqlConnectionString);
                            component.DatabaseConnectionStringSimple = mssqlConnectionString;
                            CreateBasicConnectionStringSimpleWithoutProvider(component, ref mssqlConnectionString);
                            component.DatabaseConnectionStringSimpleWithoutProvider = mssqlConnectionString;
                            databaseNameProperty.SelectedObject = connection;
                        }
                        break;
                }
                // Assumes every editor object implements IValidateProperties; the AZURE object is
                // validated the same way.
                return ((ConnectionProperty.IValidateProperties)databaseNameProperty.SelectedObject).Validate();
            }
            return false;
        }

        /// <summary>
        /// Turns the component's authentication mode into the exact label that the MSSQL editor and
        /// PropertyValueChanged compare against.
        /// </summary>
        private string SetAuthentication(ComponentInformation component)
        {
            if (!component.IsIntegratedWindowsAuthentication())
            {
                return "SQL Server Authentication";
            }
            return "Integrated Windows Authentication";
        }

        private string SetOracleAuthentication()
        {
            return "Oracle client";
        }

        /// <summary>
        /// Builds a provider-less string with no password, for display or reuse. For example, SQL
        /// authentication with server "S1", database "Files" and FilesEdition gives "Data
        /// Source=S1;Initial Catalog=Files;". ExchangeEdition appends "User Id=" with no trailing
        /// semicolon. An unknown type returns false and leaves the passed string as it was.
        /// </summary>
        private bool CreateBasicConnectionStringSimpleWithoutProvider(ComponentInformation component,
                                                           ref string ConnectionStringResult)

        {
            try
            {
                switch (SpecialTools.GetDatabaseType(component.DatabaseProvider))
                {
                    case "MSSQL":
                        {
                            if (component.IsIntegratedWindowsAuthentication())
                            {
                                ConnectionStringResult = String.Format("Data Source={0};Initial Catalog={1};Integrated Security=SSPI;",
                                                                             component.DatabaseServer,
                                                                             component.DatabaseName);
                            }
                            else
                            {
                                if (component.wizardProduct == wizardProducts.ExchangeEdition)
                                {
                                    ConnectionStringResult = String.Format("Data Source={0};Initial Catalog={1};User Id={2}",
                                                                     component.DatabaseServer,
                                                                     component.DatabaseName,
                                                                     component.DatabaseAccount);
                                }
                                else
                                {
                                    ConnectionStringResult = String.Format("Data Source={0};Initial Catalog={1};",
                                                                             component.DatabaseServer,
                                                                             component.DatabaseName);
                                }
                            }
                        }
                        break;
                    case "ORACLE":
                    case "OLEDB":
                        {
                            // Oracle and OLEDB have no catalog, so only the server or net name is
                            // written.
                            ConnectionStringResult = String.Format("Data Source={0};", component.DatabaseServer);
                        }
                        break;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CreateBasicConnectionStringSimpleWithoutProvider - {0}", ex));
                return false;
            }
            return true;
        }

        
        /// <summary>
        /// Same shape as the provider-less builder, with Provider placed first. For example,
        /// Windows authentication with provider "P", server "S1" and database "D" gives
        /// "Provider=P;Data Source=S1;Initial Catalog=D;Integrated Security=SSPI;". For Oracle and
        /// OLEDB, ExchangeEdition also gets its User Id.
        /// </summary>
        private bool CreateBasicConnectionStringSimple(ComponentInformation component,
                                                   ref string ConnectionStringResult)
        {
            try
            {
                switch (SpecialTools.GetDatabaseType(component.DatabaseProvider))
                {
                    case "MSSQL":
                        {
                            if (component.IsIntegratedWindowsAuthentication())
                            {
                                // The format indices are reordered so that the provider (index 1)
                                // comes first in the output even though the server is argument 0.
                                ConnectionStringResult = String.Format("Provider={1};Data Source={0};Initial Catalog={2};Integrated Security=SSPI;",
                                                                component.DatabaseServer,
                                                                component.DatabaseProvider,
                                                                component.DatabaseName);
                            }
                            else
                            {
                                if (component.wizardProduct == wizardProducts.ExchangeEdition)
                                {
                                    ConnectionStringResult = String.Format("Provider={0};Data Source={1};Initial Catalog={2};User Id={3}",
                                               component.DatabaseProvider,
                                               component.DatabaseServer,
                                               component.DatabaseName,
                                               component.DatabaseAccount);
                                }
                                else
                                {
                                    ConnectionStringResult = String.Format("Provider={0};Data Source={1};Initial Catalog={2};",
                                                                component.DatabaseProvider,
                                                                component.DatabaseServer,
                                                                component.DatabaseName);
                                }

                            }
                        }
                        break;
                    case "ORACLE":
                    case "OLEDB":
                        {
                            if (component.wizardProduct == wizardProducts.ExchangeEdition)
                            {
                                ConnectionStringResult = String.Format("Provider={0};Data Source={1};User Id={2};", component.DatabaseProvider, component.DatabaseServer, component.DatabaseAccount);
                            }
                            else
                            {
                                ConnectionStringResult = String.Format("Provider={0};Data Source={1};", component.DatabaseProvider, component.DatabaseServer);
                            }
                        }
                        break;
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("CreateBasicConnectionString - {0}", ex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only MSSQL databases are queried; any other type returns OK without connecting and
        /// leaves level as passed. It uses the stored provider-less string, so that string must
        /// already hold working credentials.
        /// </summary>
        private CompatibilityLevelTest CheckDatabaseCompatibilityLevel(ComponentInformation component, ref int level)
        {
            CompatibilityLevelTest test = CompatibilityLevelTest.OK;
            string databaseType = SpecialTools.GetDatabaseType(component.DatabaseProvider);
            PamDBConnection connection = null;
            if (databaseType == "MSSQL")
            {
                try
                {
                    connection = new PamDBConnection(Conversions.ToDatabaseType(DatabaseServerType.Mssql));
                    connection.ConnectionString = component.DatabaseConnectionStringWithoutProvider;
                    Pam.Data.PamDBCommand command = new Pam.Data.PamDBCommand(connection, true);
                    command.CommandType = CommandType.Text;
                    // The database name is matched without regard to case, and single quotes are
                    // doubled so that a name containing an apostrophe stays inside the literal.
                    command.CommandText = string.Format("SELECT compatibility_level FROM sys.databases WHERE LOWER(Name) = LOWER('{0}')", (component.DatabaseName ?? string.Empty).Replace("'", "''"));
                    connection.Open();
                    object value = command.ExecuteScalar();
                    // When no row matches, ExecuteScalar returns null and Convert.ToInt16(null)
                    // gives 0, which becomes BadLevel with level 0. A value above Int16's range
                    // throws and ends in the Exception result.
                    level = Convert.ToInt16(value);
                    // A level below 100 is listed for an upgrade. For example, 90 gives BadLevel,
                    // while 100 or 110 stay OK.
                    if (level < 100)
                    {
                        test = CompatibilityLevelTest.BadLevel;
                    }
                }
                catch (Exception ex)
                {
                    test = CompatibilityLevelTest.Exception;
                    Trace.WriteLine("CheckDatabaseCompatibilityLevel failed: " + ex.Message);
                }
                finally
                {
                    connection.Close();
                }
            }
            return test;
        }

        /// <summary>
        /// Each entry is the array that Validate builds: [0] product, [1] server, [2] database
        /// name, [3] level and [4] connection string. One connection object is reused and reopened
        /// for each entry. A failure shows a message box and makes the result false, but the loop
        /// goes on to the remaining databases.
        /// </summary>
        private bool CompatibilityLevelChange(ArrayList databasesInfo)
        {
            bool overallResult = true;
            PamDBConnection connection = new PamDBConnection(Conversions.ToDatabaseType(DatabaseServerType.Mssql));
            for (int index = 0; index < databasesInfo.Count; index++)
            {
                try
                {
                    connection.ConnectionString = ((string[])databasesInfo[index])[4];
                    Pam.Data.PamDBCommand command = new Pam.Data.PamDBCommand(connection, true);
                    command.CommandType = CommandType.Text;
                    // Closing brackets are doubled so the name stays inside the bracket-quoted
                    // identifier.
                    command.CommandText = string.Format("ALTER DATABASE [{0}] SET COMPATIBILITY_LEVEL = 100", (((string[])databasesInfo[index])[2] ?? string.Empty).Replace("]", "]]"));
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    overallResult = false;
                    Trace.WriteLine("CheckDatabaseCompatibilityLevel failed in :" + ((string[])databasesInfo[index])[2] + " " + ex.Message);
                    MessageBox.Show("CompatibilityLevelChange failed: " + ex.Message, ((string[])databasesInfo[index])[2]);
                }
                finally
                {
                    connection.Close();
                }
            }
            return overallResult;
        }

        /// <summary>
        /// Connection string of the component's server with its credentials and no catalog, for
        /// looking up the databases on the server. False when the server or account is missing.
        /// </summary>
        private bool CreateBasicConnectionString(ComponentInformation component, ref string connectionString)
        {
            if (string.IsNullOrEmpty(component.DatabaseServer))
            {
                return false;
            }
            // Only the server and credentials are written, with no catalog, so the lookup runs
            // against the server even when the component's database does not exist yet.
            ConnectionString basic = new ConnectionString();
            basic["Data Source"] = component.DatabaseServer;
            if (component.IsIntegratedWindowsAuthentication())
            {
                basic["Integrated Security"] = "SSPI";
            }
            else
            {
                if (string.IsNullOrEmpty(component.DatabaseAccount))
                {
                    return false;
                }
                basic["User Id"] = component.DatabaseAccount;
                basic["Password"] = component.DatabasePassword;
            }
            connectionString = basic.ToString(OptionalConnectionStringFields.UserId | OptionalConnectionStringFields.Password);
            return true;
        }

        /// <summary>
        /// Connects to the server without a catalog and looks for the component's database. The
        /// return is true only when rows come back and the name check passes. The pairing false
        /// with an empty ErrorMessage means the server answered but the database is absent, and
        /// CheckDatabaseForProduct relies on that pairing to try creating it.
        /// </summary>
        private bool CheckDatabaseExists(wizardProducts product, DataGridViewRow row, ComponentInformation component, ref string ErrorMessage)
        {
            CheckDatabaseErrorRequiredConnectionChange = false;
            try
            {
                ErrorMessage = string.Empty;
                // A product missing from RequiredComponents returns an error text and leaves the
                // connection-change flag false.
                if (!ParentControl.RequiredComponents.Keys.Contains(product))
                {
                    ErrorMessage = string.Format("Component {0 } is not required?", product);
                    return false;
                }

                string databaseType = SpecialTools.GetDatabaseType(component.DatabaseProvider);
                // The provider type name comes from the database type and is created by
                // reflection. If Type.GetType returns null, CreateInstance throws and the outer
                // catch handles it.
                IDbConnection connection = (IDbConnection)Activator.CreateInstance(Type.GetType(SpecialTools.GetProvider(databaseType)));
                try
                {
                    string ConnectionString = string.Empty;
                    // Missing server or account details count as a connection problem, which stops
                    // any creation attempt.
                    if (!CreateBasicConnectionString(component, ref ConnectionString))
                    {
                        CheckDatabaseErrorRequiredConnectionChange = true;
                        ErrorMessage = "Unable to create correct connection string";
                        return false;
                    }
                    connection.ConnectionString = ConnectionString;
                    IDbCommand command = connection.CreateCommand();
                    try
                    {
                        command.Connection = connection;
                        switch (databaseType)
                        {
                            case "MSSQL":
                                // Column 1 is the lowercased name. The filter compares against a
                                // lowercased name with quotes doubled, so at most the matching
                                // database comes back.
                                command.CommandText = string.Format(@"select distinct d.database_id,  lower(d.name) name
										   from sys.databases d
										   where lower(d.name) = '{0}'", component.DatabaseName.ToLower().Replace("'", "''"));
                                break;
                            case "ORACLE":
                            case "OLEDB":
                                // v$database returns the database the session is connected to,
                                // with no name filter, so column 1 is that database's lowercased
                                // name.
                                command.CommandText = string.Format("SELECT DBID, LOWER(name)  FROM v$database");
                                break;
                            default:
                                ErrorMessage = string.Format("Unknown databasetype {0}", databaseType);
                                return false;
                        }
                        try
                        {
                            connection.Open();

                            ArrayList databases = new ArrayList();
                            IDataReader dataReader = command.ExecuteReader();
                            using (dataReader)
                            {
                                while (dataReader.Read())
                                {
                                    // Duplicate names are kept once. Only column 1 is read, and it
                                    // must be a string.
                                    if (!databases.Contains(dataReader.GetString(1)))
                                        databases.Add(dataReader.GetString(1));
                                }
                            }
                            bool result = true;

                            // The name check runs only when the grid exists. Without the grid,
                            // result stays true whenever any row came back.
                            DataGridView SQLServerGrid = GetControlByName("dataGridViewDB") as DataGridView;
                            if (SQLServerGrid != null)
                            {
                                // Any returned row counts for ORACLE. OLEDB, like MSSQL, must
                                // contain the component's lowercased name.
                                bool found = databaseType == "ORACLE" || databases.Contains(component.DatabaseName.ToLower());
                                if (!found) result = false;
                            }

                            // An empty result is false, with ErrorMessage still empty.
                            return (databases.Count > 0) ? result : false;
                        }
                        catch (Exception ex)
                        {
                            // After an open or query failure the property grid is re-enabled so
                            // the user can correct the settings. The non-empty ErrorMessage then
                            // stops CheckDatabaseForProduct from creating the database.
                            PropertyGrid databaseNameProperty = GetControlByName("propertyGridDB") as PropertyGrid;
                            if (databaseNameProperty != null)
                            {
                                databaseNameProperty.Enabled = true;
                            }
                            Tools.TraceOutput(string.Format("CheckDatabaseExists [ERROR: {0}]", ex.HResult), ex.Message,
                                              ex.Source);
                            CheckDatabaseErrorRequiredConnectionChange = true;
                            ErrorMessage = ex.Message;
                            return false;
                        }
                        
                        finally
                        {
                            if (connection != null)
                            {
                                if (connection.State != ConnectionState.Closed)
                                    connection.Close();
                                //de-allocate the database connection when finished
                                connection.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        if (command != null)
                            command.Dispose();
                    }
                }
                finally
                {
                    if (connection != null)
                        connection.Dispose();
                }

            }
            catch (Exception ex)
            {
                // Catches failures outside the query, such as provider creation. Like the inner
                // catch, it sets an error text and the connection-change flag.
                ErrorMessage = ex.Message;
                PropertyGrid databaseNameProperty = GetControlByName("propertyGridDB") as PropertyGrid;
                if (databaseNameProperty != null)
                {
                    databaseNameProperty.Enabled = true;
                }
                CheckDatabaseErrorRequiredConnectionChange = true;
            }
            return false;
        }

        /// <summary>
        /// Runs when the page is left. The current row is saved and tested with creation allowed,
        /// then the other rows that are not installed are marked untested and tested again, and the
        /// first failure selects its row and stops. Last, MSSQL compatibility levels are checked,
        /// and a low level blocks leaving unless the user agrees to raise it and every change
        /// succeeds.
        /// </summary>
        public override bool Validate(bool displayError)
        {
            Control PropertyGridControl = GetControlByName("propertyGridDB");

            // A half-filled editor object stops validation before any connection is tried.
            if (!((ConnectionProperty.IValidateProperties)((PropertyGrid)PropertyGridControl).SelectedObject).Validate())
            {
                PropertyGridControl.Enabled = true;
                MessageBox.Show("Please, fill all values for database connection.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            DataGridView dataGridViewDB = GetControlByName("dataGridViewDB") as DataGridView;

            if (dataGridViewDB == null)
            {
                return false;
            }

            DataGridViewRow validatedRow = null;

            // Saving and testing run on the control's thread, since the test may show message
            // boxes and create databases.
            ParentControl.Invoke(new MethodInvoker(delegate()
            {
                SaveSettingsForCurrentProduct(dataGridViewDB.CurrentRow, false);
                if (ValidateDatabaseInformationForComponent(dataGridViewDB.CurrentRow, true))
                {
                    validatedRow = dataGridViewDB.CurrentRow;
                    validatedRow.Cells[2].Value = true;
                }
            }));
            // Either the name check or CheckDatabaseForProduct has already told the user why the
            // current row failed.
            if (validatedRow == null)
                return false;

            foreach (DataGridViewRow row in dataGridViewDB.Rows)
            {
                // Every other component that is not installed is marked untested, so the loop below
                // must test it again; the current row has just been tested above.
                if (row != validatedRow && !ParentControl.InstalledComponents.ContainsKey((wizardProducts)row.Cells[3].Value))
                {
                    row.Cells[2].Value = false;
                }
            }

            if (validatedRow != null && dataGridViewDB.Rows.Count > 1)
            {
                DataGridViewRow row = dataGridViewDB.Rows.Cast<DataGridViewRow>()
                    .Where(r =>
                      Convert.ToBoolean(r.Cells[2].Value).Equals(false) &&
                      Convert.ToString(r.Cells[1].Value).Equals(validatedRow.Cells[1].Value) &&
                        !(r.Cells[0].Value == validatedRow.Cells[0].Value)).FirstOrDefault();
            }

            bool valid = true;
            // The property grid still holds the current row's object, so saving again writes only
            // into the current component.
            SaveSettingsForCurrentProduct(dataGridViewDB.CurrentRow, false);
            foreach (DataGridViewRow row in dataGridViewDB.Rows)
            {
                // The current row was tested above; only the other rows are tested here.
                if (row != dataGridViewDB.CurrentRow)
                {
                    ParentControl.Invoke(new MethodInvoker(delegate()
                {
                    // Installed rows are tested here too, with creation allowed, so an unreachable
                    // installed database also stops the wizard.
                    valid = ValidateDatabaseInformationForComponent(row, true);
                    if (valid)
                    {
                        row.Cells[2].Value = true;
                    }
                }));

                    if (!valid)
                    {
                        // The failing row is made current and its settings are loaded for
                        // correction. Returning false keeps the wizard on this page.
                        dataGridViewDB.ClearSelection();
                        row.Selected = true;
                        dataGridViewDB.CurrentCell = row.Cells[0];
                        currentRow = row.Index;
                        LoadDatabaseConfigurationSettingsIntoPropertyGridForComponent((wizardProducts)row.Cells[3].Value);
                        PropertyGridControl.Enabled = true;
                        return false;
                    }
                }
            }
            ArrayList dbInfo = new ArrayList();
            foreach (DataGridViewRow row in dataGridViewDB.Rows) {
                // Each database starts from 0, so one whose level cannot be read does not show the
                // previous database's level.
                int level = 0;
                wizardProducts product = (wizardProducts)row.Cells[3].Value;
                ComponentInformation component = ParentControl.RequiredComponents[product];
                string databaseName = GetComponentDatabaseName(product, component);
                CompatibilityLevelTest test = CheckDatabaseCompatibilityLevel(component, ref level);
                // Both BadLevel and Exception are greater than zero, so a database whose level
                // could not be read is listed as well, with level 0.
                if (test > 0)
                {
                    dbInfo.Add(new string[] { product.ToString(), component.DatabaseServer, component.DatabaseName, level.ToString(), component.DatabaseConnectionStringWithoutProvider });
                }
            }
            if (dbInfo.Count > 0)
            {
                CompatibilityLevelDialog compatibilityDialog = new CompatibilityLevelDialog();
                compatibilityDialog.DatabaseRows=dbInfo;
                // Leaving the page requires the user to answer Yes and every ALTER to succeed; any
                // other dialog result returns false.
                return compatibilityDialog.ShowDialog() == DialogResult.Yes && CompatibilityLevelChange(dbInfo);
            }
            return true;
        }

        /// <summary>
        /// With createDatabase false it only reports whether the database exists, with no UI. With
        /// true, an MSSQL component whose check raised no error and that has a name is passed to
        /// the creation step even if it was found; a failed creation then leaves found unchanged.
        /// </summary>
        private bool CheckDatabaseForProduct(wizardProducts product, ComponentInformation component, DataGridViewRow row, bool createDatabase)
        {
            string errorMessage = string.Empty;
            bool found = CheckDatabaseExists(product, row, component, ref errorMessage);
            if (createDatabase)
            {
                if (string.IsNullOrEmpty(errorMessage) && SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL"
                    && !string.IsNullOrEmpty(component.DatabaseName) && CreateMissingDatabasesForMSSQLOnly(row, component, ref errorMessage))
                {
                    found = true;
                }
                
                // On failure the user sees the error text, and the product name is used as the box
                // title.
                if (!found)
                {
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Trace.WriteLine(string.Format("CheckDatabaseForProduct {0} - {1}", product, errorMessage));
                    }
                    MessageBox.Show(string.Format("Please, check the database information. Installation wizard was not allowed to manage your database configuration.Test connection failed for specified components. {0}", errorMessage),
                                    string.Format("{0}", product),
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            return found;
        }

        /// <summary>
        /// Reads the create flag for six products. Any other product reads as false.
        /// </summary>
        private bool IsCreateDatabaseSet(wizardProducts product)
        {
            switch (product)
            {
                case wizardProducts.Users:
                    return ParentControl.InstallationInfo.Database.CreateMtRoles;
                case wizardProducts.FilesEdition:
                    return ParentControl.InstallationInfo.Database.CreatePAM4files;
                case wizardProducts.ExchangeEdition:
                    return ParentControl.InstallationInfo.Database.CreatePAM4Exchange;
                case wizardProducts.HSM:
                    return ParentControl.InstallationInfo.Database.CreateHSM;
                case wizardProducts.Auditing:
                    return ParentControl.InstallationInfo.Database.CreateAudit;
                case wizardProducts.IMAP:
                    return ParentControl.InstallationInfo.Database.CreateIMAP;
            }
            return false;
        }

        /// <summary>
        /// Stores the name and create flag for six products; any other product changes nothing.
        /// </summary>
        private void SetDatabaseInstallationInfo(wizardProducts product, string databaseName, bool create)
        {
            switch (product)
            {
                case wizardProducts.Users:
                    ParentControl.InstallationInfo.Database.CreateMtRoles = create;
                    ParentControl.InstallationInfo.Database.MtRolesDB = databaseName;
                    break;
                case wizardProducts.FilesEdition:
                    ParentControl.InstallationInfo.Database.CreatePAM4files = create;
                    ParentControl.InstallationInfo.Database.PAM4filesDb = databaseName;
                    break;
                case wizardProducts.ExchangeEdition:
                    ParentControl.InstallationInfo.Database.CreatePAM4Exchange = create;
                    ParentControl.InstallationInfo.Database.PAM4ExchangeDb = databaseName;
                    break;
                case wizardProducts.HSM:
                    ParentControl.InstallationInfo.Database.CreateHSM = create;
                    ParentControl.InstallationInfo.Database.HSMDb = databaseName;
                    break;
                case wizardProducts.Auditing:
                    ParentControl.InstallationInfo.Database.CreateAudit = create;
                    ParentControl.InstallationInfo.Database.AuditDb = databaseName;
                    break;
                case wizardProducts.IMAP:
                    ParentControl.InstallationInfo.Database.CreateIMAP = create;
                    ParentControl.InstallationInfo.Database.ImapDB = databaseName;
                    break;
            }
        }

        /// <summary>
        /// The name check runs only when creating. For non-MSSQL types GetComponentDatabaseName
        /// returns the server, so the server name is what gets checked against the naming rule.
        /// </summary>
        private bool ValidateDatabaseInformationForComponent(DataGridViewRow row, bool createDatabase)
        {
            wizardProducts product = (wizardProducts)row.Cells[3].Value;
            ComponentInformation component = ParentControl.RequiredComponents[product];
            string databaseName = GetComponentDatabaseName(product, component);
            if (createDatabase && 
                !Tools.IsDBNameValid(databaseName))
            {
                MessageBox.Show(string.Format("The name of the {0} database is not valid.\r\nThe first character must be an alphanumeric, the underscore (_), at sign (@), or number sign (#). Subsequent characters can include one or more letters, numbers, the underscore (_), at sign (@), dollar sign ($) or number sign (#). Maximum allowed length is 30 characters.", component.ProductName),
                                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!CheckDatabaseForProduct(product, component, row, createDatabase))
            {
                return false;
            }
            // Only a check with creation allowed records the name and flag. The tests in
            // Initialize leave them as Initialize reset them.
            if (createDatabase)
            {
               SetDatabaseInstallationInfo(product, databaseName, true);
            }
            return true;
        }

        /// <summary>
        /// Returns false at once for a non-empty name. A product outside the switch is compared
        /// against an empty string.
        /// </summary>
        private bool IsDatabaseNameConfigured(wizardProducts product, string databaseName)
        {
            if (!String.IsNullOrEmpty(databaseName))
                return false;

            string currentDatabase = "";
            switch (product)
            {
                case wizardProducts.Users:
                    currentDatabase = ParentControl.InstallationInfo.Database.MtRolesDB;
                    break;
                case wizardProducts.FilesEdition:
                    currentDatabase = ParentControl.InstallationInfo.Database.PAM4filesDb;
                    break;
                case wizardProducts.ExchangeEdition:
                    currentDatabase = ParentControl.InstallationInfo.Database.PAM4ExchangeDb;
                    break;
                case wizardProducts.HSM:
                    currentDatabase = ParentControl.InstallationInfo.Database.HSMDb;
                    break;
                case wizardProducts.Auditing:
                    currentDatabase = ParentControl.InstallationInfo.Database.AuditDb;
                    break;
                case wizardProducts.IMAP:
                    currentDatabase = ParentControl.InstallationInfo.Database.ImapDB;
                    break;
            }
            return currentDatabase.ToLower() == databaseName.ToLower();
        }

        /// <summary>
        /// An empty or null name falls back to the stored name for its product. For example, Users
        /// with "" returns MtRolesDB. Any other product, or a non-empty name, returns the input
        /// unchanged.
        /// </summary>
        private string GetDatabaseNameForProduct(wizardProducts product, string databaseName)
        {
            if( string.IsNullOrEmpty(databaseName) )
            {
                switch (product)
                {
                    case wizardProducts.Users:
                        return ParentControl.InstallationInfo.Database.MtRolesDB;
                    case wizardProducts.FilesEdition:
                        return ParentControl.InstallationInfo.Database.PAM4filesDb;
                    case wizardProducts.ExchangeEdition:
                        return ParentControl.InstallationInfo.Database.PAM4ExchangeDb;
                    case wizardProducts.HSM:
                        return ParentControl.InstallationInfo.Database.HSMDb;
                    case wizardProducts.Auditing:
                        return ParentControl.InstallationInfo.Database.AuditDb;
                    case wizardProducts.IMAP:
                        return ParentControl.InstallationInfo.Database.ImapDB;
                }
            }
            return databaseName;
        }

        /// <summary>
        /// Logs in with the component's credentials, tries to create the login, and then makes sure
        /// the database exists. With Windows authentication the installation's user name is used as
        /// the login name. Only EnsureDatabase decides the result.
        /// </summary>
        private bool CreateMissingDatabasesForMSSQLOnly(DataGridViewRow row, ComponentInformation component, ref string errorMessage)
        {
            errorMessage = "";
            try
            {
                ProcessSql pamDatabaseSql = new ProcessSql();
                pamDatabaseSql.LoginSecure = component.IsIntegratedWindowsAuthentication();

                string loginName = "";
                if (!component.IsIntegratedWindowsAuthentication())
                {
                    pamDatabaseSql.LoginName = component.DatabaseAccount;
                    // A null password throws here. The outer catch turns that into errorMessage
                    // and a false result.
                    pamDatabaseSql.LoginPass = component.DatabasePassword.Trim();
                    loginName = pamDatabaseSql.LoginName;
                }
                else
                {
                    loginName = ParentControl.InstallationInfo.UserName;
                }

                // With Windows authentication LoginPass was never set, so InitSql receives
                // whatever ProcessSql holds by default.
                pamDatabaseSql.InitSql(loginName,
                                     component.DatabaseSchema,
                                     pamDatabaseSql.LoginPass,
                                     component.DatabaseServer //this is just the SQL server name
                                     );

                try
                {
                    //only pass the authenticated user name - the decision to change password
                    // should not exist in this logic
                    pamDatabaseSql.CreateLogin(loginName);
                }
                catch (Exception ex)
                {
                    // A failed login creation is only traced; EnsureDatabase still runs.
                    Tools.TraceOutput("CreateMissingDatabasesForMSSQL", ex.Message, ex.Source);
                }

                // true here means success. It turns false when EnsureDatabase reports failure or
                // throws; the exception's message is then the error message.
                bool databaseEnsured = true;

                //clear string when querying for database
                try
                {
                    // The name is formatted and trimmed first. For example, " Files " is passed as
                    // "Files".
                    if (!pamDatabaseSql.EnsureDatabase(ClearDatabase(component.DatabaseName), ref errorMessage))
                    {
                        databaseEnsured = false;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("EnsureDatabase - {0}", ex));
                    errorMessage = ex.Message;
                    databaseEnsured = false;
                }
                if (databaseEnsured)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                Trace.WriteLine(ex);
            }
            return false;
        }

        /// <summary>
        /// Formats any value, with null becoming an empty string, and strips the whitespace around
        /// it.
        /// </summary>
        private string ClearDatabase(object Value)
        { 
            return string.Format("{0}", Value).Trim().TrimEnd().TrimStart();
        }

        /// <summary>
        /// Writes the property grid's object, or the shared connection if the grid is empty, into
        /// the component named by the row's product cell. A row with no display name, or a product
        /// missing from RequiredComponents, is traced and skipped.
        /// </summary>
        private void SaveSettingsForCurrentProduct(DataGridViewRow row, bool ReplaceSQLServerSettings)
        {
            if (row.Cells[0].Value == null)
            {
                Trace.WriteLine(string.Format("Problem to save database settings."));
                return;
            }

            wizardProducts product = (wizardProducts)row.Cells[3].Value;

            if (!ParentControl.RequiredComponents.ContainsKey(product))
            {
                Trace.WriteLine(string.Format("There is no product {0} in database name grid", product));
                return;
            }
            ComponentInformation component = ParentControl.RequiredComponents[product];

            PropertyGrid databaseNameProperty = GetControlByName("propertyGridDB") as PropertyGrid;
            object SQLObject = databaseNameProperty.SelectedObject != null ? databaseNameProperty.SelectedObject : ParentControl.SqlServerObject;

            SaveSQLObjectIntoComponent(SQLObject, component, false);
        }

        /// <summary>
        /// Copies an editor object into a component only when the object's type matches the
        /// component's current database type. A mismatched pair copies nothing but still rebuilds
        /// the two simple strings from the component's existing fields.
        /// </summary>
        private void SaveSQLObjectIntoComponent(object SQLObject, ComponentInformation component, bool ReplaceSQLServerSettings)
        {
            if (SQLObject == null)
            {
                return;
            }

            if (SQLObject.GetType() == typeof(ConnectionProperty.ConnectionMSSQL) &&
                SpecialTools.GetDatabaseType(component.DatabaseProvider) == "MSSQL")
            {
                // The clone receives the resolved database name, so the object in the property
                // grid or the shared object is never changed by this save.
                ConnectionProperty.ConnectionMSSQL connection = ((ConnectionProperty.ConnectionMSSQL)SQLObject).Clone();
                component.DatabaseIntegratedSecurity = connection.Authentication;
                // The shared object, or the replace flag, keeps the component's own name. For
                // example, a shared object naming "A" saved into a Users component with no name
                // gives MtRolesDB. Otherwise the name typed in the editor wins.
                component.DatabaseName = SQLObject == ParentControl.SqlServerObject || ReplaceSQLServerSettings ? GetComponentDatabaseName(component.wizardProduct, component) : connection.DatabaseName;
                connection.DatabaseName = component.DatabaseName;
                component.DatabaseServer = connection.ServerName;
                component.DatabaseAccount = connection.UserLogin;
                component.DatabasePassword = connection.Password;
                component.DatabaseSchema = connection.TableOwner;
                component.DatabaseProvider = connection.Provider;
                component.DatabaseConnectionString = connection.ToConnectionString();
                component.DatabaseConnectionStringWithoutProvider = connection.ToConnectionStringWithoutProvider();
            }
            else if (SQLObject.GetType() == typeof(ConnectionProperty.ConnectionOracle) &&
                     SpecialTools.GetDatabaseType(component.DatabaseProvider) == "ORACLE")
            {
                ConnectionProperty.ConnectionOracle connection = (ConnectionProperty.ConnectionOracle)SQLObject;
                component.DatabaseIntegratedSecurity = connection.Authentication;
                component.DatabaseServer = connection.OracleNetName;
                // The Oracle object is not cloned. Both server and name are taken from
                // OracleNetName.
                component.DatabaseName = connection.OracleNetName; //still need this to be the same as server
                component.DatabaseAccount = connection.UserLogin;
                component.DatabasePassword = connection.Password;
                component.DatabaseSchema = connection.TableOwner;
                component.DatabaseProvider = connection.Provider;
                component.DatabaseConnectionString = connection.ToConnectionString();
                component.DatabaseConnectionStringWithoutProvider = connection.ToConnectionStringWithoutProvider();
            }
            // The simple strings are rebuilt from the fields just copied, so they match the new
            // server and catalog.
            string connectionString = "";
            CreateBasicConnectionStringSimple(component, ref connectionString);
            component.DatabaseConnectionStringSimple = connectionString;
            CreateBasicConnectionStringSimpleWithoutProvider(component, ref connectionString);
            component.DatabaseConnectionStringSimpleWithoutProvider = connectionString;
        }
        #endregion Base Methods

        #region Events

        /// <summary>
        /// Saves the previous row and then loads the newly selected one. Nothing happens during
        /// Initialize (-100), with no sender, or with no current row, and any exception is only
        /// traced.
        /// </summary>
        public void dataGridViewDB_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                if (currentRow == -100 || sender == null || ((DataGridView)sender).CurrentRow == null)
                {
                    return;
                }
                if (((DataGridView)sender).CurrentRow.Index != currentRow)
                {
                    PropertyGrid databaseNameProperty = GetControlByName("propertyGridDB") as PropertyGrid;

                    // The previous index is saved only if that row still exists. When currentRow
                    // is -1 nothing is saved.
                    if (currentRow >= 0 &&
                        ParentControl.RequiredComponents.Count != 0 &&
                        ((DataGridView)sender).Rows.Count > currentRow )
                    {
                        SaveSettingsForCurrentProduct(((DataGridView)sender).Rows[currentRow], false);
                    }

                    currentRow = ((DataGridView)sender).CurrentRow.Index;
                    DataGridViewRow row = ((DataGridView)sender).CurrentRow;

                    wizardProducts Product = (wizardProducts)row.Cells[3].Value;
                    var result = Convert.ToBoolean(row.Cells[2].Value);

                    // The editor stays editable unless the row has tested good and its product is
                    // installed, which matches the locking done in Initialize.
                    databaseNameProperty.Enabled = !result || !ParentControl.InstalledComponents.ContainsKey(Product);
                    LoadDatabaseConfigurationSettingsIntoPropertyGridForComponent((wizardProducts)row.Cells[3].Value );
                }
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("dataGridViewDB_SelectionChanged", ex.Message, ex.StackTrace);
            }
        }

        public void dataGridViewDB_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// Marks the current row untested and copies the changed property into every component that
        /// is not installed, so one edit can update several components. Most fields are copied only
        /// when the component's field is empty or this is a base installation, so values already
        /// stored survive. Each updated component's four strings are then rebuilt.
        /// </summary>
        public void propertyGridDB_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            DataGridView SQLServerGrid = GetControlByName("dataGridViewDB") as DataGridView;
            if (SQLServerGrid != null && SQLServerGrid.CurrentRow != null)
            {
                SQLServerGrid.CurrentRow.Cells[2].Value = false;
            }
            string SQLconnectionString;
            foreach (DataGridViewRow row in SQLServerGrid.Rows)
            {
                SQLconnectionString = "";
                wizardProducts product = (wizardProducts)row.Cells[3].Value;
                ComponentInformation component = ParentControl.RequiredComponents[product];
                if (!ParentControl.InstalledComponents.ContainsKey(product) )
                {
                    // The changed item's Label is the property's display name, so these
                    // comparisons depend on those display names.
                    if (e.ChangedItem.Label.ToString() == "Authentication")
                    {
                        if (string.IsNullOrEmpty(component.DatabaseAccount) ||
                            string.IsNullOrEmpty(component.DatabasePassword) || ParentControl.isBaseInstallation)
                        {
                            component.DatabaseIntegratedSecurity = e.ChangedItem.Value.ToString();
                        }
                    }
                    if (e.ChangedItem.Label.ToString() == "UserLogin")
                    {
                        if (string.IsNullOrEmpty(component.DatabaseAccount) || ParentControl.isBaseInstallation)
                        {
                            // Login and password are not copied into components that use Windows
                            // authentication.
                            if (component.DatabaseIntegratedSecurity != "Integrated Windows Authentication")
                            {
                                component.DatabaseAccount = e.ChangedItem.Value.ToString();
                            }
                        }
                    }
                    if (e.ChangedItem.Label.ToString() == "Password")
                    {
                        if (string.IsNullOrEmpty(component.DatabasePassword) || ParentControl.isBaseInstallation)
                        {
                            if (component.DatabaseIntegratedSecurity != "Integrated Windows Authentication")
                            {
                                component.DatabasePassword = e.ChangedItem.Value.ToString();
                            }
                        }
                    }
                    if (e.ChangedItem.Label.ToString() == "ServerName" ||
                        e.ChangedItem.Label.ToString() == "OracleNetName")
                    {
                        if (string.IsNullOrEmpty(component.DatabaseServer) || ParentControl.isBaseInstallation)
                        {
                            component.DatabaseServer = e.ChangedItem.Value.ToString();
                            // For Oracle the net name serves as both the server and the database
                            // name, the same rule SaveSQLObjectIntoComponent follows.
                            if (e.ChangedItem.Label.ToString() == "OracleNetName")
                            {
                                component.DatabaseName = e.ChangedItem.Value.ToString();
                            }
                        }
                    }
                    if (e.ChangedItem.Label.ToString() == "TableOwner")
                    {
                        if (string.IsNullOrEmpty(component.DatabaseSchema))
                        {
                            // The schema is copied only into empty fields of components using the
                            // Oracle client label.
                            if (component.DatabaseIntegratedSecurity == "Oracle client")
                            {
                                component.DatabaseSchema = e.ChangedItem.Value.ToString();
                            }
                        }
                    }
                    // The string form depends on the label. Windows and SQL authentication include
                    // the catalog, and any other label drops it. For example, SQL authentication
                    // with server "S", database "D", login "u", password "p" and provider "P"
                    // gives "Provider=P;Data Source=S;Initial Catalog=D;User Id=u; Password=p;".
                    if (component.DatabaseIntegratedSecurity == "Integrated Windows Authentication")
                    {
                        component.DatabaseConnectionString = String.Format(
                                    "Provider={2};Data Source={0};Initial Catalog={1};Integrated Security=SSPI;",
                                    component.DatabaseServer,
                                    component.DatabaseName,
                                    component.DatabaseProvider);
                        component.DatabaseConnectionStringWithoutProvider = String.Format(
                                    "Data Source={0};Initial Catalog={1};Integrated Security=SSPI;",
                                    component.DatabaseServer,
                                    component.DatabaseName);
                    }
                    else if (component.DatabaseIntegratedSecurity == "SQL Server Authentication")
                    {
                        component.DatabaseConnectionString = String.Format(
                                    "Provider={4};Data Source={0};Initial Catalog={1};User Id={2}; Password={3};",
                                    component.DatabaseServer,
                                    component.DatabaseName,
                                    component.DatabaseAccount,
                                    component.DatabasePassword,
                                    component.DatabaseProvider);
                        component.DatabaseConnectionStringWithoutProvider = String.Format(
                                    "Data Source={0};Initial Catalog={1};User Id={2}; Password={3};",
                                    component.DatabaseServer,
                                    component.DatabaseName,
                                    component.DatabaseAccount,
                                    component.DatabasePassword);
                    }
                    else
                    {
                        component.DatabaseConnectionString = String.Format("Provider={0};Data Source={1};User Id={2}; Password={3};",
                                    component.DatabaseProvider,
                                    component.DatabaseServer,
                                    component.DatabaseAccount,
                                    component.DatabasePassword,
                                    component.DatabaseSchema);
                        component.DatabaseConnectionStringWithoutProvider = String.Format(
                                    "Data Source={0};User Id={1}; Password={2};",
                                    component.DatabaseServer,
                                    component.DatabaseAccount,
                                    component.DatabasePassword,
                                    component.DatabaseSchema);
                    }
                    // The simple strings are rebuilt afterwards from the updated fields and never
                    // include the password.
                    CreateBasicConnectionStringSimple(component, ref SQLconnectionString);
                    component.DatabaseConnectionStringSimple = SQLconnectionString;

                    CreateBasicConnectionStringSimpleWithoutProvider(component, ref SQLconnectionString);
                    component.DatabaseConnectionStringSimpleWithoutProvider = SQLconnectionString;
                }
            }
        }
        #endregion Events
    }
}
