/*
 * Builds the installer's main window: a left strip of navigation labels and a right container that
 * shows one page control at a time. Before the window appears, the constructor scans fixed
 * subfolders of the startup directory for setup files. It reads product data from each file's
 * version resource or, for .msi files, from its property table. It also reads the installation
 * info file to learn which products are already installed and which database type they use.
 * Clicking a label calls SetNavigation, which disposes the current page and builds the chosen one,
 * handing the installation page the collected dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SYBEMEX.Installer;
using System.IO;
using InstallationPackage.Properties;
using System.Diagnostics;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller.Linq;
using Microsoft.Deployment.WindowsInstaller.Linq.Entities;
using Microsoft.Deployment.WindowsInstaller;
using InstallationPackage.Common.Wizard;
using InstallationPackage.Common;


namespace InstallationPackage
{
    /// <summary> Description of MainPage. </summary>
    public class MainPage : System.Windows.Forms.Form
    {
        #region Variables

        /// <summary>
        /// Left strip holding the navigation labels and the logo; the constructor sets its
        /// background again after the designer setup.
        /// </summary>
        private Panel panelNavigation;
        /// <summary>
        /// Holds at most one page control at a time: SetNavigation disposes the current page, which
        /// removes it from this panel, before it adds the next one.
        /// </summary>
        private Panel panelContainer;
        
        /// <summary>
        /// The five clickable labels share navigationLabelClick, and SetNavigation tells them apart
        /// only by their Name strings, so renaming one in the designer must be matched in its
        /// switch.
        /// </summary>
        private NavigationLabel labelPlanning;
        private NavigationLabel labelTools;
        private NavigationLabel labelInstallation;
        private NavigationLabel labelSetup;
        private PictureBox pictureBoxX;
        private NavigationLabel labelWelcome;
        /// <summary>
        /// Spacer at the top of the strip; it has no click handler, so it never becomes active.
        /// </summary>
        private NavigationLabel labelEmpty;

        /// <summary>
        /// Filled from _filePath by CollectInstalledComponentsInSystem and handed to the
        /// installation page; it stays null if reading the file throws.
        /// </summary>
        private InstallationInfo _installationInfo;
        /// <summary>
        /// Settings file in the Resources folder next to the executable; it is passed to the
        /// conversion step and then deserialized.
        /// </summary>
        private string _filePath = Application.StartupPath + "\\Resources\\installinfo.xml";
        
        /// <summary>
        /// Name of the label whose page is shown; it is null until the first SetNavigation call, so
        /// the Load handler always builds a page.
        /// </summary>
        private string ActiveNavigation;
        /// <summary>
        /// Information about setup components
        /// </summary>
        private Dictionary<wizardProducts, ComponentInformation> setupComponents = new Dictionary<wizardProducts,ComponentInformation>();
        /// <summary>
        /// Informationf about the Additional setup components, those are not determind in the wizardProducts enum
        /// </summary>
        private Dictionary<String, ComponentInformation> setupAdditionalComponents = new Dictionary<string, ComponentInformation>();
        /// <summary>
        /// Information about already installed components of the products
        /// </summary>
        private Dictionary<wizardProducts, ComponentInformation> installedComponents = new Dictionary<wizardProducts, ComponentInformation>();
        /// <summary>
        /// Information about database server that will be used
        /// </summary>
        public DatabaseInfo databaseInformationForComponents = new DatabaseInfo();

        /// <summary>
        /// Designer container; InitializeComponent never assigns it, so it stays null and Dispose
        /// skips it.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// if true the wizard will be in silent mode, during the first step no message will be displayed
        /// </summary>
        private bool _isSilentMode = File.Exists(@"C:\TestSilent.txt");

        /// <summary>
        /// if true the wizard will be closed without confirmation
        /// </summary>
        public bool _closeConfirmation = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of Main page
        /// </summary>
        public MainPage()
        {
            Trace.WriteLine("Load wizard components");
            try
            {
                // Must run first because it creates pictureBoxX, panelNavigation and the labels
                // that the next lines restyle.
                InitializeComponent();
                // Set the Form icon (which will appear in the taskbar and top left corner):
                this.Icon = System.Drawing.Icon.FromHandle(Resources.favicon.GetHicon());

                pictureBoxX.Image = Resources.Brabefen_Logo2011_White_195x51;
                panelNavigation.BackColor = ColorTranslator.FromHtml("#006AB6");
                Text = Resources.InstallerNameBrabefen;
                 

                // The order matters: installed components are read before the setup folders are
                // scanned, and _installationInfo is only set once
                // CollectInstalledComponentsInSystem succeeds, so the installation page receives
                // null if that step failed. A failure in the additional setups is only traced, so
                // the two steps after it still run.
                try
                {
                    CollectAdditionalSetupComponents();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
                CollectInstalledComponentsInSystem();
                CollectSetupComponent();
            }
            catch (Exception ex)
            {
                // An exception from the designer setup, the installed-components step or the setup
                // scan lands here and is only traced, so the form still opens, possibly with empty
                // dictionaries.
                Trace.WriteLine(ex);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Collect information about additional setup components
        /// </summary>
        private void CollectAdditionalSetupComponents()
        {
            // Folders relative to the startup directory. Missing folders are skipped, and every
            // file directly inside one is treated as a candidate setup, because GetFiles does not
            // search subfolders.
            string[] directoriesWithAdditionalComponents = new string[]{@"Exchange\Addin", @"Exchange\PSTGatherer", @"MAPI", 
                                                            @"Others", @"SMTP setup", @"64bit Extension", @"Universal Access"};

            foreach (String directory in directoriesWithAdditionalComponents)
            {
                string additionalSetupDirectory = String.Format(@"{0}\{1}", Application.StartupPath, directory);
                if (!Directory.Exists(additionalSetupDirectory))
                {
                    continue;
                }
                String[] setupFiles = Directory.GetFiles(additionalSetupDirectory);
                foreach (String setupFile in setupFiles)
                {
                    // The Win32 version resource is read first; when it lacks any of the three
                    // strings tested below, the MSI property table is tried instead.
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(@setupFile);
                    FileVersionSetupInformation setupInformation = new FileVersionSetupInformation()
                    {
                        CompanyName = fvi.CompanyName,
                        FileName = setupFile,
                        ProductDescription = fvi.FileDescription,
                        ProductName = fvi.ProductName,
                        ProductVersion = fvi.ProductVersion
                    };

                    if (setupInformation.CompanyName == null || setupInformation.ProductDescription == null || setupInformation.ProductName == null)
                    {
                        CollectMSISetupInformation(setupFile, ref setupInformation);
                        // Still incomplete after the MSI attempt (not an .msi, unreadable, or
                        // missing properties), so the file is ignored.
                        if (setupInformation.CompanyName == null || setupInformation.ProductDescription == null || setupInformation.ProductName == null)
                        {
                            continue;
                        }
                    }

                    // Entries are keyed by product name, so the first file found with a given name
                    // wins, in folder order and then GetFiles order. Every entry is created with
                    // wizardProducts.ExchangeEdition as its product type.
                    if (!setupAdditionalComponents.ContainsKey(setupInformation.ProductName))
                    {
                        setupAdditionalComponents.Add(setupInformation.ProductName, ReadComponentInformationFromFile(setupInformation, wizardProducts.ExchangeEdition));
                    }
                }
            }
        }

        /// <summary>
        /// Populates the setup file version information if the setup is an MSI file instead of an EXE file
        /// </summary>
        /// <param name="file"></param>
        /// <param name="fvi"></param>
        private void CollectMSISetupInformation(string file, ref FileVersionSetupInformation fvi)
        {
            FileInfo fileInfo = new FileInfo(file);
            // The comparison is case-sensitive, so a file ending in .MSI returns unchanged and the
            // caller drops it if fields are still null.
            if(fileInfo.Extension != ".msi")
            {
                return;
            }
            try
            {
                // Opens the package read-only and walks the Property table. Only the four
                // properties below are copied, overwriting the values from the version resource,
                // and any of them absent from the table keeps its earlier value.
                using (QDatabase db = new QDatabase(file, DatabaseOpenMode.ReadOnly))
                {
                    foreach (Property_ p in from p in db.Properties select p)
                    {
                        switch(p.Property)
                        {
                            case "ProductName":
                                fvi.ProductName = p.Value;
                                break;
                            case "ProductVersion":
                                fvi.ProductVersion = p.Value;
                                break;
                            // ARPCOMMENTS supplies the description that AddProductIntoTheList
                            // later searches for product keywords.
                            case "ARPCOMMENTS":
                                fvi.ProductDescription = p.Value;
                                break;
                            case "Manufacturer":
                                fvi.CompanyName = p.Value;
                                break;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Errors opening or reading the package are traced and swallowed; the fields stay
                // as they were, so the caller's null check decides whether the file is skipped.
                Tools.TraceOutput("CollectMSISetupInformation", e.Message, e);
            }
        }

        /// <summary>
        /// Collect wizardProducts setup informations
        /// </summary>
        private void CollectSetupComponent()
        {
            // Main product folders; the same version-resource test with MSI fallback as in
            // CollectAdditionalSetupComponents decides which files qualify.
            string[] directoriesWithComponents = new string[]{@"HSM", "Files", "Exchange","Extension", "Fulltext",
                                                            "IMAP","SMTP", "ArchiveWeb"};

            foreach (String directory in directoriesWithComponents )
            {
                string setupDirectory = String.Format(@"{0}\{1}", Application.StartupPath, directory);
                if (!Directory.Exists(setupDirectory))
                {
                    continue;
                }
                String[] setupFiles = Directory.GetFiles(setupDirectory);
                foreach (String setupFile in setupFiles)
                {
                    // Any path containing this exact, case-sensitive name is never treated as a
                    // setup.
                    if (setupFile.Contains("Archive Web.exe"))
                    {
                        continue;
                    }
                    FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(@setupFile);
                    FileVersionSetupInformation setupInformation = new FileVersionSetupInformation()
                    {
                        CompanyName = fvi.CompanyName,
                        FileName = setupFile,
                        ProductDescription = fvi.FileDescription,
                        ProductName = fvi.ProductName,
                        ProductVersion = fvi.ProductVersion
                    };
                    if (setupInformation.CompanyName == null || setupInformation.ProductDescription == null || setupInformation.ProductName == null)
                    {
                        CollectMSISetupInformation(setupFile, ref setupInformation);
                        if (setupInformation.CompanyName == null || setupInformation.ProductDescription == null || setupInformation.ProductName == null)
                        {
                            continue;
                        }
                    }
                    Tools.TraceOutput("CollectSetupComponent", setupInformation.ProductName, setupInformation.CompanyName);
                    // CompanyName cannot be null here because of the checks above. Files whose
                    // lowercased company matches none of these four names are traced but never
                    // added.
                    switch (setupInformation.CompanyName.ToLower())
                    {
                        case "brabefen":
                        case "brabefen software":
                        case "brabefen international gmbh":
                        case "brabefen international gmbh.":
                            // Each file is tested against every keyword, so one file can register
                            // several products. For example, a description "HSM and SMTP setup"
                            // lowercases to contain both "hsm" and "smtp" and fills both entries
                            // if they are still empty.
                            AddProductIntoTheList(setupInformation, wizardProducts.FilesEdition, "files edition");
                            AddProductIntoTheList(setupInformation, wizardProducts.ExchangeExtensionEdition, "64bit extensions");
                            AddProductIntoTheList(setupInformation, wizardProducts.ExchangeEdition, "exchange");
                            AddProductIntoTheList(setupInformation, wizardProducts.ArchiveWeb, "archiveweb");
                            AddProductIntoTheList(setupInformation, wizardProducts.Search, "search");
                            AddProductIntoTheList(setupInformation, wizardProducts.IMAP, "universal access");
                            AddProductIntoTheList(setupInformation, wizardProducts.HSM, "hsm");
                            AddProductIntoTheList(setupInformation, wizardProducts.SMTP, "smtp");
                            break;
                    }
                }
            }   
        }

        /// <summary>
        /// Adds a new product the the list of products that setup is depend on
        /// </summary>
        /// <param name="fvi"></param>
        /// <param name="product"></param>
        /// <param name="Reference"></param>
        private void AddProductIntoTheList(FileVersionSetupInformation fvi, wizardProducts product, string Reference)
        {
            FileInfo fileInfo = new FileInfo(fvi.FileName);
            // Description and file name are both lowercased before matching the lowercase keyword,
            // so the test ignores case. Only the file name is searched, not the folder path.
            // ProductDescription is non-null because callers drop files without one.
            if (fvi.ProductDescription.ToLower().Contains(Reference) || fileInfo.Name.ToLower().Contains(Reference))
            {
                // Once a product has an entry, later matching files are ignored, so the first file
                // in folder and GetFiles order wins.
                if (!setupComponents.ContainsKey(product))
                {
                    setupComponents.Add(product, ReadComponentInformationFromFile(fvi, product));
                }
            }
        }

        /// <summary>
        /// Returns a newly created ComponentInformation class that is populated according to the given setup information and  product type
        /// </summary>
        /// <param name="fvi">Setup information</param>
        /// <param name="product">Type of product</param>
        /// <returns></returns>
        private ComponentInformation ReadComponentInformationFromFile(FileVersionSetupInformation fvi, wizardProducts product)
        {
            // Copies name, version, description and path from the collected file data; nothing is
            // read from disk here.
            return new ComponentInformation(product)
            {
                ProductName = fvi.ProductName,
                Version = fvi.ProductVersion,
                ProductDescription = fvi.ProductDescription,
                SetupPath = fvi.FileName
            };
        }

        /// <summary>
        /// Collect information about already installed components of the products
        /// </summary>
        private void CollectInstalledComponentsInSystem()
        {
            try
            {
                Tools.TraceOutput("CollectInstalledComponentsInSystem", "started", "");
                InstalledComponentInformation installedComponentInformation = new InstalledComponentInformation();
                Tools.ConvertOldInstallationInfo(_filePath);
                // MSSQL is the default; it is replaced below only when an installed component's
                // provider maps to ORACLE, and the final value is copied into
                // SpecialTools.DatabaseType.
                _installationInfo = InstallationInfo.DeserializeClass(_filePath);
                _installationInfo.DatabaseType = "MSSQL";
                // Each call gets the shared installedComponents dictionary by ref. SetNavigation
                // later uses its count to decide whether the database engine page is shown.
                installedComponentInformation.IsComponentInstalled(wizardProducts.HSM, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.FilesEdition, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.ExchangeEdition, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.ExchangeExtensionEdition, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.Auditing, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.Search, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.ArchiveWeb, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.IMAP, ref installedComponents);
                installedComponentInformation.IsComponentInstalled(wizardProducts.SMTP, ref installedComponents);
                if (installedComponents != null && installedComponents.Count > 0)
                {
                    // Groups installed components by DatabaseProvider, keeps the provider keys
                    // that GetDatabaseType maps to ORACLE, and flattens those key strings into
                    // characters. The result is non-empty when at least one such provider string
                    // has any characters, so a single component with an Oracle provider switches
                    // the whole installation to ORACLE.
                    IEnumerable<char> databaseType = installedComponents.Values.ToLookup(x => x.DatabaseProvider).Where(y => String.Equals(SpecialTools.GetDatabaseType(y.Key), "ORACLE")).SelectMany(y => y.Key);
                    if (databaseType != null && databaseType.Count() > 0)
                    {
                        _installationInfo.DatabaseType = "ORACLE";
                    }
                }
                SpecialTools.DatabaseType = _installationInfo.DatabaseType;
            }
            catch (Exception ex)
            {
                // If anything throws, the remaining steps in the try are skipped, including the
                // assignment to SpecialTools.DatabaseType, and the constructor still goes on to
                // CollectSetupComponent.
                Tools.TraceOutput("CollectInstalledComponentsInSystem", ex.Message, ex);
            }
            Tools.TraceOutput("CollectInstalledComponentsInSystem", "finished", "");
        }

        #region Private methods
        /// <summary>
        /// Changes the active tab on the navegation panel and changes the display accordingly.
        /// </summary>
        /// <param name="sender"></param>
        private void SetNavigation(Control sender)
        {
            // Clicking the label of the page already shown does nothing, so that page keeps its
            // state instead of being rebuilt.
            if (ActiveNavigation == sender.Name)
            {
                return;
            }

            if (panelContainer.Controls.Count > 0)
            {
                // Disposing the page also removes it from panelContainer, which leaves the panel
                // empty for the new page.
                panelContainer.Controls[0].Dispose();
                GC.WaitForPendingFinalizers();
            }

            ActiveNavigation = sender.Name;
            // When sender is one of the five labels, exactly one of them becomes active, and
            // NavigationLabel switches each font to bold or regular to match.
            labelWelcome.Active = sender.Name == labelWelcome.Name;
            labelInstallation.Active = sender.Name == labelInstallation.Name;
            labelPlanning.Active = sender.Name == labelPlanning.Name;
            labelTools.Active = sender.Name == labelTools.Name;
            labelSetup.Active = sender.Name == labelSetup.Name;            

            GC.Collect();
            // The cases must match the labels' designer Name values; any other name leaves the
            // container empty.
            switch (ActiveNavigation)
            {
                case "labelWelcome":
                    {
                        WelcomeWizardControl control = new WelcomeWizardControl();
                        control.Dock = DockStyle.Fill;
                        panelContainer.Controls.Add(control);
                        break;
                    }
                case "labelPlanning":
                    {
                        PlanningWizardControl control = new PlanningWizardControl();
                        control.Dock = DockStyle.Fill;
                        panelContainer.Controls.Add(control);
                        break;
                    }
                case "labelSetup":
                    {
                        InstallationWizardControl control = new InstallationWizardControl();
                        control.Dock = DockStyle.Fill;
                        // The setup list page gets only the additional components, and it must
                        // have them before LoadSetupComponents is called.
                        control.SetupComponents = setupAdditionalComponents;
                        control.LoadSetupComponents();
                        panelContainer.Controls.Add(control);
                        break;
                    }
                case "labelInstallation":
                    {
                        
                        // The installation wizard gets this form, the installation info, the
                        // installed and available components, and the database info that the
                        // constructor collected.
                        InstallationWizard control = new InstallationWizard(this);
                        control.InstallationInfo = _installationInfo;
                        control.InstalledComponents = installedComponents;
                        control.SetupComponents = setupComponents;
                        control.DatabaseInformationForComponents = databaseInformationForComponents;
                        control.Dock = DockStyle.Fill;
                        // The keys choose the wizard pages; the string values are left empty.
                        Dictionary<wizardPages, string> pages = new Dictionary<wizardPages, string>();
                        pages.Add(wizardPages.Start, "");
                        pages.Add(wizardPages.InstallationType, "");
                        pages.Add(wizardPages.Components, "");
                        // The database engine choice is offered only when no product was detected
                        // as installed; otherwise that page is left out.
                        if (installedComponents.Count == 0)
                        {
                            pages.Add(wizardPages.DatabaseEngine, "");
                        }
                        pages.Add(wizardPages.Prerequisites, "");
                        pages.Add(wizardPages.Superuser, "");
                        pages.Add(wizardPages.DatabaseConnection, "");
                        pages.Add(wizardPages.HSM, "");
                        pages.Add(wizardPages.Fulltext, "");
                        pages.Add(wizardPages.Firewall, "");
                        pages.Add(wizardPages.Summary, "");
                        pages.Add(wizardPages.Installation, "");
                        control.SetProductPages(pages);
                        panelContainer.Controls.Add(control);
                        break;
                    }
                case "labelTools":
                    {
                        ToolsWizardControl control = new ToolsWizardControl();
                        control.Dock = DockStyle.Fill;
                        panelContainer.Controls.Add(control);
                        break;
                    }
            }
        }

        #endregion Private methods
        #endregion Constructor

        #region Event handling
        /// <summary>
        /// Shared Click handler for the five navigation labels.
        /// </summary>
        private void navigationLabelClick(object sender, EventArgs e)
        {
            SetNavigation((Control)sender);
        }

        private void MainPage_Load(object sender, EventArgs e)
        {
            // The SETUPS label is hidden when the constructor found no additional setup files.
            labelSetup.Visible = setupAdditionalComponents.Count > 0;
            // Silent mode is set at construction when the marker file exists; it opens directly on
            // the installation page instead of the welcome page.
            if (_isSilentMode == false)
            {
                SetNavigation(labelWelcome);
            }
            else
            {
                SetNavigation(labelInstallation);
            }
        }

        private void MainPage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A Windows shutdown is never blocked by the prompt.
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                return;
            }
            if (_closeConfirmation)
            {
                // Answering No cancels the close, and Yes lets the form close. With
                // _closeConfirmation false, the form closes without asking.
                DialogResult dr = MessageBox.Show(this, "Are you sure you want to cancel the package wizard?", "Exit Setup", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                switch (dr)
                {
                    case DialogResult.Cancel:
                    case DialogResult.Abort:
                    case DialogResult.No:
                        e.Cancel = true;
                        break;
                    default:
                        return;
                }
            }
        }
        #endregion 

        #region Dispose

        /// <summary>
        /// Releases the designer container if one exists, then the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Top-docked labels stack in reverse of their Add order. labelEmpty, added last among
        /// them, sits at y 0 as an 11-pixel spacer, followed by WELCOME at 11, PLANNING,
        /// INSTALLATION, TOOLS and SETUPS 30 pixels apart. The Active flags set here are
        /// overwritten when the Load handler first calls SetNavigation.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainPage));
            this.panelContainer = new System.Windows.Forms.Panel();
            this.panelNavigation = new System.Windows.Forms.Panel();
            this.pictureBoxX = new System.Windows.Forms.PictureBox();
            this.labelSetup = new System.Windows.Forms.NavigationLabel();
            this.labelTools = new System.Windows.Forms.NavigationLabel();
            this.labelInstallation = new System.Windows.Forms.NavigationLabel();
            this.labelPlanning = new System.Windows.Forms.NavigationLabel();
            this.labelWelcome = new System.Windows.Forms.NavigationLabel();
            this.labelEmpty = new System.Windows.Forms.NavigationLabel();
            this.panelNavigation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxX)).BeginInit();
            this.SuspendLayout();
            // 
            // panelContainer
            // 
            this.panelContainer.BackColor = System.Drawing.SystemColors.Window;
            this.panelContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelContainer.Location = new System.Drawing.Point(195, 0);
            this.panelContainer.Name = "panelContainer";
            this.panelContainer.Size = new System.Drawing.Size(661, 555);
            this.panelContainer.TabIndex = 1;
            // 
            // panelNavigation
            // 
            this.panelNavigation.BackColor = System.Drawing.Color.FromArgb(0, 106, 182);
            this.panelNavigation.Controls.Add(this.labelSetup);
            this.panelNavigation.Controls.Add(this.labelTools);
            this.panelNavigation.Controls.Add(this.labelInstallation);
            this.panelNavigation.Controls.Add(this.labelPlanning);
            this.panelNavigation.Controls.Add(this.labelWelcome);
            this.panelNavigation.Controls.Add(this.labelEmpty);
            this.panelNavigation.Controls.Add(this.pictureBoxX);
            this.panelNavigation.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelNavigation.Location = new System.Drawing.Point(0, 0);
            this.panelNavigation.Name = "panelNavigation";
            this.panelNavigation.Size = new System.Drawing.Size(195, 555);
            this.panelNavigation.TabIndex = 0;
            // 
            // pictureBoxX
            // 
            this.pictureBoxX.BackColor = System.Drawing.Color.Transparent;
            this.pictureBoxX.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pictureBoxX.Image = InstallationPackage.Properties.Resources.Brabefen_Logo2011_White_195x51;
            this.pictureBoxX.Location = new System.Drawing.Point(0, 497);
            this.pictureBoxX.Name = "pictureBoxX";
            this.pictureBoxX.Size = new System.Drawing.Size(195, 58);
            this.pictureBoxX.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBoxX.TabIndex = 4;
            this.pictureBoxX.TabStop = false;
            // 
            // labelSetup
            // 
            this.labelSetup.Active = false;
            this.labelSetup.BackColor = System.Drawing.Color.Transparent;
            this.labelSetup.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelSetup.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelSetup.ForeColor = System.Drawing.Color.White;
            this.labelSetup.Location = new System.Drawing.Point(0, 131);
            this.labelSetup.Name = "labelSetup";
            this.labelSetup.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelSetup.Size = new System.Drawing.Size(195, 30);
            this.labelSetup.TabIndex = 5;
            this.labelSetup.Text = "SETUPS";
            this.labelSetup.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelSetup.Click += new System.EventHandler(this.navigationLabelClick);
            // 
            // labelTools
            // 
            this.labelTools.Active = false;
            this.labelTools.BackColor = System.Drawing.Color.Transparent;
            this.labelTools.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTools.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelTools.ForeColor = System.Drawing.Color.White;
            this.labelTools.Location = new System.Drawing.Point(0, 101);
            this.labelTools.Name = "labelTools";
            this.labelTools.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelTools.Size = new System.Drawing.Size(195, 30);
            this.labelTools.TabIndex = 4;
            this.labelTools.Text = "TOOLS";
            this.labelTools.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelTools.Click += new System.EventHandler(this.navigationLabelClick);
            // 
            // labelInstallation
            // 
            this.labelInstallation.Active = false;
            this.labelInstallation.BackColor = System.Drawing.Color.Transparent;
            this.labelInstallation.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelInstallation.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelInstallation.ForeColor = System.Drawing.Color.White;
            this.labelInstallation.Location = new System.Drawing.Point(0, 71);
            this.labelInstallation.Name = "labelInstallation";
            this.labelInstallation.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelInstallation.Size = new System.Drawing.Size(195, 30);
            this.labelInstallation.TabIndex = 3;
            this.labelInstallation.Text = "INSTALLATION";
            this.labelInstallation.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelInstallation.Click += new System.EventHandler(this.navigationLabelClick);
            // 
            // labelPlanning
            // 
            this.labelPlanning.Active = true;
            this.labelPlanning.BackColor = System.Drawing.Color.Transparent;
            this.labelPlanning.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelPlanning.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelPlanning.ForeColor = System.Drawing.Color.White;
            this.labelPlanning.Location = new System.Drawing.Point(0, 41);
            this.labelPlanning.Name = "labelPlanning";
            this.labelPlanning.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelPlanning.Size = new System.Drawing.Size(195, 30);
            this.labelPlanning.TabIndex = 2;
            this.labelPlanning.Text = "PLANNING";
            this.labelPlanning.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelPlanning.Click += new System.EventHandler(this.navigationLabelClick);
            // 
            // labelWelcome
            // 
            this.labelWelcome.Active = true;
            this.labelWelcome.BackColor = System.Drawing.Color.Transparent;
            this.labelWelcome.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelWelcome.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelWelcome.ForeColor = System.Drawing.Color.White;
            this.labelWelcome.Location = new System.Drawing.Point(0, 11);
            this.labelWelcome.Name = "labelWelcome";
            this.labelWelcome.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelWelcome.Size = new System.Drawing.Size(195, 30);
            this.labelWelcome.TabIndex = 1;
            this.labelWelcome.Text = "WELCOME";
            this.labelWelcome.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelWelcome.Click += new System.EventHandler(this.navigationLabelClick);
            // 
            // labelEmpty
            // 
            this.labelEmpty.Active = false;
            this.labelEmpty.BackColor = System.Drawing.Color.Transparent;
            this.labelEmpty.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelEmpty.Font = new System.Drawing.Font("Segoe UI", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.labelEmpty.ForeColor = System.Drawing.Color.White;
            this.labelEmpty.Location = new System.Drawing.Point(0, 0);
            this.labelEmpty.Name = "labelEmpty";
            this.labelEmpty.Padding = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.labelEmpty.Size = new System.Drawing.Size(195, 11);
            this.labelEmpty.TabIndex = 6;
            this.labelEmpty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // MainPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(856, 555);
            this.Controls.Add(this.panelContainer);
            this.Controls.Add(this.panelNavigation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainPage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Archive Manager Installation Package";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainPage_FormClosing);
            this.Load += new System.EventHandler(this.MainPage_Load);
            this.panelNavigation.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxX)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #region Code - private classes

        /// <summary>
        /// Carries the strings read from a setup file's version resource or MSI properties, plus
        /// the file's full path, until they are copied into a ComponentInformation.
        /// </summary>
        internal class FileVersionSetupInformation
        {
            public string FileName { get; set; }
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public string CompanyName { get; set; }
            public string ProductDescription { get; set; }
        }
        #endregion Code - private classes
    }



}
