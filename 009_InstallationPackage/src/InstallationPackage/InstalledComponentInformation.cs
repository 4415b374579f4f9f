/*
 * Finds which products are installed on this machine by reading their uninstall entries from the
 * local-machine registry, and gathers each one's version, install path, display name and database
 * settings into a shared dictionary keyed by product. IsComponentInstalled is the entry point; it
 * calls GetDatabaseInformationForComponent, which picks a registry key and sends the record to one
 * product-specific updater. Those updaters read registry values or XML config files (service
 * .config, Web.config) and fill in connection details, schema, provider and password. The
 * dictionary is passed by reference and built up over calls, so records found earlier feed derived
 * entries later. Every step traps its own exceptions and only writes them to the trace.
 */
namespace InstallationPackage
{
    using InstallationPackage.Common;
    using InstallationPackage.Common.Wizard;
    using SYBEMEX.Installer;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Has no fields, so each call depends only on its arguments, the registry, the file system and
    /// the dictionary the caller passes in.
    /// </summary>
    internal class InstalledComponentInformation
    {
        /// <summary>
        /// Returns true only when the product's uninstall registry key exists. Products missing
        /// from Tools.MSIInstallerIdentifier, a missing key, or any exception all give false.
        /// Because Dictionary.Add throws on a duplicate key, calling this twice for the same
        /// product lands in the catch block and returns false.
        /// </summary>
        public bool IsComponentInstalled(wizardProducts product, ref Dictionary<wizardProducts, ComponentInformation> installedComponents)
        {
            ComponentInformation auditingInformation;
            // Without a registry identifier there is nothing to look up, so the product counts as
            // not installed and the dictionary is left unchanged.
            if (!Tools.MSIInstallerIdentifier.ContainsKey(product))
            {
                return false;
            }
            try
            {
                // The key is the product's uninstall entry. DisplayVersion, InstallLocation and
                // DisplayName are optional there, so each is copied only when present and
                // otherwise keeps the ComponentInformation default.
                using (RegistryKey key = RegistryReflection.ReadRegistryKeyValue(RegistryHive.LocalMachine, Tools.MSIInstallerIdentifier[product]))
                {
                    if (key != null)
                    {
                        using (key)
                        {
                            ComponentInformation information = new ComponentInformation(product);
                            object value = key.GetValue("DisplayVersion");
                            if (value != null)
                            {
                                information.Version = value.ToString();
                            }
                            value = key.GetValue("InstallLocation");
                            if (value != null)
                            {
                                information.InstallPath = value.ToString();
                            }
                            value = key.GetValue("DisplayName");
                            if (value != null)
                            {
                                information.ProductName = value.ToString();
                            }
                            // Runs after InstallPath is set, because several updaters find their
                            // config file relative to component.InstallPath.
                            this.GetDatabaseInformationForComponent(product, ref information);
                            // Adds the record before the Users check below, which clones it back
                            // out of the dictionary by key.
                            installedComponents.Add(product, information);
                            Tools.TraceOutput("IsComponentInstalled", "component was added into the queue", "");
                            // A Files or Exchange install also gives a Users entry. It starts as a
                            // copy of the fully filled record, and the Users updater then
                            // overwrites the database fields from the MultiTenant Web.config. When
                            // both Files and Exchange are present, whichever is processed first
                            // supplies the copy, because of the ContainsKey guard.
                            if ((product == wizardProducts.FilesEdition) || (product == wizardProducts.ExchangeEdition))
                            {
                                if (!installedComponents.ContainsKey(wizardProducts.Users))
                                {
                                    Tools.TraceOutput("IsComponentInstalled", "Multitenant check", "");
                                    // Clone keeps the Files or Exchange record already in the
                                    // dictionary from being changed when the copy's product and
                                    // name are overwritten.
                                    information = installedComponents[product].Clone();
                                    Tools.TraceOutput("IsComponentInstalled", "Multitenant clone", "");
                                    information.wizardProduct = wizardProducts.Users;
                                    information.ProductName = "Users";
                                    this.GetDatabaseInformationForComponent(information.wizardProduct, ref information);
                                    if (information != null)
                                    {
                                        installedComponents.Add(wizardProducts.Users, information);
                                    }
                                }
                            }
                        }
                        // True is returned only from this branch. The Auditing branch below can
                        // add an entry but still falls through to return false.
                        return true;
                    }
                    // Auditing has no uninstall key of its own here. Its record is derived from an
                    // existing Files or Exchange entry, so Auditing must be checked after those
                    // products within the same dictionary or nothing is added.
                    if (product == wizardProducts.Auditing)
                    {
                        auditingInformation = null;
                        // Files Edition takes priority over Exchange Edition as the source record
                        // when both are installed.
                        if (installedComponents.ContainsKey(wizardProducts.FilesEdition))
                        {
                            auditingInformation = installedComponents[wizardProducts.FilesEdition].Clone();
                        }
                        else if (installedComponents.ContainsKey(wizardProducts.ExchangeEdition))
                        {
                            auditingInformation = installedComponents[wizardProducts.ExchangeEdition].Clone();
                        }
                        if (auditingInformation != null)
                        {
                            auditingInformation.wizardProduct = product;
                            auditingInformation.DatabaseName = string.Empty;
                            auditingInformation.ProductName = "Auditing";
                            // Takes the install folder from the registered service's executable
                            // path rather than from the copied record. The database name is
                            // blanked first so the updater can fill it from the Auditing config.
                            auditingInformation.InstallPath = SvcUtility.GetServiceExePath("PAM Auditing Service");
                            if (!string.IsNullOrEmpty(auditingInformation.InstallPath))
                            {
                                // Removing the executable name leaves the folder. For example,
                                // "C:\X\PAMAuditingSv.exe" becomes "C:\X", which
                                // UpdateComponentInformationForAuditing then extends with the
                                // config file name.
                                auditingInformation.InstallPath = auditingInformation.InstallPath.Replace(@"\PAMAuditingSv.exe", "");
                            }
                            this.GetDatabaseInformationForComponent(product, ref auditingInformation);
                            // Throws if an Auditing entry already exists; the exception is caught
                            // below and the method returns false.
                            installedComponents.Add(product, auditingInformation);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
            }
            // Reached when the key is missing (including after the Auditing derivation) or when
            // any step above throws.
            return false;
        }

        /// <summary>
        /// Opens the registry key for the product and dispatches to one updater. If the primary
        /// path is missing, Files, HSM and Exchange each try one alternate path. Every other
        /// product opens the Files base path, but its updater ignores the key and reads config
        /// files instead. Exceptions are traced and swallowed, so the component keeps whatever
        /// values it already had.
        /// </summary>
        private void GetDatabaseInformationForComponent(wizardProducts product, ref ComponentInformation component)
        {
            try
            {
                string registryPath;
                // Products other than Exchange and HSM, including Auditing, IMAP, Search and
                // Users, fall through to the Files base path.
                if (product == wizardProducts.ExchangeEdition)
                {
                    registryPath = RegistryReflection.PAM4exchangeRegistryDatabase;
                }
                else if (product == wizardProducts.HSM)
                {
                    registryPath = RegistryReflection.PAMHSMRegistryBase;
                }
                else
                {
                    registryPath = RegistryReflection.PAM4filesRegistryBase;
                }
                RegistryKey key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, registryPath, true);
                // Each fallback runs only when the first lookup returned null, and only for its
                // own product, so at most two paths are tried per product.
                if ((key == null) && (product == wizardProducts.FilesEdition))
                {
                    registryPath = RegistryReflection.SYBEMEX4filesRegistryBase;
                    key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, registryPath, true);
                }
                if ((key == null) && (product == wizardProducts.HSM))
                {
                    registryPath = RegistryReflection.BrabefenHSMRegistryBase;
                    key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, registryPath, true);
                }
                if ((key == null) && (product == wizardProducts.ExchangeEdition))
                {
                    registryPath = RegistryReflection.BrabefenExchangeRegistryDatabase;
                    key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, registryPath, true);
                }
                // A using block on a null reference is legal and skips Dispose. A null key for
                // Files, Exchange or HSM instead fails inside that updater's GetValue call, where
                // its own catch traces the error.
                using (key)
                {
                    if (product == wizardProducts.FilesEdition)
                    {
                        this.UpdateComponentInformationForFilesEdition(ref component, key);
                    }
                    else if (product == wizardProducts.ExchangeEdition)
                    {
                        this.UpdateComponentInformationForExchangeEdition(ref component, key);
                    }
                    else if (product == wizardProducts.HSM)
                    {
                        this.UpdateComponentInformationForHSM(ref component, key);
                    }
                    else if (product == wizardProducts.Auditing)
                    {
                        // This updater and the next three take no key. They locate config files
                        // from InstallPath, the service path or SpecialTools, so the registry
                        // lookup above only matters for Files, Exchange and HSM.
                        this.UpdateComponentInformationForAuditing(ref component);
                    }
                    else if (product == wizardProducts.IMAP)
                    {
                        this.UpdateComponentInformationForUniversalAccess(ref component);
                    }
                    else if (product == wizardProducts.Search)
                    {
                        this.UpdateComponentInformationForSearch(ref component);
                    }
                    else if (product == wizardProducts.Users)
                    {
                        this.UpdateComponentInformationForMultiTenant(ref component);
                    }
                }
            }
            catch (Exception exception)
            {
                Tools.TraceOutput("GetDatabaseInformationForComponent", "Failed to read registry values.", exception);
            }
        }

        /// <summary>
        /// Maps a database type to an OLE DB provider name using a case-sensitive match. For
        /// example, "ORACLE" gives OraOLEDB.Oracle and "AZURE" gives SQLNCLI11, while "MSSQL",
        /// "oracle", "" or null all give sqloledb.
        /// </summary>
        private string GetProviderByDatabaseType(string DatabaseType)
        {
            if (DatabaseType != null)
            {
                if (DatabaseType == "ORACLE")
                {
                    return "OraOLEDB.Oracle";
                }
                if (DatabaseType == "AZURE")
                {
                    return "SQLNCLI11";
                }
            }
            // Default for SQL Server and for any value not matched above.
            return "sqloledb";
        }

        private string GetValueFromXmlDocument(XmlDocument configXml, string SingleNodePathSearch)
        {
            return this.GetValueFromXmlDocument(configXml, SingleNodePathSearch, string.Empty);
        }

        private string GetValueFromXmlDocument(XmlDocument configXml, string SingleNodePathSearch, string DefaultValue)
        {
            XmlNode node = configXml.SelectSingleNode(SingleNodePathSearch);
            if (node != null)
            {
                return node.Value;
            }
            return DefaultValue;
        }

        /// <summary>
        /// Reads the Auditing service's .config file through LogConfiguration. It does nothing if
        /// the file is missing, which happens when the service path lookup gave no InstallPath.
        /// </summary>
        private void UpdateComponentInformationForAuditing(ref ComponentInformation component)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForAuditing", "starting", "");
                // With a null or empty InstallPath, the concatenation gives just
                // "\PAMAuditingSv.exe.config", a path that resolves from the current drive's root.
                string path = component.InstallPath + @"\PAMAuditingSv.exe.config";
                if (!File.Exists(path))
                {
                    return;
                }
                LogConfiguration configuration = new LogConfiguration(path);
                if (!string.IsNullOrEmpty(configuration.ConnectionString))
                {
                    // Uses the variant of the connection-string parser named CleanPassword, unlike
                    // the registry-based updaters, which call
                    // GetInformationFromDatabaseConnectionString.
                    component.GetInformationFromDatabaseConnectionStringCleanPassword(configuration.ConnectionString);
                }
                component.DatabaseSchema = configuration.TableOwner;
                // Anything other than DbServer.Mssql is treated as Oracle, so the provider is
                // either sqloledb or OraOLEDB.Oracle, never SQLNCLI11.
                component.DatabaseProvider = this.GetProviderByDatabaseType((configuration.DbServer == DbServer.Mssql) ? "MSSQL" : "ORACLE");
            }
            catch (Exception exception)
            {
                Trace.WriteLine(string.Format("UpdateComponentInformationForSearch - {0}", exception));
            }
        }

        /// <summary>
        /// Reads database values from the Exchange database key, then opens two more keys for HSM
        /// and full-text settings. Each extra key tries the PAM path first and the alternate path
        /// second. If neither HSM key exists, it returns early and SearchServer keeps its prior
        /// value.
        /// </summary>
        private void UpdateComponentInformationForExchangeEdition(ref ComponentInformation component, RegistryKey key)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForExchangeEdition", "starting", "");
                string connectionString = this.ReturnObjectAsString(key.GetValue("PamDBConnectionString", ""));
                if (!string.IsNullOrEmpty(connectionString))
                {
                    component.GetInformationFromDatabaseConnectionString(connectionString);
                }
                component.DatabaseSchema = this.ReturnObjectAsString(key.GetValue("PamDBSchema", ""));
                component.DatabaseVersion = this.ReturnObjectAsString(key.GetValue("PamDBVersion", ""));
                // The stored password is read only for SQL authentication, meaning
                // DatabaseIntegratedSecurity is empty or "false" in any letter case. It is passed
                // through GetPassword before being stored.
                if (string.IsNullOrEmpty(component.DatabaseIntegratedSecurity) || (component.DatabaseIntegratedSecurity.ToLower() == "false"))
                {
                    object password = key.GetValue("PamDBPassword", null);
                    if (password != null)
                    {
                        component.DatabasePassword = component.GetPassword(password.ToString());
                    }
                }
                // Reassigning the parameter only changes this method's local copy. The caller's
                // using block still disposes the key it opened.
                key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, RegistryReflection.PAM4exchangeRegistryHSM, true);
                if (key == null)
                {
                    key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, RegistryReflection.BrabefenExchangeRegistryHSM, true);
                    if (key == null)
                    {
                        return;
                    }
                }
                using (key)
                {
                    component.HSMServerName = this.ReturnObjectAsString(key.GetValue("HSMServer", ""));
                    // Defaults apply only when the value is missing. An absent category gives "1"
                    // and an absent FULLTEXTSERVER gives "localhost".
                    component.DefaultRetentionCategory = this.ReturnObjectAsString(key.GetValue("DefaultRetentionCategory", "1"));
                }
                // Opens the Exchange base key, separate from the database key passed in, to read
                // the full-text search server.
                key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, RegistryReflection.PAM4exchangeRegistryBase, true);
                if (key == null)
                {
                    key = RegistryReflection.GetRegistry(RegistryHive.LocalMachine, RegistryReflection.BrabefenExchangeRegistryBase, true);
                    if (key == null)
                    {
                        return;
                    }
                }
                using (key)
                {
                    component.SearchServer = this.ReturnObjectAsString(key.GetValue("FULLTEXTSERVER", "localhost"));
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForSearch - {exception}");
            }
        }

        /// <summary>
        /// Fills database fields from the Files Edition key, which has separate values for user,
        /// schema and version alongside the ADO connection string.
        /// </summary>
        private void UpdateComponentInformationForFilesEdition(ref ComponentInformation component, RegistryKey key)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForFilesEdition", "starting", "");
                // ReturnObjectAsString gives null for non-string registry values, so a DWORD here
                // counts as no connection string.
                string connectionString = this.ReturnObjectAsString(key.GetValue("dbconnectionstringADO", ""));
                if (!string.IsNullOrEmpty(connectionString))
                {
                    component.GetInformationFromDatabaseConnectionString(connectionString);
                }
                component.DatabaseAccount = this.ReturnObjectAsString(key.GetValue("dbuser", ""));
                component.DatabaseSchema = this.ReturnObjectAsString(key.GetValue("dbschema", ""));
                component.DatabaseVersion = this.ReturnObjectAsString(key.GetValue("dbversion", ""));
                // Unlike Exchange, the HSM server name defaults to this machine's name when the
                // value is missing.
                component.HSMServerName = this.ReturnObjectAsString(key.GetValue("HSMServer", Environment.MachineName));
                if (string.IsNullOrEmpty(component.DatabaseIntegratedSecurity) || (component.DatabaseIntegratedSecurity.ToLower() == "false"))
                {
                    // Because a default of "" is passed, password is never null here, so GetPassword
                    // may receive an empty string.
                    object password = key.GetValue("dbpassword", "");
                    if (password != null)
                    {
                        component.DatabasePassword = component.GetPassword(password.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForSearch - {exception}");
            }
        }

        /// <summary>
        /// Like the Files updater, but with HSM value names. HSMServerName is always the local
        /// machine name, and the password is decoded with the static GetPasswordByServerUtil
        /// instead of GetPassword.
        /// </summary>
        private void UpdateComponentInformationForHSM(ref ComponentInformation component, RegistryKey key)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForHSM", "starting", "");
                string connectionString = this.ReturnObjectAsString(key.GetValue("DBConnectionString", ""));
                if (!string.IsNullOrEmpty(connectionString))
                {
                    component.GetInformationFromDatabaseConnectionString(connectionString);
                }
                component.DatabaseAccount = this.ReturnObjectAsString(key.GetValue("DBUser", ""));
                component.DatabaseSchema = this.ReturnObjectAsString(key.GetValue("DBSchema", ""));
                component.DatabaseVersion = this.ReturnObjectAsString(key.GetValue("DBVer", ""));
                component.HSMServerName = Environment.MachineName;
                // The authentication check is delegated to IsIntegratedWindowsAuthentication
                // rather than comparing DatabaseIntegratedSecurity text as the Files and Exchange
                // updaters do.
                if (!component.IsIntegratedWindowsAuthentication())
                {
                    object password = key.GetValue("DBUserPass", "");
                    if (password != null)
                    {
                        component.DatabasePassword = ComponentInformation.GetPasswordByServerUtil(password);
                    }
                }
                Tools.TraceOutput("UpdateComponentInformationForHSM", "finished", "");
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForHSM - {exception}");
            }
        }

        /// <summary>
        /// Reads the Users database settings from the MultiTenantWS Web.config under
        /// SpecialTools.MultiTenantFolderPath. Values found there overwrite those copied from the
        /// Files or Exchange record, while settings absent from the file are set to empty strings.
        /// </summary>
        private void UpdateComponentInformationForMultiTenant(ref ComponentInformation component)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForMultiTenant", "starting", "");
                string path = SpecialTools.MultiTenantFolderPath + @"\PAM\Web\MultiTenantWS\Web.config";
                if (!File.Exists(path))
                {
                    return;
                }
                XmlDocument configXml = new XmlDocument();
                configXml.Load(path);
                // The connection string is parsed first, so the dbuser, dbpassword and dbschema
                // settings read next take precedence over values it supplied.
                XmlNode node = configXml.SelectSingleNode("configuration/appSettings/add[@key='connectionstring']/@value");
                if (node != null)
                {
                    component.GetInformationFromDatabaseConnectionString(node.Value);
                }
                component.DatabaseAccount = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='dbuser']/@value");
                component.DatabasePassword = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='dbpassword']/@value");
                // An empty password is stored as is. Only a non-empty value is passed through
                // GetPassword.
                if (!string.IsNullOrEmpty(component.DatabasePassword))
                {
                    component.DatabasePassword = component.GetPassword(component.DatabasePassword);
                }
                component.DatabaseSchema = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='dbschema']/@value");
                // A missing dbtype gives an empty string, which GetProviderByDatabaseType maps to
                // sqloledb.
                component.DatabaseProvider = this.GetProviderByDatabaseType(this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='dbtype']/@value"));
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForSearch - {exception}");
            }
        }

        /// <summary>
        /// Returns the value only if it is a string. Null and non-string registry data, such as a
        /// DWORD 5, both give null.
        /// </summary>
        private string ReturnObjectAsString(object value)
        {
            if (value != null)
            {
                return (value as string);
            }
            return null;
        }

        /// <summary>
        /// Reads search settings from the PAMSearch service's config. It tries the registered
        /// service executable path plus ".config" first, then PAMSearch.exe.config in InstallPath,
        /// and stops if neither exists.
        /// </summary>
        private void UpdateComponentInformationForSearch(ref ComponentInformation component)
        {
            try
            {
                Tools.TraceOutput("UpdateComponentInformationForSearch", "starting", "");
                // If the service is not registered, the path becomes just ".config", which
                // normally does not exist, so the fallback is used.
                string configPath = SvcUtility.GetServiceExePath("PAMSearch") + ".config";
                if (!File.Exists(configPath))
                {
                    // A null InstallPath makes Path.Combine throw; the catch below traces it and
                    // the component is left unchanged.
                    configPath = Path.Combine(component.InstallPath, "PAMSearch.exe.config");
                    if (!File.Exists(configPath))
                    {
                        return;
                    }
                }
                XmlDocument configXml = new XmlDocument();
                configXml.Load(configPath);
                component.SearchProvider = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='searchenginetype']/@value");
                component.SearchExchangeIndexCacheFolder = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='indexdir']/@value");
                component.SearchFileIndexCacheFolder = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='fileindexdir']/@value");
                component.SearchCacheDB = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='SearchCacheDB']/@value");
                // Search is taken to run on the local machine whenever its config file was found.
                component.SearchServer = Environment.MachineName;
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForSearch - {exception}");
            }
        }

        /// <summary>
        /// Reads the IMAP server's config file from InstallPath. DataBaseType selects which
        /// connection-string setting to parse and which provider to use, and the account, password
        /// and schema come from separate settings.
        /// </summary>
        private void UpdateComponentInformationForUniversalAccess(ref ComponentInformation component)
        {
            try
            {
                string databaseType;
                Tools.TraceOutput("UpdateComponentInformationForUniversalAccess", "starting", "");
                string path = Path.Combine(component.InstallPath, "IMAPServerArchiveManager.exe.config");
                if (!File.Exists(path))
                {
                    return;
                }
                XmlDocument configXml = new XmlDocument();
                configXml.Load(Path.Combine(component.InstallPath, "IMAPServerArchiveManager.exe.config"));
                XmlNode node = configXml.SelectSingleNode("configuration/appSettings/add[@key='DataBaseType']/@value");
                if (node != null)
                {
                    // Only "sqlserver", in any letter case, reads SqlServerConnectionString. Any
                    // other value, such as "MSSQL", "AZURE" or "ORACLE", reads
                    // OracleConnectionString.
                    string singleNodePathSearch = string.Format("configuration/appSettings/add[@key='{0}']/@value", node.Value.ToLower() == "sqlserver" ? "SqlServerConnectionString" : "OracleConnectionString");
                    XmlNode node2 = configXml.SelectSingleNode(singleNodePathSearch);
                    if (node2 != null)
                    {
                        component.GetInformationFromDatabaseConnectionString(node2.Value);
                        // If parsing did not produce a database name or server, the raw connection
                        // string is stored in that field so it is not left empty.
                        if (string.IsNullOrEmpty(component.DatabaseName))
                        {
                            component.DatabaseName = node2.Value;
                        }
                        if (string.IsNullOrEmpty(component.DatabaseServer))
                        {
                            component.DatabaseServer = node2.Value;
                        }
                    }
                    // sqloledb is the default, so an unrecognised DataBaseType keeps it. For
                    // example, "sqlserver" becomes "SQLSERVER" and gives sqloledb, while "oracle"
                    // gives OraOLEDB.Oracle.
                    component.DatabaseProvider = "sqloledb";
                    if ((databaseType = node.Value.ToUpper()) != null)
                    {
                        // AZURE maps to sqloledb here, while GetProviderByDatabaseType maps AZURE
                        // to SQLNCLI11.
                        if ((!(databaseType == "AZURE") && !(databaseType == "MSSQL")) && !(databaseType == "SQLSERVER"))
                        {
                            if (databaseType == "ORACLE")
                            {
                                component.DatabaseProvider = "OraOLEDB.Oracle";
                            }
                        }
                        else
                        {
                            component.DatabaseProvider = "sqloledb";
                        }
                    }
                }
                component.DatabaseAccount = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='User']/@value");
                component.DatabasePassword = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='Password']/@value");
                if (!string.IsNullOrEmpty(component.DatabasePassword))
                {
                    component.DatabasePassword = component.GetPassword(component.DatabasePassword);
                }
                component.DatabaseSchema = this.GetValueFromXmlDocument(configXml, "configuration/appSettings/add[@key='Schema']/@value");
                // When no Schema setting exists, the database account name is used as the schema.
                if (string.IsNullOrEmpty(component.DatabaseSchema))
                {
                    component.DatabaseSchema = component.DatabaseAccount;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine($"UpdateComponentInformationForSearch - {exception}");
            }
        }
    }
}
