/*
 * Loads an XML application configuration file, finds its log4net section, and exposes typed
 * read/write accessors over one audit appender's commandText, connectionType and
 * protectedConnectionString values and over a remoting channel port. Setters edit only the
 * in-memory XmlDocument and raise a shared dirty flag, and Save writes the file back only while
 * that flag is set. The appender management methods import, replace or delete whole appender
 * elements, keep the root's appender-ref list in step, and save at once. Sections other than
 * log4net are looked up lazily, so a missing one surfaces as an exception only when its accessor
 * is used.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Security.Cryptography;

namespace InstallationPackage.Common
{
	/// <summary>
	/// Change a log4net configuration regarding to a combination of an environment 
	/// (SQL server or Oracle) and a storage mode (DIP or IIP) and a credential.
	/// </summary>
	public class LogConfiguration
	{
		/// <summary>
		/// Thrown by every commandText parser when the text has no dot at all.
		/// </summary>
		const string ErrorInvalidCommandText =
			"Invalid configuration: the command text is not in the expected format. The expected format is \"Owner.ProcedureName\" for SQL Server or \"Owner.Package.ProcedureName\" for Oracle.";

		/// <summary>
		/// Used both to load the document and as the target of Save.
		/// </summary>
		private string _configPath;
		private XmlDocument _configXml;
		/// <summary>
		/// The configuration/log4net element; every appender lookup is relative to it.
		/// </summary>
		private XmlNode _log4netConfig;
		/// <summary>
		/// Dirty flag raised by setters and the appender methods, cleared only by a successful
		/// Save.
		/// </summary>
		private bool _configChanged;

		/// <summary>
		/// Chains with null, which the other constructor replaces with the current AppDomain's
		/// configuration file.
		/// </summary>
		public LogConfiguration()
			: this(null)
		{
		}
		/// <summary>
		/// Create a new instance of <see cref="LogConfiguration"/> using the specified
		/// path of configuration file.
		/// </summary>
		/// <exception cref="IOException"></exception>
		/// <exception cref="XmlException"></exception>
		/// <exception cref="Exception">The required settings are missing.</exception>
		public LogConfiguration(string configPath)
		{
			// Both null and "" fall back to the running application's own configuration file.
			_configPath = string.IsNullOrEmpty(configPath) ? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile : configPath;
			_configXml = new XmlDocument();
			_configXml.Load(_configPath);
			// The path is relative to the document, so the root element must be named
			// configuration.
			_log4netConfig = _configXml.SelectSingleNode("configuration/log4net");
			if (_log4netConfig == null)
			{
				throw new Exception("Invalid configuration: the log4net section is missing.");
			}
			_configChanged = false;
		}
		/// <summary>
		/// Save all changes of settings to the configuration file.
		/// </summary>
		/// <exception cref="IOException"></exception>
		public void Save()
		{
			// Save only if changed
			if (_configChanged)
			{
				_configXml.Save(_configPath);
				// Cleared only after the write succeeds, so a failed Save leaves the changes
				// pending.
				_configChanged = false;
			}
		}

		/// <summary>
		/// Lets callers see whether edits are waiting for Save.
		/// </summary>
		public bool ConfigChanged
		{
			get { return _configChanged; }
		}

		#region log4net configuration

		private XmlNode AppenderConfig
		{
			get
			{
				// Looked up again on every access, so replacements made by SetAppenderConfig are
				// seen; with several appenders of this type the first in document order wins.
				XmlNode config = _log4netConfig.SelectSingleNode("appender[@type='Brabefen.Auditing.PamAdoNetAppender']");
				if (config == null)
				{
					throw new Exception("Invalid configuration: settings for Brabefen.Auditing.PamAdoNetAppender are missing.");
				}
				return config;
			}
		}

		private XmlAttribute CommandTextAttribute
		{
			get
			{
				// An XPath ending in an attribute step yields an XmlAttribute or null, which makes
				// the cast valid.
				XmlAttribute cmdTextAttr = (XmlAttribute)AppenderConfig.SelectSingleNode("commandText/@value");
				if (cmdTextAttr == null)
				{
					throw new Exception("Invalid configuration: CommandText is not specified by the appender settings.");
				}
				return cmdTextAttr;
			}
		}

		public string TableOwner
		{
			get
			{
				// The owner is everything before the first dot, e.g. "dbo.WriteLog" gives "dbo".
				string cmdText = CommandTextAttribute.Value;
				int pos = cmdText.IndexOf('.');
				if (pos < 0)
				{
					throw new Exception(ErrorInvalidCommandText);
				}
				return cmdText.Substring(0, pos);
			}
			set
			{
				// Null and empty are both rejected, so the owner segment can never be removed.
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				XmlAttribute cmdTextAttr = this.CommandTextAttribute;
				string cmdText = cmdTextAttr.Value;
				int pos = cmdText.IndexOf('.');
				if (pos < 0)
				{
					throw new Exception(ErrorInvalidCommandText);
				}
				// Only a different owner rewrites the text: "dbo.Pkg.Proc" set to "audit" becomes
				// "audit.Pkg.Proc" and raises the dirty flag.
				if (cmdText.Substring(0, pos) != value)
				{
					cmdTextAttr.Value = value + cmdText.Substring(pos);
					_configChanged = true;
				}
			}
		}
		/// <summary>
		/// Gets or sets the package name within this database.
		/// </summary>
		/// <returns>
		/// Returns the package name.
		/// </returns>
		public string PackageName
		{
			get
			{
				string cmdText = CommandTextAttribute.Value;
				int pos = cmdText.IndexOf('.');
				if (pos < 0)
				{
					throw new Exception(ErrorInvalidCommandText);
				}
				// The search for a second dot starts just past the first, so a found pos2 is
				// always greater than zero.
				pos++;
				int pos2 = cmdText.IndexOf('.', pos);
				if (pos2 > 0)
				{
					// "own.pkg.proc" gives "pkg"; with only one dot, as in "own.proc", the result
					// is null.
					return cmdText.Substring(pos, pos2 - pos);
				}
				return null;
			}
			set
			{
				XmlAttribute cmdTextAttr = this.CommandTextAttribute;
				string cmdText = cmdTextAttr.Value;
				int pos = cmdText.IndexOf('.');
				if (pos < 0)
				{
					throw new Exception(ErrorInvalidCommandText);
				}
				// The text is split into owner, optional package and procedure; the procedure is
				// everything after the second dot, including any further dots.
				string tableOwner = cmdText.Substring(0, pos);
				int pos2 = cmdText.IndexOf('.', pos + 1);
				string procedureName = null;
				string package = null;
				if (pos2 > 0)
				{
					procedureName = cmdText.Substring(pos2 + 1);
					package = cmdText.Substring(pos + 1, pos2 - pos - 1);
				}
				else
				{
					procedureName = cmdText.Substring(pos + 1);
				}
				// A null or empty value drops the package segment, e.g. "own.pkg.proc" set to null
				// becomes "own.proc"; "own.proc" set to "pkg" becomes "own.pkg.proc".
				if (package != value)
				{
					StringBuilder cmdTextNew = new StringBuilder(32);
					cmdTextNew.Append(tableOwner);
					cmdTextNew.Append(".");
					if (!string.IsNullOrEmpty(value))
					{
						cmdTextNew.Append(value);
						cmdTextNew.Append(".");
					}
					cmdTextNew.Append(procedureName);
					cmdTextAttr.Value = cmdTextNew.ToString();
					_configChanged = true;
				}
			}
		}

		public Type ConnectionType
		{
			get
			{
				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("connectionType/@value");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: ConnectionType is not specified by the appender settings.");
				}
				// Type.GetType returns null when the stored name cannot be resolved, so callers
				// such as DbServer may receive null.
				return Type.GetType(attr.Value);
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("connectionType/@value");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: ConnectionType is not specified by the appender settings.");
				}
				// The value is stored assembly-qualified, so the comparison is made against that
				// form.
				string typeName = value.AssemblyQualifiedName;
				if (typeName != attr.Value)
				{
					attr.Value = typeName;
					_configChanged = true;
				}
			}
		}


		public string ConnectionTypeString
		{
			get
			{
				// Raw string view of the same attribute; the setter performs no type check and
				// raises the dirty flag even when the text is unchanged.
				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("connectionType/@value");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: ConnectionType is not specified by the appender settings.");
				}
				return attr.Value;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("connectionType/@value");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: ConnectionType is not specified by the appender settings.");
				}
				attr.Value = value;
				_configChanged = true;
			}
		}

		public DbServer DbServer
		{
			get
			{
				// The match is on the short type name only, so any namespace's SqlConnection or
				// OracleConnection qualifies; any other name throws.
				switch (ConnectionType.Name)
				{
					case "SqlConnection":
						return DbServer.Mssql;
					case "OracleConnection":
						return DbServer.Oracle;
				}
				throw new Exception("Invalid configuration: unsupported database connection type.");
			}
		}

		public string ConnectionString
		{
			get
			{
				// The attribute holds Base64 of DPAPI-protected UTF-8 bytes using machine scope,
				// so it can be read back only on the machine that wrote it.
				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("protectedConnectionString/@value");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: ProtectedConnectionString is not specified by the appender settings.");
				}
				if (string.IsNullOrEmpty(attr.Value))
				{
					// An empty attribute reads as null rather than failing in the Base64 decode.
					return null;
				}
				byte[] encryptedData = Convert.FromBase64String(attr.Value);
				byte[] plaintextData = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.LocalMachine);
				return Encoding.UTF8.GetString(plaintextData);
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("value");
				}
				byte[] plaintextData = Encoding.UTF8.GetBytes(value);
				// Protection always runs and the flag is always raised, with no comparison against
				// the old value.
				byte[] encryptedData = ProtectedData.Protect(plaintextData, null, DataProtectionScope.LocalMachine);
				XmlAttribute attr = (XmlAttribute)AppenderConfig.SelectSingleNode("protectedConnectionString/@value");
				attr.Value = Convert.ToBase64String(encryptedData);
				_configChanged = true;
			}
		}

		/// <summary>
		/// Builds a sibling procedure name from the current commandText, e.g. "dbo.Pkg.Write" with
		/// "Read" gives "dbo.Pkg.Read", and "dbo.Write" gives "dbo.Read".
		/// </summary>
		public string QualifyProcedureName(string procedureName)
		{
			string tableOwner = TableOwner;
			string package = PackageName;
			if (package != null)
			{
				return string.Concat(tableOwner, ".", package, ".", procedureName);
			}
			return string.Concat(tableOwner, ".", procedureName);
		}
		#endregion

		#region Remoting configuration

		private XmlAttribute ChannelRefAttribute
		{
			get
			{
				// Reads the ref of the first channel under the remoting application named PamLog.
				XmlAttribute attr = (XmlAttribute)_configXml.SelectSingleNode("configuration/system.runtime.remoting/application[@name='PamLog']/channels/channel/@ref");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: channel ref is not specified in the remoting settings.");
				}
				return attr;
			}
		}

		private XmlAttribute ChannelPortAttribute
		{
			get
			{
				// The port comes from the application named PamAuditing, not the PamLog one used
				// for the channel ref.
				XmlAttribute attr = (XmlAttribute)_configXml.SelectSingleNode("configuration/system.runtime.remoting/application[@name='PamAuditing']/channels/channel/@port");
				if (attr == null)
				{
					throw new Exception("Invalid configuration: channel port is not specified in the remoting settings.");
				}
				return attr;
			}
		}

		public int CommunicationPort
		{
			get
			{
				// int.Parse throws when the attribute is not a plain integer.
				return int.Parse(ChannelPortAttribute.Value);
			}
			set
			{
				// Accepts 0 through 65535.
				if (value < 0 || value > 0xFFFF)
				{
					throw new ArgumentOutOfRangeException("value", "The specified value is not a valid port number.");
				}
				XmlAttribute attr = ChannelPortAttribute;
				string newValue = value.ToString();
				// Compares decimal text, so a stored "080" is rewritten as "80" even though the
				// number is equal.
				if (string.Compare(newValue, attr.Value, StringComparison.OrdinalIgnoreCase) != 0)
				{
					attr.Value = newValue;
					_configChanged = true;
				}
			}
		}
		#endregion

		#region Appender Management

		public XmlNodeList GetAppenders()
		{
			// Returns every appender element in the log4net section, not only the audit appender.
			return _log4netConfig.SelectNodes("appender");
		}

		public void SetAppenderConfig(XmlNode config)
		{

			// A node that already belongs to this document is treated as edited in place, and only
			// the flag and Save below apply to it.
			if (config.OwnerDocument != _configXml)
			{
				string name = config.Attributes["name"].Value;
				XmlNode newNode = _configXml.ImportNode(config, true);
				// Matching is by the name attribute, so a node without one throws before any
				// change is made.
				XmlNode oldNode = _log4netConfig.SelectSingleNode("appender[@name='" + name + "']");
				if (oldNode != null)
				{
					_log4netConfig.ReplaceChild(newNode, oldNode);
				}
				else
				{
					oldNode = _log4netConfig.SelectSingleNode("appender[last()]");
					// With no appender present, InsertAfter with a null reference places the new
					// node first in the section.
					_log4netConfig.InsertAfter(newNode, oldNode);
				}
				// A log4net section without a root element makes the next lookup fail.
				XmlNode root = _log4netConfig.SelectSingleNode("root");
				if (root.SelectSingleNode("appender-ref[@ref='" + name + "']") == null)
				{
					oldNode = root.OwnerDocument.CreateElement("appender-ref");
					XmlAttribute attr = root.OwnerDocument.CreateAttribute("ref");
					attr.Value = name;
					oldNode.Attributes.Append(attr);
					root.AppendChild(oldNode);
				}
			}
			// Runs on both paths, so every call writes the file.
			_configChanged = true;
			this.Save();
		}

		public void DeleteAppender(XmlNode config)
		{
			// Nodes from another document are ignored and nothing is saved.
			if (config.OwnerDocument == _configXml)
			{
				XmlNode refNode = _log4netConfig.SelectSingleNode(string.Format("root/appender-ref[@ref='{0}']", config.Attributes["name"].Value));
				if (refNode != null)
				{
					// The root reference is removed first, so no appender-ref is left pointing at
					// a deleted appender.
					refNode.ParentNode.RemoveChild(refNode);
				}
				// Throws if the node is not a direct child of the log4net section.
				_log4netConfig.RemoveChild(config);
				_configChanged = true;
				this.Save();
			}
		}
		#endregion
	}
}
