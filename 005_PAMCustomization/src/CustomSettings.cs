/*
 * Reads branding texts, feature flags and About-box layout values from an XML resource embedded in
 * the assembly, and exposes them through read-only properties on one shared instance. The Instance
 * getter creates the object and calls LoadValues before storing it. LoadValues loads the resource,
 * reads general settings from add elements with key and value attributes through ReadSetting, then
 * reads text elements under Texts through ReadTextation. Each of these three phases has its own
 * try block: a failure is traced and ends loading, so fields read before the failing line keep
 * their new values and later ones keep their defaults (null, false, zero, or -1 for the About
 * coordinates).
 */
using System;
using System.Xml;
using System.Reflection;
using System.Diagnostics;

namespace PAM.Customization
{
    /// <summary>
    /// LoadValues casts the integer from the BaseProduct setting without a range check, so a value
    /// such as 2 gives an enum value that matches neither member.
    /// </summary>
    public enum BaseProduct { PAM4Exchange, PAM4Files }

    [Serializable()]
    public class CustomSettings
    {
        #region Instance

        /// <summary>
        /// Stays null until the first Instance read and is never reset afterwards, so the values
        /// are read from the resource once per process unless LoadValues is called again.
        /// </summary>
        private static CustomSettings _instance;

        /// <summary>
        /// The null check and creation are not locked, so two threads on first access can each
        /// build and load an instance; the last assignment wins. An instance is stored only once
        /// loaded, so no thread is handed one still loading.
        /// </summary>
        public static CustomSettings Instance
        {
            get
            {
                if (_instance == null)
                {
                    CustomSettings instance = new CustomSettings();
                    // LoadValues traces and returns on failure instead of throwing, so an instance
                    // is still stored when the resource is missing or invalid, with its fields
                    // left at their defaults.
                    instance.LoadValues();
                    _instance = instance;
                }

                return _instance;
            }
        }
        
        #endregion

         #region Properties

        /// <summary>Gets the base product</summary>
        public BaseProduct BaseProductType { get { return this.baseProductType; }}
        /// <summary>
        /// ReadTextation returns an empty string for a missing or empty element, so an absent
        /// Search_Name or HSM_Name makes these false. They are also false when the text phase
        /// stopped before reaching those elements.
        /// </summary>
        public bool IsSearch { get { return !String.IsNullOrEmpty(this.searchName); }}
        public bool IsHSM { get { return !String.IsNullOrEmpty(this.hsmName); }}
        /// <summary>
        /// A missing key makes ReadSetting return null, and Convert.ToBoolean of a null string
        /// gives false. A value such as "1" or "yes" throws instead and stops the settings phase.
        /// </summary>
        public bool FileSystemSupport { get { return this.fileSystemSupport; }}

        /// <summary>Gets if SP2007/MOSS is supported</summary>
        public bool SPPSupport { get { return this.sppSupport; }}

        /// <summary>
        /// Parsed with Convert.ToInt16, so a value outside -32768..32767 throws and stops the
        /// settings phase. A missing key gives 0.
        /// </summary>
        public int FilterType { get { return this.filterType; } }

        /// <summary>
        /// All four restriction flags parse "true" or "false" regardless of case; a missing key
        /// gives false.
        /// </summary>
        public bool RestrictionsGlobal{ get { return this.restrictionsGlobal; } }
        public bool ProcessRestrictions { get { return this.processRestrictions; } }
        public bool FolderRestrictions { get { return this.folderRestrictions; } }
        public bool FileTypeRestrictions { get { return this.fileTypeRestrictions; } }

        /// <summary>
        /// Both flags are read in the settings phase, after the restriction flags, so an earlier
        /// failing conversion leaves them false.
        /// </summary>
        public bool StorageTabEnabled { get { return this.storageTabEnabled; } }
        public bool ReplaceFilesWithShortcutsAfter { get { return this.replaceFilesWithShortcutsAfter; } }

        /// <summary> App product name </summary>
        public string ProductName { get { return this.productName; }}

        /// <summary> App middle product name </summary>
        public string ProductNameMiddle { get { return this.productNameMiddle; }}

        /// <summary>App short product name</summary>
        public string ProductNameShort { get { return this.productNameShort; }}

        /// <summary>Second product name</summary>
        public string Product2Name { get { return this.product2Name; }}
        /// <summary>
        /// Comes straight from the Product2_Name_Middle text element, the same way as Product2Name.
        /// </summary>
        public string Product2NameMiddle { get { return this.product2NameMiddle; }}

        /// <summary> App HSM modules name </summary>
        public string HSMName { get { return this.hsmName; }}

        /// <summary> App Search module name </summary>
        public string SearchName { get { return this.searchName; }}

        /// <summary> Start menu short name </summary>
        public string StartMenuName { get { return this.startMenuName; } }

        /// <summary> Main Header texation </summary>
        public string MainHeader { get { return this.mainHeader; } }

        /// <summary> Archive/Service header (1st icon) </summary>
        public string ArchiveHeader1 { get { return this.archiveHeader1; } }

        /// <summary> Scheduler header (1st icon) </summary>
        public string SchedulerHeader1 { get { return this.schedulerHeader1; } }
        
        /// <summary>Manager process name</summary>
        public string ManagerName { get { return this.managerName; } }

        /// <summary> MSI Setup prefix </summary>
        public string SetupPrefix { get { return this.setupPrefix; }}

        /// <summary>
        /// Set in the text phase, so AddinName and SetupPrefixAddin stay null if any earlier read
        /// in that phase throws.
        /// </summary>
        public string AddinName { get { return this.addinName; } }

        public string SetupPrefixAddin { get { return this.setupPrefixAddin; } }

        public string PstImporterName { get { return this.pstImporterName; } }

        public string PstGathererName { get { return this.pstGathererName; } }

        public string SetupPrefixGatherer { get { return this.setupPrefixGatherer; } }

        /// <summary>
        /// Read from the Default_Dir element. ReadTextation ignores its AttributeName argument, so
        /// the "Setup_Prefix" passed with it has no effect.
        /// </summary>
        public string DefaultInstallPath { get { return this.defaultInstallPath; } }

        /// <summary>
        /// False when About_Show_Version is empty or missing. Any value other than true or false
        /// throws and stops the rest of the text phase.
        /// </summary>
        public bool AboutShowVersion { get { return this.aboutShowVersion; } }

        /// <summary>
        /// Returned as the raw element text; nothing here parses it into a color.
        /// </summary>
        public string AboutRGB { get { return this.aboutRGB; } }

        public string AboutOfficeAddress1 { get { return this.aboutOfficeAddress1; }  }

        public string AboutOfficeAddress2 { get { return this.aboutOfficeAddress2; }  }

        public string AboutOfficeAddress3 { get { return this.aboutOfficeAddress3; }  }

        public string AboutOfficeAddress4 { get { return this.aboutOfficeAddress4; }  }

        /// <summary>
        /// These six coordinates default to -1. Once the text phase reaches them, int.TryParse
        /// writes 0 for an empty or non-numeric element, so -1 remains only when that phase never
        /// ran. For example, &lt;About_Version_X/&gt; gives 0, and "120" gives 120.
        /// </summary>
        public int AboutOfficeAddressX { get { return this.aboutOfficeAddressX; }  }

        public int AboutOfficeAddressY { get { return this.aboutOfficeAddressY; }  }

        public int AboutVersionX { get { return this.aboutVersionX; }  }

        public int AboutVersionY { get { return this.aboutVersionY; }  }

        public int AboutCopyrightX { get { return this.aboutCopyrightX; }  }

        public int AboutCopyrightY { get { return this.aboutCopyrightY; }  }

        /// <summary>
        /// Falls back to the RegisterURL setting when the About_URL text is empty.
        /// </summary>
        public string AboutURL { get { return this.aboutURL; } }

        public string AboutCopyright { get { return this.aboutCopyright; } }

        /// <summary>
        /// The notification texts are returned exactly as stored in the resource, with no
        /// formatting or substitution.
        /// </summary>
        public string NotificationFrom { get { return this.notificationFrom; } }

        public string NotificationSubject { get { return this.notificationSubject; } }

        public string NotificationBody1 { get { return this.notificationBody1; } }

        public string NotificationBody2 { get { return this.notificationBody2; } }

        // license strings
        public string LicenseURL { get { return "https://license.vendor.example/license/licenseservice.asmx"; } }
        public string LicenseUserName { get { return "pamuser"; } }
        public string LicenseUserPass { get { return "<license-service-password>"; } }
        public string LicenseOfflineActivationURL { get { return "http://www.vendor.example/OfflineActivation"; } }
        /// <summary>
        /// Read from the LicenseKeyPrefix setting; null when the key is missing.
        /// </summary>
        public string LicenseKeyPrefix { get { return this.licenseKeyPrefix; } }

        // Full TextName
        public string FullTextName { get { return this.fullTextName; } }

        #endregion

        #region Loading methods

        ///<summary>Loads values from the embedded resource</summary>
        public void LoadValues()
        {
            // Must run before any property is useful. Calling it again overwrites the fields phase
            // by phase, with the same early-exit rules.
            XmlDocument xDoc = new XmlDocument();
            try
            {
                // load and check resources file
                string embeddedName = Assembly.GetExecutingAssembly().GetName().Name + ".CustomSettings.xml";
                using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedName))
                {
                    xDoc.Load(stream);
                }
            }
            catch  
            {
                // Returns before any field is assigned, so every property keeps its default.
                Trace.WriteLine("Customization error >> Unable to load embedded resource 'CustomSettings.xml'.");
                return;
            }

            // load general settings
            XmlNode Settings = xDoc.SelectSingleNode("//Settings");
            try
            {
                // The conversions run in this order. The first one that throws skips the rest, and
                // because of the return in the catch it also skips the whole text phase.
                this.baseProductType = (BaseProduct)Convert.ToInt32(ReadSetting(Settings, "BaseProduct", "BaseProduct"));
                this.fileSystemSupport = Convert.ToBoolean(ReadSetting(Settings, "FileSystemSupport", "FileSystemSupport"));
                this.sppSupport = Convert.ToBoolean(ReadSetting(Settings, "SPPSupport", "SPPSupport"));
                this.filterType = Convert.ToInt16(ReadSetting(Settings, "FilterType", "FilterType"));

                this.restrictionsGlobal = Convert.ToBoolean(ReadSetting(Settings, "RestrictionsGlobal", "RestrictionsGlobal"));
                this.processRestrictions = Convert.ToBoolean(ReadSetting(Settings, "ProcessRestrictions", "ProcessRestrictions"));
                this.folderRestrictions = Convert.ToBoolean(ReadSetting(Settings, "FolderRestrictions", "FolderRestrictions"));
                this.fileTypeRestrictions = Convert.ToBoolean(ReadSetting(Settings, "FileTypeRestrictions", "FileTypeRestrictions"));

                this.storageTabEnabled = Convert.ToBoolean(ReadSetting(Settings, "StorageTabEnabled", "StorageTabEnabled"));
                this.replaceFilesWithShortcutsAfter = Convert.ToBoolean(ReadSetting(Settings, "ReplaceFilesWithShortcutsAfter", "ReplaceFilesWithShortcutsAfter"));

                // Reads the LicenseURL setting into its own field; a missing key stores null.
                this.licenseURL = ReadSetting(Settings, "LicenseURL", "LicenseURL");
                this.licenseKeyPrefix = ReadSetting(Settings, "LicenseKeyPrefix", "LicenseKeyPrefix");
            }
            catch 
            {
                Trace.WriteLine("Customization error >> Embedded resource 'CustomSettings.xml' is not valid.");
                return;
            }

            // load texts
            try
            {
                // Each call passes an XPath starting with //Texts//, so a matching element at any
                // depth under any Texts element is used; the first one in document order wins.
                this.productName = ReadTextation(xDoc, "Product_Name", "//Texts//Product_Name");
                this.productNameMiddle = ReadTextation(xDoc, "Product_Name_Middle", "//Texts//Product_Name_Middle");
                this.productNameShort = ReadTextation(xDoc, "Product_Name_Short", "//Texts//Product_Name_Short");
                this.product2Name = ReadTextation(xDoc, "Product2_Name", "//Texts//Product2_Name");
                this.product2NameMiddle = ReadTextation(xDoc, "Product2_Name_Middle", "//Texts//Product2_Name_Middle");
                this.hsmName = ReadTextation(xDoc, "HSM_Name", "//Texts//HSM_Name");
                this.searchName = ReadTextation(xDoc, "Search_Name", "//Texts//Search_Name");
                this.startMenuName = ReadTextation(xDoc, "Start_Menu_Name", "//Texts//Start_Menu_Name");
                this.mainHeader = ReadTextation(xDoc, "Main_Header", "//Texts//Main_Header");

                this.managerName = ReadTextation(xDoc, "Manager_Name", "//Texts//Manager_Name");
                this.setupPrefix = ReadTextation(xDoc, "Setup_Prefix", "//Texts//Setup_Prefix");
                // The path //Texts//Default_Dir decides the value; the name passed with it is not
                // used.
                this.defaultInstallPath = ReadTextation(xDoc, "Setup_Prefix", "//Texts//Default_Dir");

                this.fullTextName = ReadTextation(xDoc, "FullTextName", "//Texts//FullTextName");

                this.setupPrefixGatherer = ReadTextation(xDoc, "Setup_Prefix_Gatherer", "//Texts//Setup_Prefix_Gatherer");
                this.pstGathererName = ReadTextation(xDoc, "PstGatherer_Name", "//Texts//PstGatherer_Name");

                this.pstImporterName = ReadTextation(xDoc, "PstImporter_Name", "//Texts//PstImporter_Name");

                this.setupPrefixAddin = ReadTextation(xDoc, "Setup_Prefix_Addin", "//Texts//Setup_Prefix_Addin");
                this.addinName = ReadTextation(xDoc, "Addin_Name", "//Texts//Addin_Name");

                string aboutShowVersionStr = ReadTextation(xDoc, "About_Show_Version", "//Texts//About_Show_Version");
                // Guarding the empty case keeps an absent element from throwing. A value like
                // "yes" still throws FormatException here.
                this.aboutShowVersion = !String.IsNullOrEmpty(aboutShowVersionStr) ? Convert.ToBoolean(aboutShowVersionStr) : false;

                this.aboutRGB = ReadTextation(xDoc, "About_Label_RGB", "//Texts//About_Label_RGB");
                this.aboutOfficeAddress1 = ReadTextation(xDoc, "About_Office_Address_1", "//Texts//About_Office_Address_1");
                this.aboutOfficeAddress2 = ReadTextation(xDoc, "About_Office_Address_2", "//Texts//About_Office_Address_2");
                this.aboutOfficeAddress3 = ReadTextation(xDoc, "About_Office_Address_3", "//Texts//About_Office_Address_3");
                this.aboutOfficeAddress4 = ReadTextation(xDoc, "About_Office_Address_4", "//Texts//About_Office_Address_4");
                // The return value of TryParse is discarded. The out field receives the parsed
                // number or 0, replacing the -1 default in either case.
                int.TryParse(ReadTextation(xDoc, "About_Office_Address_X", "//Texts//About_Office_Address_X"), out this.aboutOfficeAddressX);
                int.TryParse(ReadTextation(xDoc, "About_Office_Address_Y", "//Texts//About_Office_Address_Y"), out this.aboutOfficeAddressY);
                int.TryParse(ReadTextation(xDoc, "About_Version_X", "//Texts//About_Version_X"), out this.aboutVersionX);
                int.TryParse(ReadTextation(xDoc, "About_Version_Y", "//Texts//About_Version_Y"), out this.aboutVersionY);
                int.TryParse(ReadTextation(xDoc, "About_Copyright_X", "//Texts//About_Copyright_X"), out this.aboutCopyrightX);
                int.TryParse(ReadTextation(xDoc, "About_Copyright_Y", "//Texts//About_Copyright_Y"), out this.aboutCopyrightY);

                this.aboutURL = ReadTextation(xDoc, "About_URL", "//Texts//About_URL");
                // ReadTextation returns an empty string for a missing element and null when it
                // fails, and IsNullOrEmpty covers both before the fallback.
                if (String.IsNullOrEmpty(this.aboutURL))
                {
                    // Settings is the node found above, or null when no Settings element exists;
                    // in that case this also yields null.
                    this.aboutURL = ReadSetting(Settings, "RegisterURL", "RegisterURL");
                }

                this.aboutCopyright = ReadTextation(xDoc, "About_Copyright", "//Texts//About_Copyright");

                this.archiveHeader1 = ReadTextation(xDoc, "Archive_Header1", "//Texts//Archive_Header1");
                this.schedulerHeader1 = ReadTextation(xDoc, "Scheduler_Header1", "//Texts//Scheduler_Header1");

                this.notificationFrom = ReadTextation(xDoc, "Notification_From", "//Texts//Notification_From");
                this.notificationSubject = ReadTextation(xDoc, "Notification_Subject", "//Texts//Notification_Subject"); 
                this.notificationBody1 = ReadTextation(xDoc, "Notification_Body1", "//Texts//Notification_Body1"); 
                this.notificationBody2 = ReadTextation(xDoc, "Notification_Body2", "//Texts//Notification_Body2");  
            }
            catch(Exception exc)
            {
                // Unlike the earlier catches, this one also traces the exception, so the failing
                // element can be found from its type and stack. No return is needed because this
                // is the last phase.
                Trace.WriteLine("Customization error >> Embedded resource 'CustomSettings.xml' is not valid.\n " + exc.ToString());
            }
        }

        public string ReadSetting(XmlNode Settings, string AttributeName, string Node)
        {
            try
            {
                XmlNode crNode = Settings.SelectSingleNode("//add[@key=\"" + Node + "\"]/@value");
                return crNode.Value;
            }
            catch 
            { 
                return null; 
            }
        }

        /// <summary>
        /// Returns the value of the element's first child node. That is the text of a CDATA section
        /// or a text node; for example, &lt;X&gt;&lt;![CDATA[A &amp; B]]&gt;&lt;/X&gt; gives "A
        /// &amp; B". It returns an empty string when the element is missing or has no children.
        /// When the first child is an element or comment, only that node's Value is taken, so text
        /// after it is never read. An exception, such as an invalid XPath, returns null.
        /// </summary>
        public string ReadTextation(XmlDocument xDoc, string AttributeName, string Node)
        {
            string Value = "";
            try
            {
                XmlNode crNode = xDoc.SelectSingleNode(Node);
                // The null and Count checks make a missing or self-closing element fall through to
                // the empty-string default instead of throwing.
                if (crNode != null && crNode.ChildNodes.Count > 0 && crNode.ChildNodes[0] != null)
                {
                    if (crNode.ChildNodes[0] is System.Xml.XmlCDataSection)
                    {
                        System.Xml.XmlCDataSection cData = (System.Xml.XmlCDataSection)crNode.ChildNodes[0];
                        Value = cData.Value;
                    }
                    else
                    {
                        Value = crNode.ChildNodes[0].Value;

                    }
                }
                return Value;
            }
            catch
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// These fields are assigned only by LoadValues; the properties above just return them.
        /// </summary>
        private BaseProduct baseProductType;
        private bool fileSystemSupport;
        private bool sppSupport;
        private int filterType;
        private bool restrictionsGlobal;
        private bool processRestrictions;
        private bool folderRestrictions;
        private bool fileTypeRestrictions;
        private bool storageTabEnabled;
        private bool replaceFilesWithShortcutsAfter;
        private string productName;
        private string productNameMiddle;
        private string productNameShort;
        private string product2Name;
        private string product2NameMiddle;
        private string hsmName;
        private string searchName;
        private string setupPrefix;
        private string pstImporterName;
        private string pstGathererName;
        private string setupPrefixGatherer;
        private string addinName;
        private string setupPrefixAddin;
        private string defaultInstallPath;
        private string startMenuName;
        private string mainHeader;
        private string archiveHeader1;
        private string schedulerHeader1;
        private string managerName;
        private bool aboutShowVersion;
        private string aboutRGB;
        private string aboutOfficeAddress1;
        private string aboutOfficeAddress2;
        private string aboutOfficeAddress3;
        private string aboutOfficeAddress4;
        /// <summary>
        /// The -1 initializers hold only until the text phase reaches the matching TryParse, which
        /// always overwrites them.
        /// </summary>
        private int aboutOfficeAddressX = -1;
        private int aboutOfficeAddressY = -1;
        private int aboutVersionX = -1;
        private int aboutVersionY = -1;
        private int aboutCopyrightX = -1;
        private int aboutCopyrightY = -1;
        private string aboutURL;
        private string aboutCopyright;
        private string notificationFrom;
        private string notificationSubject;
        private string notificationBody1;
        private string notificationBody2;

        /// <summary>
        /// Assigned from the LicenseURL setting during the settings phase.
        /// </summary>
        private string licenseURL;
        private string licenseKeyPrefix;

        // Full TextName
        private string fullTextName;
    }
}
