using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Security.Permissions;

namespace InstallationPackage.Common
{
    /// <summary>
    /// Singleton class providing access to the PAMSearch.exe.Config configuration file - to read attributes of specific elements.
    ///   Example: <add key="secretFile" value="value_of_secret_file"/> (ReadValue("appSettings", "secretFile"))
    /// </summary>
    public class ConfigReaderWriter
    {
        /// <summary>
        /// Path of PAMSearch.exe.Config file
        /// </summary>
        private string _configPath;
        /// <summary>
        /// XML document object model representation of the content of config file
        /// </summary>
        private XmlDocument _configXml;
        /// <summary>
        /// Singleton object instance
        /// </summary>
        private static ConfigReaderWriter _instance;

        #region .ctors

        /// <summary>
        /// Private ctor, looks up the location of the service config and loads the config document
        /// </summary>
        private ConfigReaderWriter()
        {
            // The service config sits next to the service executable, so its path is the
            // executable path with ".config" added, for example "C:\Svc\PAMSearch.exe" becomes
            // "C:\Svc\PAMSearch.exe.config".
            _configPath = SvcUtility.GetServiceExePath("PAMSearch") + ".config";

            // if service config doesn't exist, do not even construct the ConfigReaderWriter object
            if (!File.Exists(_configPath))
                throw new FileNotFoundException(string.Format("The service configuration cannot be fount. It is expected on location {0}", _configPath));

            // load the service configuration
            _configXml = new XmlDocument();
            // With no resolver, the document does not fetch external DTDs or entities while
            // loading.
            _configXml.XmlResolver = null;
            _configXml.Load(_configPath);
        }
        #endregion

        #region private helper methods

        /// <summary>
        /// Returns first node with matching attribute value from set of nodes selected by path expression
        /// </summary>
        /// <param name="parentPath">Path expression to select nodes</param>
        /// <param name="attributeName">Name of attribute to match</param>
        /// <param name="attributeValue">Expected attribute value</param>
        private XmlNode SelectNodeByAttributeValue(string parentPath, string attributeName, string attributeValue)
        {
            // Only the first match is returned, so duplicate keys after the first are never read
            // or updated; the match ignores case, so "SecretFile" finds "secretFile".
            foreach (XmlNode node in _configXml.SelectNodes(parentPath))
            {
                // Attributes is null for non-element nodes, so the path must select elements only.
                XmlAttribute attribute = node.Attributes[attributeName];
                if (attribute != null && string.Compare(attribute.Value, attributeValue, StringComparison.OrdinalIgnoreCase) == 0)
                    return node;
            }
            return null;
        }

        /// <summary>
        /// Returns first child node with matching attribute value from set of nodes selected by path expression.
        /// </summary>
        /// <param name="parent">Parent node</param>
        /// <param name="childPath">Path expression to select child nodes of parent node</param>
        /// <param name="attributeName">Name of attribute to match</param>
        /// <param name="attributeValue">Expected attribute value</param>
        private XmlNode SelectNodeByAttributeValue(XmlNode parent, string childPath, string attributeName, string attributeValue)
        {
            // The path is relative to the parent, so "add" selects only direct children named add.
            foreach (XmlNode node in parent.SelectNodes(childPath))
            {
                XmlAttribute attribute = node.Attributes[attributeName];
                if (attribute != null && string.Compare(attribute.Value, attributeValue, StringComparison.OrdinalIgnoreCase) == 0)
                    return node;
            }
            return null;
        }
        
        #endregion

        #region private wrappers of static methods

        /// <summary>
        /// internal implementation of public ReadValue()
        /// Reads value of item with specified key
        /// </summary>
        /// <returns>Value or null if the item was not found</returns>
        private string InternalReadValue(string section, string key)
        {
            // A section name that contains a slash reaches a nested element, for example "a/b"
            // selects "configuration/a/b/add".
            XmlNode node = SelectNodeByAttributeValue(string.Format("configuration/{0}/add", section), "key", key);
            
            // node not found
            if (node == null)
                return null;

            // A missing value attribute and a missing node both give null; only a present but
            // empty attribute gives an empty string.
            XmlAttribute valueAttribute = node.Attributes["value"];

            // value attribute missing on node
            if (valueAttribute == null)
                return null;

            // value is set
            if(!string.IsNullOrEmpty(valueAttribute.Value))
                return valueAttribute.Value;
            // value is empty
            return string.Empty;
        }

        /// <summary>
        /// Internal implementation of public WriteValue()
        /// Writes vlaue with specified key
        /// </summary>
        private void InternalWriteValue(string section, string key, string value)
        {
            // Writing never creates a section; the section must already exist in the file, unlike
            // scopes, whose nodes are created on demand.
            string sectionPath = "configuration/" + section;
            XmlNode sectionNode = _configXml.SelectSingleNode(sectionPath);

            // section doesn't exit
            if (sectionNode == null)
            {
                throw new Exception(string.Format("The specified configuration section cannot be found. Section: {0}", section));
            }

            // A new add element goes at the end of the section; an existing one keeps its place
            // and only its value changes.
            XmlNode node = SelectNodeByAttributeValue(sectionNode, "add", "key", key);
            if (node == null)
            {
                // node doesn't exist
                node = _configXml.CreateElement("add");
                // Append returns the attribute it added, so its value can be set in the same
                // statement.
                node.Attributes.Append(_configXml.CreateAttribute("key")).Value = key;
                sectionNode.AppendChild(node);
            }

            XmlAttribute attribute = node.Attributes["value"];
            if (attribute == null)
            {
                attribute = node.Attributes.Append(_configXml.CreateAttribute("value"));
            }
            // The change exists only in memory until SaveChanges writes it to disk.
            attribute.Value = value;
        }

        /// <summary>
        /// Stores changes made in model of xml configuration file into the file
        /// </summary>
        private void InternalSaveChanges()
        {
            // Saving writes the whole document again and replaces the file.
            _configXml.Save(_configPath);
        }

        /// <summary>
        /// Reads and returns list of scopes defined in the service configuration
        /// </summary>
        private List<Scope> InternalReadScopes()
        {
            List<Scope> scopes = new List<Scope>();

            // Each product's scopes live in a section named after the enum value, for example
            // "configuration/Pam4Exchange/servers".
            string[] sectionNames = new string[] { ProductType.Pam4Exchange.ToString(), ProductType.Pam4Files.ToString() };
            foreach (string sectionName in sectionNames)
            {
                XmlNode node = _configXml.SelectSingleNode(string.Format("configuration/{0}/servers", sectionName));
                if (node != null)
                {
                    // Every child must be an add element carrying server, dbtype, dbschema,
                    // connectionstring and dbpassword; a missing one throws, and so do comments or
                    // text nodes, because their Attributes is null.
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        Scope scope = new Scope();
                        // The section name comes from the enum itself, so this parse cannot fail.
                        scope.Product = (ProductType)Enum.Parse(typeof(ProductType), sectionName, true);
                        scope.Server = childNode.Attributes["server"].Value;
                        // dbtype is stored in upper case but parsed ignoring case, so "SQLSERVER"
                        // maps back to the enum value.
                        scope.DatabaseType = (DatabaseServerType)Enum.Parse(typeof(DatabaseServerType), childNode.Attributes["dbtype"].Value, true);
                        scope.DatabaseSchema = childNode.Attributes["dbschema"].Value;
                        scope.ConnectionString = childNode.Attributes["connectionstring"].Value;
                        scope.Password = childNode.Attributes["dbpassword"].Value;
                        XmlAttribute timeoutAttribute = childNode.Attributes["timeout"];
                        // timeout is the only optional attribute and defaults to 30 when absent; a
                        // value that is not a number throws a FormatException.
                        scope.Timeout = timeoutAttribute != null ? int.Parse(timeoutAttribute.Value) : 30;

                        scopes.Add(scope);
                    }
                }
            }

            return scopes;
        }

        /// <summary>
        /// internal implementation of save scope - updates existing or adds if not present already
        /// </summary>
        private void InternalWriteScope(Scope scope)
        {
            // scope.Product formats as its enum name, matching the element names that ReadScopes
            // looks up.
            XmlNode productNode = _configXml.SelectSingleNode(string.Format("configuration/{0}", scope.Product));
            if (productNode == null)
            {
                // product node doesnt exist
                XmlNode confNode = _configXml.SelectSingleNode("configuration");
                XmlNode node = _configXml.CreateElement(scope.Product.ToString());
                confNode.AppendChild(node);
            }

            // The servers node is queried again after the steps above, so it exists in both the
            // new and the existing branch.
            XmlNode serversNode = _configXml.SelectSingleNode(string.Format("configuration/{0}/servers", scope.Product));
            if (serversNode == null)
            {
                // servers node doesnt exist
                productNode = _configXml.SelectSingleNode(string.Format("configuration/{0}", scope.Product));
                XmlNode node = _configXml.CreateElement("servers");
                productNode.AppendChild(node);

                serversNode = _configXml.SelectSingleNode(string.Format("configuration/{0}/servers", scope.Product));
            }

            // Scopes are keyed by product plus server name, ignoring case; writing the same server
            // again replaces its attributes.
            XmlNode scopeNode = SelectNodeByAttributeValue(serversNode, "add", "server", scope.Server);
            if (scopeNode == null)
            {
                // scope doesnt exist
                scopeNode = _configXml.CreateElement("add");
                scopeNode.Attributes.Append(_configXml.CreateAttribute("server")).Value = scope.Server;
                // Stored upper case, for example "SQLSERVER"; InternalReadScopes parses it
                // ignoring case.
                scopeNode.Attributes.Append(_configXml.CreateAttribute("dbtype")).Value = scope.DatabaseType.ToString().ToUpper();
                scopeNode.Attributes.Append(_configXml.CreateAttribute("dbschema")).Value = scope.DatabaseSchema;
                scopeNode.Attributes.Append(_configXml.CreateAttribute("connectionstring")).Value = scope.ConnectionString;
                scopeNode.Attributes.Append(_configXml.CreateAttribute("dbpassword")).Value = scope.Password;
                scopeNode.Attributes.Append(_configXml.CreateAttribute("timeout")).Value = scope.Timeout.ToString();
                serversNode.AppendChild(scopeNode);
            }
            else
            {
                // scope exists - replace
                scopeNode.Attributes["server"].Value = scope.Server;
                scopeNode.Attributes["dbtype"].Value = scope.DatabaseType.ToString().ToUpper();
                scopeNode.Attributes["dbschema"].Value = scope.DatabaseSchema;
                scopeNode.Attributes["connectionstring"].Value = scope.ConnectionString;
                scopeNode.Attributes["dbpassword"].Value = scope.Password;
                // Older entries may have no timeout attribute, so it is added when missing rather
                // than assigned directly.
                XmlAttribute timeoutAttribute = scopeNode.Attributes["timeout"];
                if (timeoutAttribute == null)
                    timeoutAttribute = scopeNode.Attributes.Append(_configXml.CreateAttribute("timeout"));
                timeoutAttribute.Value = scope.Timeout.ToString();
            }
        }

        /// <summary>
        /// Deletes specified scope from configuration
        /// </summary>
        private void InternalDeleteScope(Scope scope)
        {
            // Deleting a scope that is not present does nothing.
            XmlNode node = SelectNodeByAttributeValue(string.Format("configuration/{0}/servers/add", scope.Product), "server", scope.Server);
            if (node != null)
                node.ParentNode.RemoveChild(node);
        }

        /// <summary>
        /// Refreshes the content of DOM from XML configuration file
        /// </summary>
        private void InternalRefresh()
        {
            // A new document replaces the old one, so any unsaved edits are dropped.
            _configXml = new XmlDocument();
            _configXml.XmlResolver = null;
            _configXml.Load(_configPath);
        }
        #endregion

        #region static instance and wrapper methods

        /// <summary>
        /// Static property providing access to singleton instance of ConfigReaderWriter class
        /// </summary>
        private static ConfigReaderWriter Instance
        {
            get
            {
                // Lazy creation is not synchronized; the first access throws FileNotFoundException
                // if the service config is missing, and later calls try again because _instance
                // stays null.
                if (_instance == null)
                {
                    _instance = new ConfigReaderWriter();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Reads the value for item with specified key from specified section
        /// </summary>
        /// <returns>Value or null if item wasn't found</returns>
        public static string ReadValue(string section, string key)
        {
            return Instance.InternalReadValue(section, key);
        }

        /// <summary>
        /// Writes the value for item with specified key from specified section
        /// </summary>
        public static void WriteValue(string section, string key, string value)
        {
            Instance.InternalWriteValue(section, key, value);
        }

        /// <summary>
        /// Returns list of configured scopes
        /// </summary>
        public static List<Scope> ReadScopes()
        {
            return Instance.InternalReadScopes();
        }

        /// <summary>
        /// Creates new scope definition or ovverrides existing one
        /// </summary>
        public static void WriteScope(Scope scope)
        {
            Instance.InternalWriteScope(scope);
        }

        /// <summary>
        /// Deletes specified scope definition
        /// </summary>
        public static void DeleteScope(Scope scope)
        {
            Instance.InternalDeleteScope(scope);
        }

        /// <summary>
        /// Stores changes of model in memory into the XML configuration file
        /// </summary>
        public static void SaveChanges()
        {
            Instance.InternalSaveChanges();
        }

        /// <summary>
        /// Reloads model of XML file from file (discarding all changes not stored by SaveChanges()).
        /// </summary>
        public static void Refresh()
        {
            // The path stays the one found at first access; it is not looked up again.
            Instance.InternalRefresh();
        }
        #endregion
    }
}
