/*
 * Runs a multi-step setup wizard as a WinForms user control, using one tab control whose
 * WizardTabPage pages each carry a wizardPages key. SetProductPages fixes, once, which pages take
 * part and in what order, in ProductTabControlCollection. Next and Back turn the current page into
 * its position in that ordered dictionary and call SetCurrentTabPage. That method lays out the
 * shared panels for express or advanced mode, recurses past pages the selected components don't
 * need, sets the buttons, and has InitializeTabPageClass create or re-initialize the page's
 * handler object. Grid, check box and browse events go to the handler of the currently selected
 * page, and in silent mode the whole run is driven by simulated Next clicks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Windows.Forms;
using InstallationPackage.Common.Wizard;
using SYBEMEX.Installer;
using Microsoft.Win32;
using System.Linq;
using Cryptography;

namespace InstallationPackage
{
    /// <summary>
    ///     Implements the wizard user control.
    /// </summary>
    public class InstallationWizard : UserControl
    {
        #region Attributes

        /// <summary>
        /// Owning form, passed to the constructor. Cancel and Finish close it. Inside this class
        /// the field hides the inherited Control.ParentForm property, so uses here get this
        /// MainPage.
        /// </summary>
        private MainPage ParentForm;

        /// <summary>
        /// True means express mode. The Basic radio button sets it, and SetCurrentTabPage forces it
        /// to false when anything is already installed. It decides the panel layout on every
        /// navigation and adds the express-only skips for the HSM and Fulltext pages.
        /// </summary>
        public bool isBaseInstallation = true;

        public static bool _cdoexmMissing;

        public User SuperUser;

        /// <summary>
        ///     Collection for already installed components on the server only installed components are listed.
        ///     Used for display on summary page, and also displayed during Uninstall or Repair
        ///     Also used by all the components when they are installed, to be able to get the necesarry combination e.g. with
        ///     HSM path and Store name for the Files edition to get the full database name for connection
        /// </summary>
        public Dictionary<wizardProducts, ComponentInformation> InstalledComponents;

        /// <summary>
        ///     Collection of all components available from the installation CD
        /// </summary>
        public Dictionary<wizardProducts, ComponentInformation> SetupComponents;

        // Required components are pr default all the available setup components, since these are the ones that we users are allowed to install.
        public Dictionary<wizardProducts, ComponentInformation> RequiredComponents = new Dictionary<wizardProducts, ComponentInformation>();

        public object SqlServerObject;
        public List<wizardProducts> MainSetupProducts = new List<wizardProducts>();


        /// <summary>
        ///     Which tabcontrols should run for the current installation program
        ///     This is only set to a value once.
        ///     Since the Uninstall option is also available from the different setup packages,
        ///     the test for the value can not be used to initialize this table correctly.
        /// </summary>
        private
            Dictionary<wizardPages, string> ProductTabControlCollection;

        /// <summary>
        /// True if the installation is in silent mode, based on existance of .../TestSilent.txt
        /// </summary>
        private bool _isSilentMode;

        #endregion

        #region Constructor

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public InstallationWizard(MainPage parent)
        {
            ParentForm = parent;

            InitializeComponent();

            // Checked only once, at construction. When the file exists, SetProductPages clicks
            // through the pages, and SetCurrentTabPage ends the process with exit code 0 once an
            // enabled Finish button is reached.
            _isSilentMode = System.IO.File.Exists("C:\\TestSilent.txt");
        }

        #endregion

        /// <summary>
        /// Must be set before the first navigation: IsAdvancedSetupMode, the firewall check box
        /// handler and the Basic radio button handler all dereference it.
        /// </summary>
        public InstallationInfo InstallationInfo { get; set; }

        public DatabaseInfo DatabaseInformationForComponents { get; set; }

        /// <summary>
        /// Only the first call has an effect, because the page table is assigned once and never
        /// reset. With a null argument, every designer tab page joins the wizard in designer order.
        /// With a dictionary, tab pages whose key is missing are removed from the control, and the
        /// wizard follows that dictionary's key order.
        /// </summary>
        public void SetProductPages(Dictionary<wizardPages, string> ProductPages)
        {
            if (ProductTabControlCollection == null)
            {
                if (ProductPages == null)
                {
                    ProductTabControlCollection = new Dictionary<wizardPages, string>();
                }
                else
                {
                    ProductTabControlCollection = ProductPages;

                }

                // Holds the tab pages that the supplied list does not name. It stays empty when
                // ProductPages is null, because then every page is kept.
                var toBeRemoved = new ArrayList();
                foreach (WizardTabPage tp in tabControlBase.TabPages)
                {
                    if (!ProductTabControlCollection.ContainsKey(tp.PamInstallationPage))
                    {
                        if (ProductPages != null)
                        {
                            toBeRemoved.Add(tp);
                        }
                        else
                        {
                            // No page list was given, so each tab page is registered under its own
                            // key. Designer order thus becomes wizard order.
                            ProductTabControlCollection.Add(tp.PamInstallationPage, tp.Name);
                        }
                    }
                    else
                    {
                        // Whatever string the caller supplied is replaced by the tab page's Name.
                        // SetCurrentTabPage later uses that Name to index TabPages, so names must
                        // match the designer controls.
                        ProductTabControlCollection[tp.PamInstallationPage] = tp.Name;
                    }
                }

                if (ProductPages != null && toBeRemoved.Count > 0)
                {
                    // It was not posible to just do this in the code above. Error wenn I tried said that the list had been modified 
                    foreach (TabPage tp in toBeRemoved)
                    {
                        tabControlBase.TabPages.Remove(tp);
                    }


                }

                tabControlBase.SelectedIndex = 0;
                // Shows the page under the first key. If an empty dictionary was passed, every
                // page was removed above and ElementAt(0) throws ArgumentOutOfRangeException.
                tabControlBase.SelectTab(ProductTabControlCollection[ProductTabControlCollection.Keys.ElementAt(0)]);
                
                
               
                // The first page gets its handler here directly, because no navigation call
                // reaches it. Back stays hidden since there is nothing before it.
                InitializeTabPageClass((WizardTabPage)tabControlBase.SelectedTab, true);
                buttonBack.Visible = false;

                // Ticks the license box, then simulates ten Next clicks. Each click advances only
                // if the current page's Validate(true) passes, so a page that fails keeps the
                // wizard there and the remaining clicks retry it. One click can also move past
                // several pages when SetCurrentTabPage skips pages it does not need.
                if (_isSilentMode)
                {
                    checkBoxAcceptLicense.Checked = true;

                    // Start page
                    buttonNext_Click(null, null);

                    // Components
                    buttonNext_Click(null, null);

                    //SuperUser
                    buttonNext_Click(null, null);

                    // DB engine
                    buttonNext_Click(null, null);

                    // DB connection
                    buttonNext_Click(null, null);

                    // HSM disabled
                    buttonNext_Click(null, null);

                    // Serch
                    buttonNext_Click(null, null);

                    // Firewall exception
                    buttonNext_Click(null,null);

                    // Summary page
                    buttonNext_Click(null, null);

                    // Installation
                    buttonNext_Click(null, null);
                }
            }    
        }

        private void SetHeaderTextForPage()
        {
            // The header shows the selected tab's ToolTipText, so editing a tab's tooltip changes
            // the page heading. Refresh repaints at once instead of waiting for the message loop,
            // which matters when several pages pass within one call chain.
            headerX.Text = string.Format("{0}", tabControlBase.SelectedTab.ToolTipText);
            headerX.Refresh();
        }

        /// <summary>
        /// Builds the page handler lazily, the first time a page is shown, and runs its Initialize
        /// once. Handlers are built from tabControlBase.SelectedTab rather than from the tabPage
        /// argument, so the caller must select the page first. SetCurrentTabPage calls SelectTab
        /// before calling this method.
        /// </summary>
        private void InitializeTabPageClass(WizardTabPage tabPage, bool Next)
        {
            if (tabPage.TabPageClass == null)
            {
                switch (tabPage.PamInstallationPage)
                {
                    case wizardPages.Prerequisites:
                        tabPage.TabPageClass = new Prerequisites(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Components:
                        tabPage.TabPageClass = new ComponentPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Superuser:
                        tabPage.TabPageClass = new SuperUserPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.DatabaseEngine:
                        tabPage.TabPageClass = new DatabaseEnginePage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.DatabaseConnection:
                        tabPage.TabPageClass = new DatabaseConnectionPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.HSM:
                        tabPage.TabPageClass = new HsmPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Fulltext:
                        tabPage.TabPageClass = new SearchPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Firewall:
                        tabPage.TabPageClass = new FirewallPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Summary:
                        tabPage.TabPageClass = new SummaryPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Installation:
                        tabPage.TabPageClass = new InstallPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.Start:
                        tabPage.TabPageClass = new StartPage(tabControlBase.SelectedTab as WizardTabPage);
                        break;

                    case wizardPages.InstallationType:
                        tabPage.TabPageClass = new InstallationTypePage(tabControlBase.SelectedTab as WizardTabPage);
                        break;


                    // Any page key without its own case gets the base WizardTabPageClass.
                    default:
                        tabPage.TabPageClass = new WizardTabPageClass(tabControlBase.SelectedTab as WizardTabPage);
                        break;
                }

                // If the TabPageClass is new, then this is being called for te first time
                SetHeaderTextForPage();

                (tabControlBase.SelectedTab as WizardTabPage).TabPageClass.Initialize();
            }
            else
            {
                // On a revisit, only these six pages run Initialize again, and only when reached
                // by Next. Going Back to them keeps what the user entered, while every other page
                // only has its header updated.
                if (tabPage.PamInstallationPage == wizardPages.Prerequisites ||
                    tabPage.PamInstallationPage == wizardPages.DatabaseConnection ||
                    tabPage.PamInstallationPage == wizardPages.Installation ||
                    tabPage.PamInstallationPage == wizardPages.Fulltext ||
                    tabPage.PamInstallationPage == wizardPages.HSM ||
                    tabPage.PamInstallationPage == wizardPages.Summary)
                {
                    SetHeaderTextForPage();

                    //call initialize only if this is not the second time the summary page is visited.
                    if (Next)
                    {
                        tabPage.TabPageClass.Initialize();
                    }
                }
                else
                {
                    SetHeaderTextForPage();
                }
            }

            // SetCurrentTabPage disables Cancel when the target is the last page. If the
            // Installation page is last, this line turns it back on while its text already reads
            // Finish. The silent-mode exit check, which runs right after this call, then sees an
            // enabled Finish button.
            if (tabPage.PamInstallationPage == wizardPages.Installation)
            {
                buttonCancel.Enabled = true;
            }

            // In express mode, the Fulltext page is passed at once on forward moves by a simulated
            // Next, which still runs its Validate. Moving backwards is handled in
            // SetCurrentTabPage, which steps one page further back.
            if (isBaseInstallation && tabPage.PamInstallationPage == wizardPages.Fulltext)
            {
                if (Next)
                    buttonNext_Click(null, null);
            }

        }

        /// <summary>
        ///     Contains all logic for displaying the different pages of the wizard.
        ///     Controls display for buttons for the various pages as well
        /// </summary>
        /// <param name="index"></param>
        private void SetCurrentTabPage(int index, bool Next)
        {
            // Indexes outside the page table are ignored, so Back from the first page or Next past
            // the last does nothing. A skip chain that runs off either end also stops here, and
            // the previously selected page stays on screen.
            if (index < 0 || ProductTabControlCollection.Count <= index)
            {
                return;
            }

            // Turns the position into a key by dictionary order, the key into a tab page Name, and
            // the Name into the tab page itself.
            var requestedPage = (WizardTabPage)tabControlBase.TabPages[ProductTabControlCollection[ProductTabControlCollection.Keys.ElementAt(index)]];

            // Express layout. It hides the component grid and shows the two edition check boxes at
            // fixed positions, moves the folder row up to y 117, shrinks the database property
            // grid, and hides the HSM store and schema fields. It runs on every navigation,
            // whichever page is the target, and looks up controls by name.
            if (isBaseInstallation)
            {
                panelPageComponents.Controls["dataGridViewComponents"].Visible = false;
                panelPageComponents.Controls["label9"].Visible = false;
                panelPageComponents.Controls["labelProductDescription"].Visible = false;
                panelPageComponents.Controls["labelComponents"].Visible = true;

                panelPageComponents.Controls["checkBoxExchange"].Location = new Point(16, 50);
                panelPageComponents.Controls["checkBoxExchange"].Visible = true;

                panelPageComponents.Controls["checkBoxFiles"].Location = new Point(16, 80);
                panelPageComponents.Controls["checkBoxFiles"].Visible = true;

                panelPageComponents.Controls["labelComponentsFolder"].Location = new Point(13, 120);
                panelPageComponents.Controls["textBoxBaseFolder"].Location = new Point(108, 117);
                panelPageComponents.Controls["roundedButtonBaseFolder"].Location = new Point(574, 117);

                panelSQL.Controls["dataGridViewDB"].Visible = false;
                panelSQL.Controls["propertyGridDB"].Dock = DockStyle.None;
                panelSQL.Controls["propertyGridDB"].Location = new Point(0, 31);
                panelSQL.Controls["propertyGridDB"].Size = new Size(661, 187);

                panelPageHSM.Controls["labelHSM"].Visible = false;
                panelPageHSM.Controls["label6"].Visible = false;
                panelPageHSM.Controls["dataGridViewHSM"].Visible = false;
                panelHSMLocalInstallation.Dock = DockStyle.None;

                panelHSMLocalInstallation.Location = new Point(0, 0);

                panelNewHSMRequiredInformation.Location = new Point(0, 0);
                panelNewHSMRequiredInformation.Controls["labelHSMStoreName"].Visible = false;
                panelNewHSMRequiredInformation.Controls["labelHSMSchemaName"].Visible = false;
                panelNewHSMRequiredInformation.Controls["textBoxHSMStoreName"].Visible = false;
                panelNewHSMRequiredInformation.Controls["textBoxHSMSchemaName"].Visible = false;
            }
            else
            {
                // Advanced layout. It restores the grids, moves the folder row down to y 417, and
                // docks the property grid to the bottom.
                panelPageComponents.Controls["dataGridViewComponents"].Visible = true;
                panelPageComponents.Controls["label9"].Visible = true;
                panelPageComponents.Controls["labelProductDescription"].Visible = true;
                panelPageComponents.Controls["labelComponents"].Visible = false;

                panelPageComponents.Controls["checkBoxExchange"].Visible = false;
                panelPageComponents.Controls["checkBoxFiles"].Visible = false;

                panelPageComponents.Controls["labelComponentsFolder"].Location = new Point(13, 420);
                panelPageComponents.Controls["textBoxBaseFolder"].Location = new Point(108, 417);
                panelPageComponents.Controls["roundedButtonBaseFolder"].Location = new Point(574, 417);

                panelSQL.Controls["dataGridViewDB"].Visible = true;
                panelSQL.Controls["propertyGridDB"].Dock = DockStyle.Bottom;
                panelSQL.Controls["propertyGridDB"].Location = new Point(0, 169);
                panelSQL.Controls["propertyGridDB"].Size = new Size(661, 236);

                panelPageHSM.Controls["labelHSM"].Visible = true;
                // The HSM grid and its heading are shown only when the Files or Exchange edition
                // is installed or required. Otherwise the local HSM panel is undocked and moved up
                // to y 89.
                if (InstalledComponents.ContainsKey(wizardProducts.FilesEdition) || InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition)
                    || RequiredComponents.ContainsKey(wizardProducts.FilesEdition) || RequiredComponents.ContainsKey(wizardProducts.ExchangeEdition))
                {
                    panelPageHSM.Controls["label6"].Visible = true;
                    panelHSMLocalInstallation.Dock = DockStyle.Bottom;
                    panelPageHSM.Controls["dataGridViewHSM"].Visible = true;
                }
                else
                {
                    panelPageHSM.Controls["label6"].Visible = false;
                    panelHSMLocalInstallation.Dock = DockStyle.None;
                    panelHSMLocalInstallation.Location = new Point(0, 89);
                    panelPageHSM.Controls["dataGridViewHSM"].Visible = false;
                }

                panelNewHSMRequiredInformation.Location = new Point(0, 49);
                panelNewHSMRequiredInformation.Controls["labelHSMStoreName"].Visible = true;
                panelNewHSMRequiredInformation.Controls["labelHSMSchemaName"].Visible = true;
                panelNewHSMRequiredInformation.Controls["textBoxHSMStoreName"].Visible = true;
                panelNewHSMRequiredInformation.Controls["textBoxHSMSchemaName"].Visible = true;
            }

            // skip to next page
            if ((requestedPage.PamInstallationPage == wizardPages.HSM && !IsHSMSetupRetentionInformationRequired()) ||
                ((requestedPage.PamInstallationPage == wizardPages.DatabaseConnection ||
                 requestedPage.PamInstallationPage == wizardPages.DatabaseEngine) && !IsDatabaseConnectionCheckRequired()) ||
                (requestedPage.PamInstallationPage == wizardPages.Fulltext && !IsFullTextRequired()) ||
                (requestedPage.PamInstallationPage == wizardPages.Components && !IsAdvancedSetupMode())
                )
            {
                // The page is not needed, so the wizard moves one more step in the same direction.
                // Example: with Next into HSM at index 3 and none of HSM, Files or Exchange
                // required, the call repeats with index 4. With Back, it repeats with index 2.
                // Several skipped pages in a row recurse once each.
                SetCurrentTabPage(index += (Next ? 1 : -1), Next);
                return;
            }

            // Show/hide back button
            buttonBack.Visible = (index != 0 && !(index == ProductTabControlCollection.Count -1));

            // On the last index, Next is disabled and hidden and Cancel is disabled. The following
            // line then labels Cancel Finish. Example: with 12 pages, index 11 gives exactly this
            // state. Only the Installation page's handling in InitializeTabPageClass enables that
            // button again.
            buttonNext.Enabled = buttonCancel.Enabled = buttonNext.Visible = (!(index == ProductTabControlCollection.Count -1));

            buttonCancel.Text = buttonNext.Enabled ? "Cancel" : "Finish";

            // Change text on last page
            buttonNext.Text = requestedPage.PamInstallationPage != wizardPages.Summary ? "Next >" : "Install >";

            // show tab page
            tabControlBase.SelectTab(requestedPage);

            // initialize tab page class
            InitializeTabPageClass(requestedPage, Next);

            // some final checks 
            if (buttonCancel.Enabled && buttonCancel.Text == "Finish" && _isSilentMode)
            {
                // Silent mode ends the process once an enabled Finish button is reached, which
                // means the last page has been shown and initialized.
                Environment.Exit(0);
            }
            // These express-mode skips run after the page has already been selected and
            // initialized, so its Initialize has run even though it is passed over.
            if (isBaseInstallation)
            {
                // In express mode, an already installed HSM makes the HSM page pass in either
                // direction.
                if (requestedPage.PamInstallationPage == wizardPages.HSM && InstalledComponents.ContainsKey(wizardProducts.HSM))
                {
                    SetCurrentTabPage(index += (Next ? 1 : -1), Next);
                    return;
                }
                // Backing into Fulltext in express mode steps one more page back. This matches the
                // forward move, where InitializeTabPageClass passes the page with a simulated
                // Next.
                if (requestedPage.PamInstallationPage == wizardPages.Fulltext && !Next)
                {
                    SetCurrentTabPage(--index, Next);
                    return;

                }
            }

            // Any installed component forces advanced mode and skips the InstallationType page.
            // Unchecking radioButtonBasic raises its CheckedChanged handler, so
            // InstallationInfo.BasicInstallation is set to false too.
            if ((InstalledComponents.Count != 0) && requestedPage.PamInstallationPage == wizardPages.InstallationType)
            {
                radioButtonBasic.Checked = false;
                radioButtonAdvance.Checked = true;
                isBaseInstallation = false;
                SetCurrentTabPage(index += (Next ? 1 : -1), Next);
                return;
            }
        }

        private bool IsAdvancedSetupMode()
        {
            // Only the exact lowercase string "true" counts as advanced. Any other value,
            // including "True" or a missing setting, makes SetCurrentTabPage skip the Components
            // page.
            return InstallationInfo.GetProductSetting("Advanced") == "true";
        }

        private bool IsHSMSetupRetentionInformationRequired()
        {
            // The HSM page is needed if any of these three components is required. Installed
            // components do not count here.
            return (RequiredComponents.ContainsKey(wizardProducts.HSM) ||
                    RequiredComponents.ContainsKey(wizardProducts.FilesEdition) ||
                    RequiredComponents.ContainsKey(wizardProducts.ExchangeEdition));
        }

        private bool IsFullTextRequired()
        {
            // The Fulltext page is needed when either Search or the Exchange edition is required.
            return (RequiredComponents.ContainsKey(wizardProducts.Search) ||
                    RequiredComponents.ContainsKey(wizardProducts.ExchangeEdition));
        }

        /// <summary>
        /// Controls if the database connection tab is required.
        /// </summary>
        /// <returns></returns>
        public bool IsDatabaseConnectionCheckRequired()
        {
            // Counts required components that need no database. When that count equals the number
            // of required components, the DatabaseEngine and DatabaseConnection pages are skipped.
            // Example: RequiredComponents = {Search, SMTP} gives 2 == 2, so the method returns
            // false. An empty RequiredComponents gives 0 == 0, so it also returns false.
            var componentsWithoutDatabase = 0;
            componentsWithoutDatabase += RequiredComponents.ContainsKey(wizardProducts.Search) ? 1 : 0;
            componentsWithoutDatabase += RequiredComponents.ContainsKey(wizardProducts.ArchiveWeb) ? 1 : 0;
            componentsWithoutDatabase += RequiredComponents.ContainsKey(wizardProducts.SMTP) ? 1 : 0;
            componentsWithoutDatabase += RequiredComponents.ContainsKey(wizardProducts.ExchangeExtensionEdition) ? 1 : 0;
            
            Tools.TraceOutput("IsDatabaseConnectionCheckRequired", "Check if DB is needed. Databases:",componentsWithoutDatabase.ToString());
            Tools.TraceOutput("IsDatabaseConnectionCheckRequired", "Check if DB is needed. Component:", RequiredComponents.Count.ToString());

            if (RequiredComponents.Count == componentsWithoutDatabase)
                return false;
               
            return true;
        }

        /// <summary>
        /// Gets the index for a given wizardPages entry
        /// </summary>
        /// <param name="page"></param>
        /// <returns></returns>
        private int GetPageIndex(wizardPages page)
        {
            // Returns the page's position in the table's key order. A page that is not in the
            // table returns Count. Next from there then asks for Count + 1, which is ignored,
            // while Back asks for Count - 1, the last page.
            var index = 0;
            foreach (var elm in ProductTabControlCollection.Keys)
            {
                if (elm == page)
                    return index;
                index++;
            }
            return index;
        }

        /// <summary>
        /// Passes a check box change to the current tab page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            (tabControlBase.SelectedTab as WizardTabPage).TabPageClass.CheckBoxCheckedChange((CheckBox) sender);
        }

        /// <summary>
        /// Validate current tab page
        /// if ok, goto next
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonNext_Click(object sender, EventArgs e)
        {
            // Next moves on only when the current handler's Validate(true) passes. The target is
            // the current position plus one, and SetCurrentTabPage then applies any skips.
            if (
                (tabControlBase.SelectedTab as WizardTabPage).TabPageClass.Validate(true)
                )
            {
                SetCurrentTabPage(GetPageIndex((tabControlBase.SelectedTab as WizardTabPage).PamInstallationPage) + 1, true);
            }
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            // Back does not validate the page being left, and passes false so revisited pages keep
            // their state instead of re-initializing.
            SetCurrentTabPage(GetPageIndex((tabControlBase.SelectedTab as WizardTabPage).PamInstallationPage) - 1, false);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Once the wizard has reached Finish, the parent's close confirmation is turned off
            // before closing. Cancel on any other page leaves that flag as it is.
            if (buttonCancel.Text == "Finish")
            {
                ParentForm._closeConfirmation = false;
            }

            ParentForm.Close();
        }


        private void InstallationWizard_Load(object sender, EventArgs e)
        {
            // Sets the header colour again on load, written in HTML hex notation. It gives the
            // same red, green and blue values as the designer assignment.
            headerX.ForeColor = ColorTranslator.FromHtml("#006AA8");
        }


        /// <summary>
        /// Opens browse dialog for hsm machine
        /// </summary>
        private void FolderBrowserDialog(object sender, EventArgs e)
        {
            // Cast sender as button and call the tabpage FolderBrowserDialog
            (tabControlBase.SelectedTab as WizardTabPage).TabPageClass.FolderBrowserDialog((Button)sender);
        }

        private void linkLabelHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Tools.RunHelpSetup();
        }

        /// <summary>
        /// Writes the choice to both the product settings and the HSM settings on every change. The
        /// box starts checked in the designer and the handler is attached after that, so nothing is
        /// written until the user toggles it.
        /// </summary>
        private void checkBoxAllowFirewallExceptions_CheckedChanged(object sender, EventArgs e)
        {
            // The setting is stored as bool.ToString(), which gives "True" or "False" with a
            // capital letter, in the product and the HSM settings alike.
            InstallationInfo.FirewallExceptionsEnabled = checkBoxAllowFirewallExceptions.Checked;
            InstallationInfo.ChangeProductSetting("FirewallExceptionsEnabled", InstallationInfo.FirewallExceptionsEnabled.ToString());
            InstallationInfo.ChangeHSMSetting("FirewallExceptionsEnabled", InstallationInfo.FirewallExceptionsEnabled.ToString());
        }
        
        /// <summary>
        /// DB grid selection changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewDB_SelectionChanged(object sender, EventArgs e)
        {
            // The grid also changes its selection while another page is shown (when it is disposed).
            DatabaseConnectionPage page = (tabControlBase.SelectedTab as WizardTabPage).TabPageClass as DatabaseConnectionPage;
            // The as-cast gives null for any other page type, so selection changes raised while
            // another page is shown are ignored.
            if (page != null) page.dataGridViewDB_SelectionChanged(sender, e);
        }
        private void fulltextSearchComponentChange(object sender, EventArgs e)
        {
            ((SearchPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass).fulltextSearchComponentChange(sender, e); 
        }

        /// <summary>
        /// Variation of normal datagrid methods
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewDB_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if ((DatabaseConnectionPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass != null)
                ((DatabaseConnectionPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass).dataGridViewDB_CellEndEdit(sender, e);
        }

        /// <summary>
        /// Variation of normal datagrid methods
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewComponents_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((ComponentPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass != null)
                ((ComponentPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass).dataGridViewDB_CellEndEdit(sender, e);
        }

        /// <summary>
        /// Variation of normal UI methods
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void propertyGridDB_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            if ((DatabaseConnectionPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass != null)
                ((DatabaseConnectionPage)(tabControlBase.SelectedTab as WizardTabPage).TabPageClass).propertyGridDB_PropertyValueChanged(sender, e);
        }

        /// <summary>
        /// Runs both when Basic becomes checked and when it becomes unchecked, and copies the new
        /// state into InstallationInfo. The designer checks Basic before attaching this handler, so
        /// no event fires during construction.
        /// </summary>
        private void radioButtonBasic_CheckedChanged(object sender, EventArgs e)
        {
            isBaseInstallation = radioButtonBasic.Checked;
            InstallationInfo.BasicInstallation = isBaseInstallation;

           
        }


        #region "Form Designer Stuff"
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The components container holds the error provider created in InitializeComponent.
            // Disposing it here releases that provider along with the control.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }



        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallationWizard));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.linkLabelHelp = new System.Windows.Forms.LinkLabel();
            this.headerX = new System.Windows.Forms.Label();
            this.gradientPanelX = new System.Windows.Forms.Panel();
            this.buttonBack = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControlBase = new System.Windows.Forms.WizardTabControl();
            this.tabPageStart = new System.Windows.Forms.WizardTabPage();
            this.panelPageStart = new System.Windows.Forms.Panel();
            this.panelPageInstall = new System.Windows.Forms.Panel();
            this.richTextBoxLicense = new System.Windows.Forms.RichTextBox();
            this.checkBoxAcceptLicense = new System.Windows.Forms.CheckBox();
            this.tabPageComponents = new System.Windows.Forms.WizardTabPage();
            this.panelPageComponents = new System.Windows.Forms.Panel();
            this.checkBoxFiles = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.labelProductDescription = new System.Windows.Forms.Label();
            this.checkBoxExchange = new System.Windows.Forms.CheckBox();
            this.dataGridViewComponents = new System.Windows.Forms.DataGridView();
            this.Allow = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Product = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Installed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Eula = new System.Windows.Forms.DataGridViewLinkColumn();
            this.labelComponents = new System.Windows.Forms.Label();
            this.roundedButtonBaseFolder = new System.Windows.Forms.Button();
            this.labelComponentsFolder = new System.Windows.Forms.Label();
            this.textBoxBaseFolder = new System.Windows.Forms.TextBox();
            this.tabPageLicense = new System.Windows.Forms.WizardTabPage();
            this.panelLicense = new System.Windows.Forms.Panel();
            this.prerequisitesControl = new SetupPrerequisites.PrerequisitesControl();
            this.tabPageSuperUser = new System.Windows.Forms.WizardTabPage();
            this.panelPageSuperuser = new System.Windows.Forms.Panel();
            this.label14 = new System.Windows.Forms.Label();
            this.buttonSearchAD = new System.Windows.Forms.Button();
            this.labelSuperUserHeader = new System.Windows.Forms.Label();
            this.textBoxUser = new System.Windows.Forms.TextBox();
            this.textBoxPassword2 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.tabPageDatabase = new System.Windows.Forms.WizardTabPage();
            this.panelPageDatabase = new System.Windows.Forms.Panel();
            this.radioButtonOracle = new System.Windows.Forms.RadioButton();
            this.radioButtonAzureSQL = new System.Windows.Forms.RadioButton();
            this.radioButtonMSSQL = new System.Windows.Forms.RadioButton();
            this.labelDatabaseEngine = new System.Windows.Forms.Label();
            this.tabPageDatabaseConnection = new System.Windows.Forms.WizardTabPage();
            this.panelSQL = new System.Windows.Forms.Panel();
            this.dataGridViewDB = new System.Windows.Forms.DataGridView();
            this.Application = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.SQLServer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Valid = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.InternalName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.propertyGridDB = new System.Windows.Forms.PropertyGrid();
            this.label11 = new System.Windows.Forms.Label();
            this.tabPageHSM = new System.Windows.Forms.WizardTabPage();
            this.panelPageHSM = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.dataGridViewHSM = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panelHSMLocalInstallation = new System.Windows.Forms.Panel();
            this.panelNewHSMRequiredInformation = new System.Windows.Forms.Panel();
            this.roundedButtonHSMBrowse = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxHSMStoreName = new System.Windows.Forms.TextBox();
            this.textBoxHSMStorePath = new System.Windows.Forms.TextBox();
            this.labelHSMStoreName = new System.Windows.Forms.Label();
            this.labelHSMStorePath = new System.Windows.Forms.Label();
            this.labelHSMSchemaName = new System.Windows.Forms.Label();
            this.textBoxHSMSchemaName = new System.Windows.Forms.TextBox();
            this.textBoxHSMServer = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.labelHSMServer = new System.Windows.Forms.Label();
            this.labelHSM = new System.Windows.Forms.Label();
            this.tabPageFirewall = new System.Windows.Forms.WizardTabPage();
            this.panelPageFirewall = new System.Windows.Forms.Panel();
            this.labelFirewallExceptionDescription = new System.Windows.Forms.Label();
            this.checkBoxAllowFirewallExceptions = new System.Windows.Forms.CheckBox();
            this.tabPageSummary = new System.Windows.Forms.WizardTabPage();
            this.panelPageSummary = new System.Windows.Forms.Panel();
            this.textBoxSummary = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.tabPageInstallation = new System.Windows.Forms.WizardTabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.statusReport = new System.Windows.Forms.StatusReport();
            this.tabPageSearch = new System.Windows.Forms.WizardTabPage();
            this.panelSearch = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.panelLuceneSearch = new System.Windows.Forms.Panel();
            this.labelIndex = new System.Windows.Forms.Label();
            this.labelPAMSearch = new System.Windows.Forms.Label();
            this.buttonFTIndexFiles = new System.Windows.Forms.Button();
            this.buttonSearchCache = new System.Windows.Forms.Button();
            this.textBoxFTIndex = new System.Windows.Forms.TextBox();
            this.textBoxFTIndexFiles = new System.Windows.Forms.TextBox();
            this.labelSearchCache = new System.Windows.Forms.Label();
            this.buttonFTIndex = new System.Windows.Forms.Button();
            this.textBoxSearchCache = new System.Windows.Forms.TextBox();
            this.labelSearchCacheNote = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.radioButtonFTService = new System.Windows.Forms.RadioButton();
            this.radioButtonMSSearch = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.txtSearchServer = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.tabPageInstallationType = new System.Windows.Forms.WizardTabPage();
            this.panel3 = new System.Windows.Forms.Panel();
            this.radioButtonBasic = new System.Windows.Forms.RadioButton();
            this.labelInstallationType = new System.Windows.Forms.Label();
            this.radioButtonAdvance = new System.Windows.Forms.RadioButton();
            this.panelHeader.SuspendLayout();
            this.gradientPanelX.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.tabControlBase.SuspendLayout();
            this.tabPageStart.SuspendLayout();
            this.panelPageStart.SuspendLayout();
            this.panelPageInstall.SuspendLayout();
            this.tabPageComponents.SuspendLayout();
            this.panelPageComponents.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewComponents)).BeginInit();
            this.tabPageLicense.SuspendLayout();
            this.panelLicense.SuspendLayout();
            this.tabPageSuperUser.SuspendLayout();
            this.panelPageSuperuser.SuspendLayout();
            this.tabPageDatabase.SuspendLayout();
            this.panelPageDatabase.SuspendLayout();
            this.tabPageDatabaseConnection.SuspendLayout();
            this.panelSQL.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDB)).BeginInit();
            this.tabPageHSM.SuspendLayout();
            this.panelPageHSM.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHSM)).BeginInit();
            this.panelHSMLocalInstallation.SuspendLayout();
            this.panelNewHSMRequiredInformation.SuspendLayout();
            this.tabPageFirewall.SuspendLayout();
            this.panelPageFirewall.SuspendLayout();
            this.tabPageSummary.SuspendLayout();
            this.panelPageSummary.SuspendLayout();
            this.tabPageInstallation.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabPageSearch.SuspendLayout();
            this.panelSearch.SuspendLayout();
            this.panelLuceneSearch.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabPageInstallationType.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelHeader
            // 
            this.panelHeader.BackColor = System.Drawing.Color.White;
            this.panelHeader.Controls.Add(this.linkLabelHelp);
            this.panelHeader.Controls.Add(this.headerX);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(649, 64);
            this.panelHeader.TabIndex = 8;
            // 
            // linkLabelHelp
            // 
            this.linkLabelHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.linkLabelHelp.AutoSize = true;
            this.linkLabelHelp.Location = new System.Drawing.Point(599, 21);
            this.linkLabelHelp.Name = "linkLabelHelp";
            this.linkLabelHelp.Size = new System.Drawing.Size(29, 13);
            this.linkLabelHelp.TabIndex = 7;
            this.linkLabelHelp.TabStop = true;
            this.linkLabelHelp.Text = "Help";
            this.linkLabelHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelHelp_LinkClicked);
            // 
            // headerX
            // 
            this.headerX.BackColor = System.Drawing.Color.White;
            this.headerX.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
            this.headerX.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(168)))));
            this.headerX.Location = new System.Drawing.Point(8, 16);
            this.headerX.Name = "headerX";
            this.headerX.Size = new System.Drawing.Size(514, 27);
            this.headerX.TabIndex = 6;
            // 
            // gradientPanelX
            // 
            this.gradientPanelX.BackColor = System.Drawing.Color.White;
            this.gradientPanelX.Controls.Add(this.buttonBack);
            this.gradientPanelX.Controls.Add(this.buttonNext);
            this.gradientPanelX.Controls.Add(this.buttonCancel);
            this.gradientPanelX.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gradientPanelX.Location = new System.Drawing.Point(0, 513);
            this.gradientPanelX.Name = "gradientPanelX";
            this.gradientPanelX.Size = new System.Drawing.Size(649, 42);
            this.gradientPanelX.TabIndex = 9;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBack.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonBack.Location = new System.Drawing.Point(402, 10);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new System.Drawing.Size(72, 20);
            this.buttonBack.TabIndex = 0;
            this.buttonBack.Text = "< Back";
            this.buttonBack.UseVisualStyleBackColor = false;
            this.buttonBack.Visible = false;
            this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonNext.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonNext.Location = new System.Drawing.Point(482, 10);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(72, 20);
            this.buttonNext.TabIndex = 1;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = false;
            this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonCancel.Location = new System.Drawing.Point(562, 10);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(72, 20);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = false;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // tabControlBase
            // 
            this.tabControlBase.Controls.Add(this.tabPageStart);
            this.tabControlBase.Controls.Add(this.tabPageComponents);
            this.tabControlBase.Controls.Add(this.tabPageLicense);
            this.tabControlBase.Controls.Add(this.tabPageSuperUser);
            this.tabControlBase.Controls.Add(this.tabPageDatabase);
            this.tabControlBase.Controls.Add(this.tabPageDatabaseConnection);
            this.tabControlBase.Controls.Add(this.tabPageHSM);
            this.tabControlBase.Controls.Add(this.tabPageFirewall);
            this.tabControlBase.Controls.Add(this.tabPageSummary);
            this.tabControlBase.Controls.Add(this.tabPageInstallation);
            this.tabControlBase.Controls.Add(this.tabPageSearch);
            this.tabControlBase.Controls.Add(this.tabPageInstallationType);
            this.tabControlBase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlBase.ItemSize = new System.Drawing.Size(72, 18);
            this.tabControlBase.Location = new System.Drawing.Point(0, 64);
            this.tabControlBase.Multiline = true;
            this.tabControlBase.Name = "tabControlBase";
            this.tabControlBase.SelectedIndex = 0;
            this.tabControlBase.Size = new System.Drawing.Size(649, 449);
            this.tabControlBase.TabIndex = 3;
            // 
            // tabPageStart
            // 
            this.tabPageStart.BackColor = System.Drawing.SystemColors.Window;
            this.tabPageStart.Controls.Add(this.panelPageStart);
            this.tabPageStart.Location = new System.Drawing.Point(4, 40);
            this.tabPageStart.Name = "tabPageStart";
            this.tabPageStart.PamInstallationPage = SYBEMEX.Installer.wizardPages.Start;
            this.tabPageStart.Size = new System.Drawing.Size(641, 405);
            this.tabPageStart.TabIndex = 8;
            this.tabPageStart.TabPageClass = null;
            this.tabPageStart.Text = "Start";
            this.tabPageStart.ToolTipText = "Server Installation";
            // 
            // panelPageStart
            // 
            this.panelPageStart.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageStart.Controls.Add(this.panelPageInstall);
            this.panelPageStart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageStart.Location = new System.Drawing.Point(0, 0);
            this.panelPageStart.Name = "panelPageStart";
            this.panelPageStart.Size = new System.Drawing.Size(641, 405);
            this.panelPageStart.TabIndex = 0;
            // 
            // panelPageInstall
            // 
            this.panelPageInstall.Controls.Add(this.richTextBoxLicense);
            this.panelPageInstall.Controls.Add(this.checkBoxAcceptLicense);
            this.panelPageInstall.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageInstall.Location = new System.Drawing.Point(0, 0);
            this.panelPageInstall.MinimumSize = new System.Drawing.Size(480, 350);
            this.panelPageInstall.Name = "panelPageInstall";
            this.panelPageInstall.Size = new System.Drawing.Size(641, 405);
            this.panelPageInstall.TabIndex = 2;
            // 
            // richTextBoxLicense
            // 
            this.richTextBoxLicense.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.richTextBoxLicense.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.richTextBoxLicense.Location = new System.Drawing.Point(8, 4);
            this.richTextBoxLicense.Name = "richTextBoxLicense";
            this.richTextBoxLicense.ReadOnly = true;
            this.richTextBoxLicense.Size = new System.Drawing.Size(630, 340);
            this.richTextBoxLicense.TabIndex = 31;
            this.richTextBoxLicense.Text = "";
            // 
            // checkBoxAcceptLicense
            // 
            this.checkBoxAcceptLicense.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxAcceptLicense.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxAcceptLicense.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBoxAcceptLicense.ForeColor = System.Drawing.Color.Black;
            this.checkBoxAcceptLicense.Location = new System.Drawing.Point(20, 350);
            this.checkBoxAcceptLicense.Name = "checkBoxAcceptLicense";
            this.checkBoxAcceptLicense.Size = new System.Drawing.Size(501, 28);
            this.checkBoxAcceptLicense.TabIndex = 30;
            this.checkBoxAcceptLicense.Text = "I accept the terms of the license agreement.";
            this.checkBoxAcceptLicense.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.checkBoxAcceptLicense.UseVisualStyleBackColor = true;
            this.checkBoxAcceptLicense.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // tabPageComponents
            // 
            this.tabPageComponents.Controls.Add(this.panelPageComponents);
            this.tabPageComponents.Location = new System.Drawing.Point(4, 40);
            this.tabPageComponents.Name = "tabPageComponents";
            this.tabPageComponents.PamInstallationPage = SYBEMEX.Installer.wizardPages.Components;
            this.tabPageComponents.Size = new System.Drawing.Size(641, 405);
            this.tabPageComponents.TabIndex = 10;
            this.tabPageComponents.TabPageClass = null;
            this.tabPageComponents.Text = "Components";
            this.tabPageComponents.ToolTipText = "Installation Components";
            this.tabPageComponents.UseVisualStyleBackColor = true;
            // 
            // panelPageComponents
            // 
            this.panelPageComponents.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageComponents.Controls.Add(this.checkBoxFiles);
            this.panelPageComponents.Controls.Add(this.label9);
            this.panelPageComponents.Controls.Add(this.labelProductDescription);
            this.panelPageComponents.Controls.Add(this.checkBoxExchange);
            this.panelPageComponents.Controls.Add(this.dataGridViewComponents);
            this.panelPageComponents.Controls.Add(this.labelComponents);
            this.panelPageComponents.Controls.Add(this.roundedButtonBaseFolder);
            this.panelPageComponents.Controls.Add(this.labelComponentsFolder);
            this.panelPageComponents.Controls.Add(this.textBoxBaseFolder);
            this.panelPageComponents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageComponents.Location = new System.Drawing.Point(0, 0);
            this.panelPageComponents.Name = "panelPageComponents";
            this.panelPageComponents.Size = new System.Drawing.Size(641, 405);
            this.panelPageComponents.TabIndex = 2;
            // 
            // checkBoxFiles
            // 
            this.checkBoxFiles.AutoSize = true;
            this.checkBoxFiles.Location = new System.Drawing.Point(16, 124);
            this.checkBoxFiles.Name = "checkBoxFiles";
            this.checkBoxFiles.Size = new System.Drawing.Size(244, 17);
            this.checkBoxFiles.TabIndex = 34;
            this.checkBoxFiles.Text = "Install Brabefen Archive Manager Files Edition";
            this.checkBoxFiles.UseVisualStyleBackColor = true;
            this.checkBoxFiles.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // label9
            // 
            this.label9.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.Location = new System.Drawing.Point(8, 295);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(121, 13);
            this.label9.TabIndex = 32;
            this.label9.Tag = "\\";
            this.label9.Text = "Product description:";
            // 
            // labelProductDescription
            // 
            this.labelProductDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelProductDescription.BackColor = System.Drawing.Color.Transparent;
            this.labelProductDescription.Location = new System.Drawing.Point(8, 315);
            this.labelProductDescription.Name = "labelProductDescription";
            this.labelProductDescription.Size = new System.Drawing.Size(616, 45);
            this.labelProductDescription.TabIndex = 31;
            this.labelProductDescription.Text = "Installer was not able to detect required setup comonents.";
            // 
            // checkBoxExchange
            // 
            this.checkBoxExchange.AutoSize = true;
            this.checkBoxExchange.Checked = true;
            this.checkBoxExchange.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxExchange.Location = new System.Drawing.Point(16, 87);
            this.checkBoxExchange.Name = "checkBoxExchange";
            this.checkBoxExchange.Size = new System.Drawing.Size(271, 17);
            this.checkBoxExchange.TabIndex = 33;
            this.checkBoxExchange.Text = "Install Brabefen Archive Manager Exchange Edition";
            this.checkBoxExchange.UseVisualStyleBackColor = true;
            this.checkBoxExchange.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // dataGridViewComponents
            // 
            this.dataGridViewComponents.AllowUserToAddRows = false;
            this.dataGridViewComponents.AllowUserToDeleteRows = false;
            this.dataGridViewComponents.AllowUserToResizeColumns = false;
            this.dataGridViewComponents.AllowUserToResizeRows = false;
            this.dataGridViewComponents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewComponents.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewComponents.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(182)))));
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewComponents.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridViewComponents.ColumnHeadersHeight = 40;
            this.dataGridViewComponents.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewComponents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Allow,
            this.Product,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxColumn4,
            this.Installed,
            this.Eula});
            this.dataGridViewComponents.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(180)))), ((int)(((byte)(219)))));
            this.dataGridViewComponents.Location = new System.Drawing.Point(3, 10);
            this.dataGridViewComponents.Name = "dataGridViewComponents";
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(182)))));
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewComponents.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridViewComponents.RowHeadersVisible = false;
            this.dataGridViewComponents.RowTemplate.Height = 30;
            this.dataGridViewComponents.Size = new System.Drawing.Size(630, 274);
            this.dataGridViewComponents.TabIndex = 30;
            this.dataGridViewComponents.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewComponents_CellClick);
            // 
            // Allow
            // 
            this.Allow.HeaderText = "";
            this.Allow.Name = "Allow";
            this.Allow.Width = 30;
            // 
            // Product
            // 
            this.Product.HeaderText = "Product";
            this.Product.Name = "Product";
            this.Product.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Product.Visible = false;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Component";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn3.Width = 440;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.HeaderText = "Setup version";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn4.Width = 75;
            // 
            // Installed
            // 
            this.Installed.HeaderText = "Installed version";
            this.Installed.Name = "Installed";
            this.Installed.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Installed.Width = 75;
            // 
            // Eula
            // 
            this.Eula.HeaderText = "EULA";
            this.Eula.Name = "Eula";
            this.Eula.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Eula.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.Eula.Visible = false;
            this.Eula.Width = 70;
            // 
            // labelComponents
            // 
            this.labelComponents.AutoSize = true;
            this.labelComponents.Location = new System.Drawing.Point(6, 0);
            this.labelComponents.Name = "labelComponents";
            this.labelComponents.Size = new System.Drawing.Size(143, 13);
            this.labelComponents.TabIndex = 14;
            this.labelComponents.Text = "Available Setup Components";
            // 
            // roundedButtonBaseFolder
            // 
            this.roundedButtonBaseFolder.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.roundedButtonBaseFolder.Location = new System.Drawing.Point(556, 378);
            this.roundedButtonBaseFolder.Name = "roundedButtonBaseFolder";
            this.roundedButtonBaseFolder.Size = new System.Drawing.Size(72, 20);
            this.roundedButtonBaseFolder.TabIndex = 12;
            this.roundedButtonBaseFolder.Tag = "\\\\\\\\\\\\\\\\\\\\\\\\\\";
            this.roundedButtonBaseFolder.Text = "Browse";
            this.roundedButtonBaseFolder.UseVisualStyleBackColor = false;
            this.roundedButtonBaseFolder.Click += new System.EventHandler(this.FolderBrowserDialog);
            // 
            // labelComponentsFolder
            // 
            this.labelComponentsFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelComponentsFolder.AutoSize = true;
            this.labelComponentsFolder.Location = new System.Drawing.Point(13, 382);
            this.labelComponentsFolder.Name = "labelComponentsFolder";
            this.labelComponentsFolder.Size = new System.Drawing.Size(89, 13);
            this.labelComponentsFolder.TabIndex = 11;
            this.labelComponentsFolder.Tag = "\\";
            this.labelComponentsFolder.Text = "Installation folder:";
            // 
            // textBoxBaseFolder
            // 
            this.textBoxBaseFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxBaseFolder.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.textBoxBaseFolder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxBaseFolder.ForeColor = System.Drawing.Color.Black;
            this.textBoxBaseFolder.Location = new System.Drawing.Point(114, 379);
            this.textBoxBaseFolder.Name = "textBoxBaseFolder";
            this.textBoxBaseFolder.ReadOnly = true;
            this.textBoxBaseFolder.Size = new System.Drawing.Size(436, 20);
            this.textBoxBaseFolder.TabIndex = 10;
            this.textBoxBaseFolder.Tag = "\\\\\\\\\\\\";
            // 
            // tabPageLicense
            // 
            this.tabPageLicense.Controls.Add(this.panelLicense);
            this.tabPageLicense.Location = new System.Drawing.Point(4, 40);
            this.tabPageLicense.Name = "tabPageLicense";
            this.tabPageLicense.PamInstallationPage = SYBEMEX.Installer.wizardPages.Prerequisites;
            this.tabPageLicense.Size = new System.Drawing.Size(641, 405);
            this.tabPageLicense.TabIndex = 11;
            this.tabPageLicense.TabPageClass = null;
            this.tabPageLicense.Text = "License";
            this.tabPageLicense.ToolTipText = "Checking Prerequisites";
            this.tabPageLicense.UseVisualStyleBackColor = true;
            // 
            // panelLicense
            // 
            this.panelLicense.BackColor = System.Drawing.SystemColors.Window;
            this.panelLicense.Controls.Add(this.prerequisitesControl);
            this.panelLicense.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelLicense.Location = new System.Drawing.Point(0, 0);
            this.panelLicense.Name = "panelLicense";
            this.panelLicense.Size = new System.Drawing.Size(641, 405);
            this.panelLicense.TabIndex = 0;
            // 
            // prerequisitesControl
            // 
            this.prerequisitesControl.BackColor = System.Drawing.SystemColors.Window;
            this.prerequisitesControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.prerequisitesControl.Location = new System.Drawing.Point(0, 0);
            this.prerequisitesControl.Name = "prerequisitesControl";
            this.prerequisitesControl.Size = new System.Drawing.Size(641, 405);
            this.prerequisitesControl.TabIndex = 0;
            // 
            // tabPageSuperUser
            // 
            this.tabPageSuperUser.Controls.Add(this.panelPageSuperuser);
            this.tabPageSuperUser.Location = new System.Drawing.Point(4, 40);
            this.tabPageSuperUser.Name = "tabPageSuperUser";
            this.tabPageSuperUser.PamInstallationPage = SYBEMEX.Installer.wizardPages.Superuser;
            this.tabPageSuperUser.Size = new System.Drawing.Size(641, 405);
            this.tabPageSuperUser.TabIndex = 16;
            this.tabPageSuperUser.TabPageClass = null;
            this.tabPageSuperUser.Text = "Superuser";
            this.tabPageSuperUser.ToolTipText = "Superuser Account";
            this.tabPageSuperUser.UseVisualStyleBackColor = true;
            // 
            // panelPageSuperuser
            // 
            this.panelPageSuperuser.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageSuperuser.Controls.Add(this.label14);
            this.panelPageSuperuser.Controls.Add(this.buttonSearchAD);
            this.panelPageSuperuser.Controls.Add(this.labelSuperUserHeader);
            this.panelPageSuperuser.Controls.Add(this.textBoxUser);
            this.panelPageSuperuser.Controls.Add(this.textBoxPassword2);
            this.panelPageSuperuser.Controls.Add(this.label2);
            this.panelPageSuperuser.Controls.Add(this.label3);
            this.panelPageSuperuser.Controls.Add(this.label1);
            this.panelPageSuperuser.Controls.Add(this.textBoxPassword);
            this.panelPageSuperuser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageSuperuser.Location = new System.Drawing.Point(0, 0);
            this.panelPageSuperuser.Name = "panelPageSuperuser";
            this.panelPageSuperuser.Size = new System.Drawing.Size(641, 405);
            this.panelPageSuperuser.TabIndex = 9;
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(12, 392);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(589, 41);
            this.label14.TabIndex = 8;
            this.label14.Text = resources.GetString("label14.Text");
            // 
            // buttonSearchAD
            // 
            this.buttonSearchAD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearchAD.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonSearchAD.Location = new System.Drawing.Point(501, 110);
            this.buttonSearchAD.Name = "buttonSearchAD";
            this.buttonSearchAD.Size = new System.Drawing.Size(72, 20);
            this.buttonSearchAD.TabIndex = 3;
            this.buttonSearchAD.Text = "Browse AD";
            this.buttonSearchAD.UseVisualStyleBackColor = false;
            this.buttonSearchAD.Visible = false;
            // 
            // labelSuperUserHeader
            // 
            this.labelSuperUserHeader.Location = new System.Drawing.Point(12, 20);
            this.labelSuperUserHeader.Name = "labelSuperUserHeader";
            this.labelSuperUserHeader.Size = new System.Drawing.Size(589, 41);
            this.labelSuperUserHeader.TabIndex = 7;
            this.labelSuperUserHeader.Text = resources.GetString("labelSuperUserHeader.Text");
            // 
            // textBoxUser
            // 
            this.textBoxUser.Location = new System.Drawing.Point(176, 85);
            this.textBoxUser.Name = "textBoxUser";
            this.textBoxUser.Size = new System.Drawing.Size(201, 20);
            this.textBoxUser.TabIndex = 0;
            // 
            // textBoxPassword2
            // 
            this.textBoxPassword2.Location = new System.Drawing.Point(176, 139);
            this.textBoxPassword2.Name = "textBoxPassword2";
            this.textBoxPassword2.PasswordChar = '*';
            this.textBoxPassword2.Size = new System.Drawing.Size(201, 20);
            this.textBoxPassword2.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 115);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Password:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 142);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(95, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Re-type password:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 88);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(155, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Superuser name (domain\\user):";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(176, 112);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(201, 20);
            this.textBoxPassword.TabIndex = 2;
            // 
            // tabPageDatabase
            // 
            this.tabPageDatabase.Controls.Add(this.panelPageDatabase);
            this.tabPageDatabase.Location = new System.Drawing.Point(4, 40);
            this.tabPageDatabase.Name = "tabPageDatabase";
            this.tabPageDatabase.PamInstallationPage = SYBEMEX.Installer.wizardPages.DatabaseEngine;
            this.tabPageDatabase.Size = new System.Drawing.Size(641, 405);
            this.tabPageDatabase.TabIndex = 15;
            this.tabPageDatabase.TabPageClass = null;
            this.tabPageDatabase.Text = "Database";
            this.tabPageDatabase.ToolTipText = "Database Engine";
            this.tabPageDatabase.UseVisualStyleBackColor = true;
            // 
            // panelPageDatabase
            // 
            this.panelPageDatabase.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageDatabase.Controls.Add(this.radioButtonOracle);
            this.panelPageDatabase.Controls.Add(this.radioButtonAzureSQL);
            this.panelPageDatabase.Controls.Add(this.radioButtonMSSQL);
            this.panelPageDatabase.Controls.Add(this.labelDatabaseEngine);
            this.panelPageDatabase.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageDatabase.Location = new System.Drawing.Point(0, 0);
            this.panelPageDatabase.Name = "panelPageDatabase";
            this.panelPageDatabase.Size = new System.Drawing.Size(641, 405);
            this.panelPageDatabase.TabIndex = 0;
            // 
            // radioButtonOracle
            // 
            this.radioButtonOracle.Location = new System.Drawing.Point(62, 162);
            this.radioButtonOracle.Name = "radioButtonOracle";
            this.radioButtonOracle.Size = new System.Drawing.Size(126, 17);
            this.radioButtonOracle.TabIndex = 28;
            this.radioButtonOracle.Text = "Oracle";
            this.radioButtonOracle.UseVisualStyleBackColor = true;
            // 
            // radioButtonAzureSQL
            // 
            this.radioButtonAzureSQL.Enabled = false;
            this.radioButtonAzureSQL.Location = new System.Drawing.Point(62, 124);
            this.radioButtonAzureSQL.Name = "radioButtonAzureSQL";
            this.radioButtonAzureSQL.Size = new System.Drawing.Size(126, 17);
            this.radioButtonAzureSQL.TabIndex = 27;
            this.radioButtonAzureSQL.Text = "Azure SQL Server";
            this.radioButtonAzureSQL.UseVisualStyleBackColor = true;
            // 
            // radioButtonMSSQL
            // 
            this.radioButtonMSSQL.AutoSize = true;
            this.radioButtonMSSQL.Checked = true;
            this.radioButtonMSSQL.Location = new System.Drawing.Point(62, 90);
            this.radioButtonMSSQL.Name = "radioButtonMSSQL";
            this.radioButtonMSSQL.Size = new System.Drawing.Size(126, 17);
            this.radioButtonMSSQL.TabIndex = 26;
            this.radioButtonMSSQL.TabStop = true;
            this.radioButtonMSSQL.Text = "Microsoft SQL Server";
            this.radioButtonMSSQL.UseVisualStyleBackColor = true;
            // 
            // labelDatabaseEngine
            // 
            this.labelDatabaseEngine.Location = new System.Drawing.Point(21, 20);
            this.labelDatabaseEngine.Name = "labelDatabaseEngine";
            this.labelDatabaseEngine.Size = new System.Drawing.Size(467, 38);
            this.labelDatabaseEngine.TabIndex = 8;
            this.labelDatabaseEngine.Text = "Archive Manager and its related applications can store metadata in various databas" +
    "e engines. \r\nPlease select the database engine you would like to use.";
            // 
            // tabPageDatabaseConnection
            // 
            this.tabPageDatabaseConnection.Controls.Add(this.panelSQL);
            this.tabPageDatabaseConnection.Location = new System.Drawing.Point(4, 40);
            this.tabPageDatabaseConnection.Name = "tabPageDatabaseConnection";
            this.tabPageDatabaseConnection.PamInstallationPage = SYBEMEX.Installer.wizardPages.DatabaseConnection;
            this.tabPageDatabaseConnection.Size = new System.Drawing.Size(641, 405);
            this.tabPageDatabaseConnection.TabIndex = 17;
            this.tabPageDatabaseConnection.TabPageClass = null;
            this.tabPageDatabaseConnection.Text = "Database connection";
            this.tabPageDatabaseConnection.ToolTipText = "Database Server Connection";
            this.tabPageDatabaseConnection.UseVisualStyleBackColor = true;
            // 
            // panelSQL
            // 
            this.panelSQL.BackColor = System.Drawing.SystemColors.Window;
            this.panelSQL.Controls.Add(this.dataGridViewDB);
            this.panelSQL.Controls.Add(this.propertyGridDB);
            this.panelSQL.Controls.Add(this.label11);
            this.panelSQL.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelSQL.Location = new System.Drawing.Point(0, 0);
            this.panelSQL.Name = "panelSQL";
            this.panelSQL.Size = new System.Drawing.Size(641, 405);
            this.panelSQL.TabIndex = 5;
            // 
            // dataGridViewDB
            // 
            this.dataGridViewDB.AllowUserToAddRows = false;
            this.dataGridViewDB.AllowUserToDeleteRows = false;
            this.dataGridViewDB.AllowUserToResizeColumns = false;
            this.dataGridViewDB.AllowUserToResizeRows = false;
            this.dataGridViewDB.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewDB.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewDB.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(182)))));
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            dataGridViewCellStyle5.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewDB.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.dataGridViewDB.ColumnHeadersHeight = 40;
            this.dataGridViewDB.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewDB.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Application,
            this.SQLServer,
            this.Valid,
            this.InternalName});
            this.dataGridViewDB.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(180)))), ((int)(((byte)(219)))));
            this.dataGridViewDB.Location = new System.Drawing.Point(3, 31);
            this.dataGridViewDB.MultiSelect = false;
            this.dataGridViewDB.Name = "dataGridViewDB";
            this.dataGridViewDB.RowHeadersVisible = false;
            this.dataGridViewDB.RowTemplate.Height = 30;
            this.dataGridViewDB.Size = new System.Drawing.Size(635, 138);
            this.dataGridViewDB.TabIndex = 15;
            this.dataGridViewDB.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDB_CellEndEdit);
            this.dataGridViewDB.SelectionChanged += new System.EventHandler(this.dataGridViewDB_SelectionChanged);
            // 
            // Application
            // 
            this.Application.HeaderText = "Component";
            this.Application.Name = "Application";
            this.Application.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Application.Width = 400;
            // 
            // SQLServer
            // 
            this.SQLServer.HeaderText = "DB Server";
            this.SQLServer.Name = "SQLServer";
            this.SQLServer.ReadOnly = true;
            this.SQLServer.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Valid
            // 
            this.Valid.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Valid.HeaderText = "Is Connection Valid";
            this.Valid.Name = "Valid";
            this.Valid.ReadOnly = true;
            this.Valid.Visible = false;
            this.Valid.Width = 130;
            // 
            // InternalName
            // 
            this.InternalName.HeaderText = "InternalName";
            this.InternalName.Name = "InternalName";
            this.InternalName.ReadOnly = true;
            this.InternalName.Visible = false;
            this.InternalName.Width = 50;
            // 
            // propertyGridDB
            // 
            this.propertyGridDB.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.propertyGridDB.Location = new System.Drawing.Point(0, 169);
            this.propertyGridDB.Name = "propertyGridDB";
            this.propertyGridDB.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGridDB.Size = new System.Drawing.Size(641, 236);
            this.propertyGridDB.TabIndex = 14;
            this.propertyGridDB.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridDB_PropertyValueChanged);
            // 
            // label11
            // 
            this.label11.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label11.Location = new System.Drawing.Point(3, 1);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(548, 27);
            this.label11.TabIndex = 1;
            this.label11.Text = "Please fill in all values which will be used to create a connection to your Datab" +
    "ase Server.";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tabPageHSM
            // 
            this.tabPageHSM.Controls.Add(this.panelPageHSM);
            this.tabPageHSM.Location = new System.Drawing.Point(4, 40);
            this.tabPageHSM.Name = "tabPageHSM";
            this.tabPageHSM.PamInstallationPage = SYBEMEX.Installer.wizardPages.HSM;
            this.tabPageHSM.Size = new System.Drawing.Size(641, 405);
            this.tabPageHSM.TabIndex = 12;
            this.tabPageHSM.TabPageClass = null;
            this.tabPageHSM.Text = "HSM";
            this.tabPageHSM.ToolTipText = "Hierarchical Storage Manager Settings";
            this.tabPageHSM.UseVisualStyleBackColor = true;
            // 
            // panelPageHSM
            // 
            this.panelPageHSM.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageHSM.Controls.Add(this.label6);
            this.panelPageHSM.Controls.Add(this.dataGridViewHSM);
            this.panelPageHSM.Controls.Add(this.panelHSMLocalInstallation);
            this.panelPageHSM.Controls.Add(this.labelHSM);
            this.panelPageHSM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageHSM.Location = new System.Drawing.Point(0, 0);
            this.panelPageHSM.MinimumSize = new System.Drawing.Size(490, 278);
            this.panelPageHSM.Name = "panelPageHSM";
            this.panelPageHSM.Size = new System.Drawing.Size(641, 405);
            this.panelPageHSM.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(10, 64);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(228, 13);
            this.label6.TabIndex = 27;
            this.label6.Text = "HSM  settings for installed components";
            // 
            // dataGridViewHSM
            // 
            this.dataGridViewHSM.AllowUserToAddRows = false;
            this.dataGridViewHSM.AllowUserToDeleteRows = false;
            this.dataGridViewHSM.AllowUserToResizeColumns = false;
            this.dataGridViewHSM.AllowUserToResizeRows = false;
            this.dataGridViewHSM.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewHSM.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewHSM.BorderStyle = System.Windows.Forms.BorderStyle.None;
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(106)))), ((int)(((byte)(182)))));
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            dataGridViewCellStyle6.ForeColor = System.Drawing.Color.White;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewHSM.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle6;
            this.dataGridViewHSM.ColumnHeadersHeight = 35;
            this.dataGridViewHSM.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewHSM.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            this.dataGridViewHSM.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(180)))), ((int)(((byte)(219)))));
            this.dataGridViewHSM.Location = new System.Drawing.Point(9, 82);
            this.dataGridViewHSM.Name = "dataGridViewHSM";
            this.dataGridViewHSM.RowHeadersVisible = false;
            this.dataGridViewHSM.Size = new System.Drawing.Size(625, 102);
            this.dataGridViewHSM.TabIndex = 28;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "Component";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.Width = 300;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "HSM server name";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Width = 322;
            // 
            // panelHSMLocalInstallation
            // 
            this.panelHSMLocalInstallation.Controls.Add(this.panelNewHSMRequiredInformation);
            this.panelHSMLocalInstallation.Controls.Add(this.textBoxHSMServer);
            this.panelHSMLocalInstallation.Controls.Add(this.label5);
            this.panelHSMLocalInstallation.Controls.Add(this.labelHSMServer);
            this.panelHSMLocalInstallation.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelHSMLocalInstallation.Location = new System.Drawing.Point(0, 202);
            this.panelHSMLocalInstallation.Name = "panelHSMLocalInstallation";
            this.panelHSMLocalInstallation.Size = new System.Drawing.Size(641, 203);
            this.panelHSMLocalInstallation.TabIndex = 24;
            // 
            // panelNewHSMRequiredInformation
            // 
            this.panelNewHSMRequiredInformation.Controls.Add(this.roundedButtonHSMBrowse);
            this.panelNewHSMRequiredInformation.Controls.Add(this.label4);
            this.panelNewHSMRequiredInformation.Controls.Add(this.textBoxHSMStoreName);
            this.panelNewHSMRequiredInformation.Controls.Add(this.textBoxHSMStorePath);
            this.panelNewHSMRequiredInformation.Controls.Add(this.labelHSMStoreName);
            this.panelNewHSMRequiredInformation.Controls.Add(this.labelHSMStorePath);
            this.panelNewHSMRequiredInformation.Controls.Add(this.labelHSMSchemaName);
            this.panelNewHSMRequiredInformation.Controls.Add(this.textBoxHSMSchemaName);
            this.panelNewHSMRequiredInformation.Location = new System.Drawing.Point(0, 49);
            this.panelNewHSMRequiredInformation.Name = "panelNewHSMRequiredInformation";
            this.panelNewHSMRequiredInformation.Size = new System.Drawing.Size(628, 100);
            this.panelNewHSMRequiredInformation.TabIndex = 22;
            // 
            // roundedButtonHSMBrowse
            // 
            this.roundedButtonHSMBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.roundedButtonHSMBrowse.BackColor = System.Drawing.Color.Transparent;
            this.roundedButtonHSMBrowse.Location = new System.Drawing.Point(530, 47);
            this.roundedButtonHSMBrowse.Name = "roundedButtonHSMBrowse";
            this.roundedButtonHSMBrowse.Size = new System.Drawing.Size(84, 20);
            this.roundedButtonHSMBrowse.TabIndex = 12;
            this.roundedButtonHSMBrowse.Text = "Browse";
            this.roundedButtonHSMBrowse.UseVisualStyleBackColor = false;
            this.roundedButtonHSMBrowse.Click += new System.EventHandler(this.FolderBrowserDialog);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(9, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(544, 20);
            this.label4.TabIndex = 21;
            this.label4.Text = "Please select a location for the HSM folder which is large enough to handle all o" +
    "f the content you wish to archive. ";
            // 
            // textBoxHSMStoreName
            // 
            this.textBoxHSMStoreName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHSMStoreName.Location = new System.Drawing.Point(109, 3);
            this.textBoxHSMStoreName.MaxLength = 32;
            this.textBoxHSMStoreName.Name = "textBoxHSMStoreName";
            this.textBoxHSMStoreName.Size = new System.Drawing.Size(198, 20);
            this.textBoxHSMStoreName.TabIndex = 14;
            this.textBoxHSMStoreName.Text = "FilesStore";
            // 
            // textBoxHSMStorePath
            // 
            this.textBoxHSMStorePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHSMStorePath.Location = new System.Drawing.Point(109, 48);
            this.textBoxHSMStorePath.Name = "textBoxHSMStorePath";
            this.textBoxHSMStorePath.ReadOnly = true;
            this.textBoxHSMStorePath.Size = new System.Drawing.Size(417, 20);
            this.textBoxHSMStorePath.TabIndex = 10;
            this.textBoxHSMStorePath.Text = "C:\\HSM";
            // 
            // labelHSMStoreName
            // 
            this.labelHSMStoreName.AutoSize = true;
            this.labelHSMStoreName.Location = new System.Drawing.Point(9, 6);
            this.labelHSMStoreName.Name = "labelHSMStoreName";
            this.labelHSMStoreName.Size = new System.Drawing.Size(64, 13);
            this.labelHSMStoreName.TabIndex = 15;
            this.labelHSMStoreName.Text = "Store name:";
            // 
            // labelHSMStorePath
            // 
            this.labelHSMStorePath.AutoSize = true;
            this.labelHSMStorePath.Location = new System.Drawing.Point(7, 51);
            this.labelHSMStorePath.Name = "labelHSMStorePath";
            this.labelHSMStorePath.Size = new System.Drawing.Size(64, 13);
            this.labelHSMStorePath.TabIndex = 11;
            this.labelHSMStorePath.Text = "Store folder:";
            // 
            // labelHSMSchemaName
            // 
            this.labelHSMSchemaName.AutoSize = true;
            this.labelHSMSchemaName.Location = new System.Drawing.Point(322, 6);
            this.labelHSMSchemaName.Name = "labelHSMSchemaName";
            this.labelHSMSchemaName.Size = new System.Drawing.Size(78, 13);
            this.labelHSMSchemaName.TabIndex = 17;
            this.labelHSMSchemaName.Text = "Schema name:";
            // 
            // textBoxHSMSchemaName
            // 
            this.textBoxHSMSchemaName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHSMSchemaName.Location = new System.Drawing.Point(400, 3);
            this.textBoxHSMSchemaName.MaxLength = 32;
            this.textBoxHSMSchemaName.Name = "textBoxHSMSchemaName";
            this.textBoxHSMSchemaName.Size = new System.Drawing.Size(218, 20);
            this.textBoxHSMSchemaName.TabIndex = 16;
            this.textBoxHSMSchemaName.Text = "FilesSchema";
            // 
            // textBoxHSMServer
            // 
            this.textBoxHSMServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxHSMServer.Location = new System.Drawing.Point(109, 23);
            this.textBoxHSMServer.Name = "textBoxHSMServer";
            this.textBoxHSMServer.Size = new System.Drawing.Size(230, 20);
            this.textBoxHSMServer.TabIndex = 18;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(11, 3);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(134, 13);
            this.label5.TabIndex = 26;
            this.label5.Text = "Local HSM installation";
            // 
            // labelHSMServer
            // 
            this.labelHSMServer.AutoSize = true;
            this.labelHSMServer.Location = new System.Drawing.Point(11, 26);
            this.labelHSMServer.Name = "labelHSMServer";
            this.labelHSMServer.Size = new System.Drawing.Size(66, 13);
            this.labelHSMServer.TabIndex = 19;
            this.labelHSMServer.Text = "HSM server:";
            // 
            // labelHSM
            // 
            this.labelHSM.Location = new System.Drawing.Point(10, 15);
            this.labelHSM.Name = "labelHSM";
            this.labelHSM.Size = new System.Drawing.Size(499, 48);
            this.labelHSM.TabIndex = 20;
            this.labelHSM.Text = resources.GetString("labelHSM.Text");
            // 
            // tabPageFirewall
            // 
            this.tabPageFirewall.Controls.Add(this.panelPageFirewall);
            this.tabPageFirewall.Location = new System.Drawing.Point(4, 40);
            this.tabPageFirewall.Name = "tabPageFirewall";
            this.tabPageFirewall.PamInstallationPage = SYBEMEX.Installer.wizardPages.Firewall;
            this.tabPageFirewall.Size = new System.Drawing.Size(641, 405);
            this.tabPageFirewall.TabIndex = 13;
            this.tabPageFirewall.TabPageClass = null;
            this.tabPageFirewall.Text = "Firewall";
            this.tabPageFirewall.ToolTipText = "Firewall Settings";
            this.tabPageFirewall.UseVisualStyleBackColor = true;
            // 
            // panelPageFirewall
            // 
            this.panelPageFirewall.BackColor = System.Drawing.SystemColors.Window;
            this.panelPageFirewall.Controls.Add(this.labelFirewallExceptionDescription);
            this.panelPageFirewall.Controls.Add(this.checkBoxAllowFirewallExceptions);
            this.panelPageFirewall.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageFirewall.Location = new System.Drawing.Point(0, 0);
            this.panelPageFirewall.MinimumSize = new System.Drawing.Size(490, 278);
            this.panelPageFirewall.Name = "panelPageFirewall";
            this.panelPageFirewall.Size = new System.Drawing.Size(641, 405);
            this.panelPageFirewall.TabIndex = 1;
            // 
            // labelFirewallExceptionDescription
            // 
            this.labelFirewallExceptionDescription.Location = new System.Drawing.Point(50, 66);
            this.labelFirewallExceptionDescription.Name = "labelFirewallExceptionDescription";
            this.labelFirewallExceptionDescription.Size = new System.Drawing.Size(424, 187);
            this.labelFirewallExceptionDescription.TabIndex = 2;
            this.labelFirewallExceptionDescription.Text = "Installation package will instruct the installers to modify the firewall setting. " +
    "This will ensure that the components can communicate with each other even the f" +
    "irewall is turned on.";
            // 
            // checkBoxAllowFirewallExceptions
            // 
            this.checkBoxAllowFirewallExceptions.AutoSize = true;
            this.checkBoxAllowFirewallExceptions.Checked = true;
            this.checkBoxAllowFirewallExceptions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAllowFirewallExceptions.Location = new System.Drawing.Point(31, 33);
            this.checkBoxAllowFirewallExceptions.Name = "checkBoxAllowFirewallExceptions";
            this.checkBoxAllowFirewallExceptions.Size = new System.Drawing.Size(291, 17);
            this.checkBoxAllowFirewallExceptions.TabIndex = 1;
            this.checkBoxAllowFirewallExceptions.Text = "Allow installation package to change the firewall settings";
            this.checkBoxAllowFirewallExceptions.UseVisualStyleBackColor = true;
            this.checkBoxAllowFirewallExceptions.CheckedChanged += new System.EventHandler(this.checkBoxAllowFirewallExceptions_CheckedChanged);
            // 
            // tabPageSummary
            // 
            this.tabPageSummary.BackColor = System.Drawing.SystemColors.Window;
            this.tabPageSummary.Controls.Add(this.panelPageSummary);
            this.tabPageSummary.Location = new System.Drawing.Point(4, 40);
            this.tabPageSummary.Name = "tabPageSummary";
            this.tabPageSummary.PamInstallationPage = SYBEMEX.Installer.wizardPages.Summary;
            this.tabPageSummary.Size = new System.Drawing.Size(641, 405);
            this.tabPageSummary.TabIndex = 9;
            this.tabPageSummary.TabPageClass = null;
            this.tabPageSummary.Text = "Summary";
            this.tabPageSummary.ToolTipText = "Summary Installation";
            // 
            // panelPageSummary
            // 
            this.panelPageSummary.Controls.Add(this.textBoxSummary);
            this.panelPageSummary.Controls.Add(this.label13);
            this.panelPageSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelPageSummary.Location = new System.Drawing.Point(0, 0);
            this.panelPageSummary.Name = "panelPageSummary";
            this.panelPageSummary.Size = new System.Drawing.Size(641, 405);
            this.panelPageSummary.TabIndex = 0;
            // 
            // textBoxSummary
            // 
            this.textBoxSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxSummary.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxSummary.Location = new System.Drawing.Point(6, 28);
            this.textBoxSummary.Multiline = true;
            this.textBoxSummary.Name = "textBoxSummary";
            this.textBoxSummary.ReadOnly = true;
            this.textBoxSummary.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSummary.Size = new System.Drawing.Size(620, 346);
            this.textBoxSummary.TabIndex = 2;
            // 
            // label13
            // 
            this.label13.Location = new System.Drawing.Point(3, 2);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(461, 31);
            this.label13.TabIndex = 1;
            this.label13.Text = "This is the installation summary.";
            // 
            // tabPageInstallation
            // 
            this.tabPageInstallation.Controls.Add(this.panel1);
            this.tabPageInstallation.Location = new System.Drawing.Point(4, 40);
            this.tabPageInstallation.Name = "tabPageInstallation";
            this.tabPageInstallation.PamInstallationPage = SYBEMEX.Installer.wizardPages.Installation;
            this.tabPageInstallation.Size = new System.Drawing.Size(641, 405);
            this.tabPageInstallation.TabIndex = 14;
            this.tabPageInstallation.TabPageClass = null;
            this.tabPageInstallation.Text = "Installation";
            this.tabPageInstallation.ToolTipText = "Installation";
            this.tabPageInstallation.UseVisualStyleBackColor = true;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Window;
            this.panel1.Controls.Add(this.statusReport);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(641, 405);
            this.panel1.TabIndex = 0;
            // 
            // statusReport
            // 
            this.statusReport.AutoScroll = true;
            this.statusReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusReport.Location = new System.Drawing.Point(0, 0);
            this.statusReport.Name = "statusReport";
            this.statusReport.Size = new System.Drawing.Size(641, 405);
            this.statusReport.TabIndex = 9;
            this.statusReport.Text = "statusReport1";
            // 
            // tabPageSearch
            // 
            this.tabPageSearch.BackColor = System.Drawing.SystemColors.Window;
            this.tabPageSearch.Controls.Add(this.panelSearch);
            this.tabPageSearch.Controls.Add(this.panel2);
            this.tabPageSearch.Location = new System.Drawing.Point(4, 40);
            this.tabPageSearch.Name = "tabPageSearch";
            this.tabPageSearch.PamInstallationPage = SYBEMEX.Installer.wizardPages.Fulltext;
            this.tabPageSearch.Size = new System.Drawing.Size(641, 405);
            this.tabPageSearch.TabIndex = 18;
            this.tabPageSearch.TabPageClass = null;
            this.tabPageSearch.Text = "Search";
            this.tabPageSearch.ToolTipText = "Please select the type of installation";
            // 
            // panelSearch
            // 
            this.panelSearch.Controls.Add(this.label12);
            this.panelSearch.Controls.Add(this.panelLuceneSearch);
            this.panelSearch.Controls.Add(this.radioButtonFTService);
            this.panelSearch.Controls.Add(this.radioButtonMSSearch);
            this.panelSearch.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelSearch.Location = new System.Drawing.Point(0, 53);
            this.panelSearch.Name = "panelSearch";
            this.panelSearch.Size = new System.Drawing.Size(641, 266);
            this.panelSearch.TabIndex = 31;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(14, 12);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(162, 13);
            this.label12.TabIndex = 35;
            this.label12.Text = "Archive Manager Search Server:";
            // 
            // panelLuceneSearch
            // 
            this.panelLuceneSearch.Controls.Add(this.labelIndex);
            this.panelLuceneSearch.Controls.Add(this.labelPAMSearch);
            this.panelLuceneSearch.Controls.Add(this.buttonFTIndexFiles);
            this.panelLuceneSearch.Controls.Add(this.buttonSearchCache);
            this.panelLuceneSearch.Controls.Add(this.textBoxFTIndex);
            this.panelLuceneSearch.Controls.Add(this.textBoxFTIndexFiles);
            this.panelLuceneSearch.Controls.Add(this.labelSearchCache);
            this.panelLuceneSearch.Controls.Add(this.buttonFTIndex);
            this.panelLuceneSearch.Controls.Add(this.textBoxSearchCache);
            this.panelLuceneSearch.Controls.Add(this.labelSearchCacheNote);
            this.panelLuceneSearch.Controls.Add(this.label7);
            this.panelLuceneSearch.Location = new System.Drawing.Point(3, 33);
            this.panelLuceneSearch.Name = "panelLuceneSearch";
            this.panelLuceneSearch.Size = new System.Drawing.Size(563, 186);
            this.panelLuceneSearch.TabIndex = 34;
            // 
            // labelIndex
            // 
            this.labelIndex.AutoSize = true;
            this.labelIndex.Location = new System.Drawing.Point(28, 39);
            this.labelIndex.Name = "labelIndex";
            this.labelIndex.Size = new System.Drawing.Size(235, 13);
            this.labelIndex.TabIndex = 24;
            this.labelIndex.Text = "Archive Manager Exchange Edition Index folder:";
            // 
            // labelPAMSearch
            // 
            this.labelPAMSearch.Location = new System.Drawing.Point(20, 0);
            this.labelPAMSearch.Name = "labelPAMSearch";
            this.labelPAMSearch.Size = new System.Drawing.Size(514, 39);
            this.labelPAMSearch.TabIndex = 25;
            this.labelPAMSearch.Text = "Please select a location for the index folder which is large enough to handle all" +
    "\r\n of the content you wish to index (approx. 10-20% of archived data)";
            // 
            // buttonFTIndexFiles
            // 
            this.buttonFTIndexFiles.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFTIndexFiles.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonFTIndexFiles.Location = new System.Drawing.Point(470, 94);
            this.buttonFTIndexFiles.Name = "buttonFTIndexFiles";
            this.buttonFTIndexFiles.Size = new System.Drawing.Size(84, 20);
            this.buttonFTIndexFiles.TabIndex = 33;
            this.buttonFTIndexFiles.Tag = "\\\\\\\\\\\\\\\\\\\\\\\\\\";
            this.buttonFTIndexFiles.Text = "Browse";
            this.buttonFTIndexFiles.UseVisualStyleBackColor = false;
            this.buttonFTIndexFiles.Click += new System.EventHandler(this.FolderBrowserDialog);
            // 
            // buttonSearchCache
            // 
            this.buttonSearchCache.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearchCache.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonSearchCache.Location = new System.Drawing.Point(469, 150);
            this.buttonSearchCache.Name = "buttonSearchCache";
            this.buttonSearchCache.Size = new System.Drawing.Size(84, 20);
            this.buttonSearchCache.TabIndex = 30;
            this.buttonSearchCache.Tag = "\\\\\\\\\\\\\\\\\\\\\\\\\\";
            this.buttonSearchCache.Text = "Browse";
            this.buttonSearchCache.UseVisualStyleBackColor = false;
            this.buttonSearchCache.Click += new System.EventHandler(this.FolderBrowserDialog);
            // 
            // textBoxFTIndex
            // 
            this.textBoxFTIndex.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFTIndex.Location = new System.Drawing.Point(109, 55);
            this.textBoxFTIndex.Name = "textBoxFTIndex";
            this.textBoxFTIndex.ReadOnly = true;
            this.textBoxFTIndex.Size = new System.Drawing.Size(355, 20);
            this.textBoxFTIndex.TabIndex = 23;
            // 
            // textBoxFTIndexFiles
            // 
            this.textBoxFTIndexFiles.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFTIndexFiles.Location = new System.Drawing.Point(109, 96);
            this.textBoxFTIndexFiles.Name = "textBoxFTIndexFiles";
            this.textBoxFTIndexFiles.ReadOnly = true;
            this.textBoxFTIndexFiles.Size = new System.Drawing.Size(355, 20);
            this.textBoxFTIndexFiles.TabIndex = 31;
            // 
            // labelSearchCache
            // 
            this.labelSearchCache.AutoSize = true;
            this.labelSearchCache.Location = new System.Drawing.Point(31, 155);
            this.labelSearchCache.Name = "labelSearchCache";
            this.labelSearchCache.Size = new System.Drawing.Size(77, 13);
            this.labelSearchCache.TabIndex = 27;
            this.labelSearchCache.Text = "Search cache:";
            // 
            // buttonFTIndex
            // 
            this.buttonFTIndex.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonFTIndex.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.buttonFTIndex.Location = new System.Drawing.Point(470, 53);
            this.buttonFTIndex.Name = "buttonFTIndex";
            this.buttonFTIndex.Size = new System.Drawing.Size(84, 20);
            this.buttonFTIndex.TabIndex = 29;
            this.buttonFTIndex.Tag = "\\\\\\\\\\\\\\\\\\\\\\\\\\";
            this.buttonFTIndex.Text = "Browse";
            this.buttonFTIndex.UseVisualStyleBackColor = false;
            this.buttonFTIndex.Click += new System.EventHandler(this.FolderBrowserDialog);
            // 
            // textBoxSearchCache
            // 
            this.textBoxSearchCache.Location = new System.Drawing.Point(112, 152);
            this.textBoxSearchCache.Name = "textBoxSearchCache";
            this.textBoxSearchCache.ReadOnly = true;
            this.textBoxSearchCache.Size = new System.Drawing.Size(351, 20);
            this.textBoxSearchCache.TabIndex = 26;
            // 
            // labelSearchCacheNote
            // 
            this.labelSearchCacheNote.Location = new System.Drawing.Point(20, 119);
            this.labelSearchCacheNote.Name = "labelSearchCacheNote";
            this.labelSearchCacheNote.Size = new System.Drawing.Size(528, 28);
            this.labelSearchCacheNote.TabIndex = 28;
            this.labelSearchCacheNote.Text = "Please select a location for the search cache folder. This folder is used for spe" +
    "eding up the search process. It can grow up to a few GB depending on the amount " +
    "of indexed data.";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(28, 78);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(208, 13);
            this.label7.TabIndex = 32;
            this.label7.Text = "Archive Manager Files Edition Index folder:";
            // 
            // radioButtonFTService
            // 
            this.radioButtonFTService.AutoSize = true;
            this.radioButtonFTService.Checked = true;
            this.radioButtonFTService.Location = new System.Drawing.Point(13, 10);
            this.radioButtonFTService.Name = "radioButtonFTService";
            this.radioButtonFTService.Size = new System.Drawing.Size(177, 17);
            this.radioButtonFTService.TabIndex = 22;
            this.radioButtonFTService.TabStop = true;
            this.radioButtonFTService.Text = "Archive Manager Search Server";
            this.radioButtonFTService.UseVisualStyleBackColor = true;
            this.radioButtonFTService.Visible = false;
            this.radioButtonFTService.CheckedChanged += new System.EventHandler(this.fulltextSearchComponentChange);
            // 
            // radioButtonMSSearch
            // 
            this.radioButtonMSSearch.AutoSize = true;
            this.radioButtonMSSearch.Location = new System.Drawing.Point(13, 241);
            this.radioButtonMSSearch.Name = "radioButtonMSSearch";
            this.radioButtonMSSearch.Size = new System.Drawing.Size(209, 17);
            this.radioButtonMSSearch.TabIndex = 21;
            this.radioButtonMSSearch.Text = "MS Search or SharePoint 2010 Search";
            this.radioButtonMSSearch.UseVisualStyleBackColor = true;
            this.radioButtonMSSearch.Visible = false;
            this.radioButtonMSSearch.CheckedChanged += new System.EventHandler(this.fulltextSearchComponentChange);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.txtSearchServer);
            this.panel2.Controls.Add(this.label10);
            this.panel2.Controls.Add(this.label8);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(641, 53);
            this.panel2.TabIndex = 33;
            // 
            // txtSearchServer
            // 
            this.txtSearchServer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearchServer.Location = new System.Drawing.Point(112, 20);
            this.txtSearchServer.Name = "txtSearchServer";
            this.txtSearchServer.Size = new System.Drawing.Size(230, 20);
            this.txtSearchServer.TabIndex = 33;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(14, 23);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 13);
            this.label10.TabIndex = 34;
            this.label10.Text = "Search server:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label8.Location = new System.Drawing.Point(3, 4);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(112, 13);
            this.label8.TabIndex = 32;
            this.label8.Text = "Search installation";
            // 
            // tabPageInstallationType
            // 
            this.tabPageInstallationType.BackColor = System.Drawing.SystemColors.Window;
            this.tabPageInstallationType.Controls.Add(this.panel3);
            this.tabPageInstallationType.Location = new System.Drawing.Point(4, 40);
            this.tabPageInstallationType.Name = "tabPageInstallationType";
            this.tabPageInstallationType.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageInstallationType.PamInstallationPage = SYBEMEX.Installer.wizardPages.InstallationType;
            this.tabPageInstallationType.Size = new System.Drawing.Size(641, 405);
            this.tabPageInstallationType.TabIndex = 19;
            this.tabPageInstallationType.TabPageClass = null;
            this.tabPageInstallationType.Text = "Installation Mode";
            this.tabPageInstallationType.ToolTipText = "Installation Mode";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.radioButtonBasic);
            this.panel3.Controls.Add(this.labelInstallationType);
            this.panel3.Controls.Add(this.radioButtonAdvance);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(635, 200);
            this.panel3.TabIndex = 3;
            // 
            // radioButtonBasic
            // 
            this.radioButtonBasic.AutoSize = true;
            this.radioButtonBasic.Checked = true;
            this.radioButtonBasic.Location = new System.Drawing.Point(30, 63);
            this.radioButtonBasic.Name = "radioButtonBasic";
            this.radioButtonBasic.Size = new System.Drawing.Size(114, 17);
            this.radioButtonBasic.TabIndex = 1;
            this.radioButtonBasic.TabStop = true;
            this.radioButtonBasic.Text = "Express installation";
            this.radioButtonBasic.UseVisualStyleBackColor = true;
            this.radioButtonBasic.CheckedChanged += new System.EventHandler(this.radioButtonBasic_CheckedChanged);
            // 
            // labelInstallationType
            // 
            this.labelInstallationType.AutoSize = true;
            this.labelInstallationType.Location = new System.Drawing.Point(27, 18);
            this.labelInstallationType.Name = "labelInstallationType";
            this.labelInstallationType.Size = new System.Drawing.Size(271, 13);
            this.labelInstallationType.TabIndex = 0;
            this.labelInstallationType.Text = "Please select which type of installation would like to run:";
            // 
            // radioButtonAdvance
            // 
            this.radioButtonAdvance.AutoSize = true;
            this.radioButtonAdvance.Location = new System.Drawing.Point(30, 95);
            this.radioButtonAdvance.Name = "radioButtonAdvance";
            this.radioButtonAdvance.Size = new System.Drawing.Size(126, 17);
            this.radioButtonAdvance.TabIndex = 2;
            this.radioButtonAdvance.Text = "Advanced installation";
            this.radioButtonAdvance.UseVisualStyleBackColor = true;
            // 
            // InstallationWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControlBase);
            this.Controls.Add(this.gradientPanelX);
            this.Controls.Add(this.panelHeader);
            this.Name = "InstallationWizard";
            this.Size = new System.Drawing.Size(649, 555);
            this.Load += new System.EventHandler(this.InstallationWizard_Load);
            this.panelHeader.ResumeLayout(false);
            this.panelHeader.PerformLayout();
            this.gradientPanelX.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.tabControlBase.ResumeLayout(false);
            this.tabPageStart.ResumeLayout(false);
            this.panelPageStart.ResumeLayout(false);
            this.panelPageInstall.ResumeLayout(false);
            this.tabPageComponents.ResumeLayout(false);
            this.panelPageComponents.ResumeLayout(false);
            this.panelPageComponents.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewComponents)).EndInit();
            this.tabPageLicense.ResumeLayout(false);
            this.panelLicense.ResumeLayout(false);
            this.tabPageSuperUser.ResumeLayout(false);
            this.panelPageSuperuser.ResumeLayout(false);
            this.panelPageSuperuser.PerformLayout();
            this.tabPageDatabase.ResumeLayout(false);
            this.panelPageDatabase.ResumeLayout(false);
            this.panelPageDatabase.PerformLayout();
            this.tabPageDatabaseConnection.ResumeLayout(false);
            this.panelSQL.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDB)).EndInit();
            this.tabPageHSM.ResumeLayout(false);
            this.panelPageHSM.ResumeLayout(false);
            this.panelPageHSM.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewHSM)).EndInit();
            this.panelHSMLocalInstallation.ResumeLayout(false);
            this.panelHSMLocalInstallation.PerformLayout();
            this.panelNewHSMRequiredInformation.ResumeLayout(false);
            this.panelNewHSMRequiredInformation.PerformLayout();
            this.tabPageFirewall.ResumeLayout(false);
            this.panelPageFirewall.ResumeLayout(false);
            this.panelPageFirewall.PerformLayout();
            this.tabPageSummary.ResumeLayout(false);
            this.panelPageSummary.ResumeLayout(false);
            this.panelPageSummary.PerformLayout();
            this.tabPageInstallation.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.tabPageSearch.ResumeLayout(false);
            this.panelSearch.ResumeLayout(false);
            this.panelSearch.PerformLayout();
            this.panelLuceneSearch.ResumeLayout(false);
            this.panelLuceneSearch.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tabPageInstallationType.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion"Form Designer Stuff"
        #endregion



        private WizardTabPage tabPageStart;
        private Panel panelPageStart;

        protected WizardTabPage tabPageSummary;
        protected Panel panelPageSummary;
        private Panel panelHeader;
        private Label label13;

        private WizardTabPage tabPageComponents;
        private Panel panelPageComponents;
        private Button roundedButtonBaseFolder;
        private Label labelComponentsFolder;
        private TextBox textBoxBaseFolder;
        private WizardTabPage tabPageLicense;
        private Panel panelLicense;
        protected LinkLabel linkLabelHelp;
        private SetupPrerequisites.PrerequisitesControl prerequisitesControl;
        private WizardTabPage tabPageHSM;
        private WizardTabPage tabPageFirewall;
        private Panel panelPageFirewall;
        private Label labelFirewallExceptionDescription;
        private CheckBox checkBoxAllowFirewallExceptions;
        private Panel panelPageInstall;
        private WizardTabPage tabPageInstallation;
        private ErrorProvider errorProvider;
        private TextBox textBoxSummary;
        private Panel panelPageHSM;
        private Label labelHSMServer;
        private Label labelHSM;
        private Label labelHSMSchemaName;
        private Label labelHSMStoreName;
        private Label labelHSMStorePath;
        private Label label4;
        private Button roundedButtonHSMBrowse;
        private TextBox textBoxHSMStoreName;
        private TextBox textBoxHSMSchemaName;
        private TextBox textBoxHSMStorePath;
        private TextBox textBoxHSMServer;
        private Panel panel1;
        private StatusReport statusReport;
        private WizardTabPage tabPageDatabase;
        private Panel panelPageDatabase;
        private WizardTabPage tabPageSuperUser;
        private Panel panelPageSuperuser;
        private Label labelSuperUserHeader;
        private TextBox textBoxUser;
        private TextBox textBoxPassword2;
        private Label label2;
        private Label label3;
        private Label label1;
        private TextBox textBoxPassword;
        protected Button buttonSearchAD;
        private Label label14;

        private RadioButton radioButtonOracle;
        private RadioButton radioButtonAzureSQL;
        private RadioButton radioButtonMSSQL;
        private Label labelDatabaseEngine;

        private WizardTabPage tabPageDatabaseConnection;
        private Panel panelSQL;
        private Label label11;
        private PropertyGrid propertyGridDB;
        private DataGridView dataGridViewDB;
        private Label label5;
        private Panel panelHSMLocalInstallation;
        private DataGridView dataGridViewHSM;
        private Label label6;
        private Panel panelNewHSMRequiredInformation;
        private DataGridView dataGridViewComponents;
        private Label labelComponents;
        private WizardTabPage tabPageSearch;
        private Button buttonSearchCache;
        private Button buttonFTIndex;
        private Label labelSearchCacheNote;
        private Label labelSearchCache;
        private TextBox textBoxSearchCache;
        private Label labelPAMSearch;
        private Label labelIndex;
        private TextBox textBoxFTIndex;
        private RadioButton radioButtonMSSearch;
        private RadioButton radioButtonFTService;
        private Panel panelSearch;
        private Button buttonFTIndexFiles;
        private TextBox textBoxFTIndexFiles;
        private Label label7;
        private Panel panelLuceneSearch;
        private Label label8;
        private CheckBox checkBoxAcceptLicense;
        private Label labelProductDescription;
        private RichTextBox richTextBoxLicense;
        private Label label9;
        private DataGridViewCheckBoxColumn Allow;
        private DataGridViewTextBoxColumn Product;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private DataGridViewTextBoxColumn Installed;
        private DataGridViewLinkColumn Eula;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private DataGridViewTextBoxColumn Application;
        private DataGridViewTextBoxColumn SQLServer;
        private DataGridViewCheckBoxColumn Valid;
        private DataGridViewTextBoxColumn InternalName;
        /// <summary>
        /// Shows the page heading: SetHeaderTextForPage copies the selected tab's tooltip text into
        /// it.
        /// </summary>
        private Label headerX;
        private Panel panel2;
        private TextBox txtSearchServer;
        private Label label10;
        private Label label12;
        protected Button buttonBack;
        protected Button buttonNext;
        protected Button buttonCancel;
        private Panel gradientPanelX;
        /// <summary>
        /// Public, so other code can reach the pages. Navigation finds pages through each page's
        /// Name and PamInstallationPage, so both must stay unique and consistent with the page
        /// table.
        /// </summary>
        public WizardTabControl tabControlBase;

        private WizardTabPage tabPageInstallationType;
        private Panel panel3;
        /// <summary>
        /// Checked by default in the designer, which matches isBaseInstallation starting as true.
        /// </summary>
        private RadioButton radioButtonBasic;
        private Label labelInstallationType;
        private RadioButton radioButtonAdvance;
        /// <summary>
        /// SetCurrentTabPage reaches this control and its neighbours through Controls["name"]
        /// lookups. Renaming any of them makes the lookup return null, and the property access then
        /// throws NullReferenceException.
        /// </summary>
        private CheckBox checkBoxFiles;
        private CheckBox checkBoxExchange;
    }
}
