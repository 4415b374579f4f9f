/*
 * Runs the wizard page where the user picks products to install and a base folder. Initialize
 * fills the components grid from ParentControl.SetupComponents, ticks a row when the setup version
 * is newer than the installed one, and proposes a base folder from an existing installation.
 * Validate rebuilds ParentControl.RequiredComponents either from the two edition checkboxes (base
 * installation) or from the ticked grid rows, records in InstallationInfo which products are
 * already installed, and checks the folder. Checkbox changes call Validate(false) to refresh the
 * required list without messages, then enable the licence checkbox only when something is
 * required.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    public class ComponentPage : WizardTabPageClass
    {
        #region Constructors

        public ComponentPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(string.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        #endregion

        #region Public Methods

        public override bool Validate(bool displayError)
        {
            var filesCheckBox = GetControlByName("checkBoxFiles") as CheckBox;
            var exchangeCheckBox = GetControlByName("checkBoxExchange") as CheckBox;

            // Cleared before rebuilding so repeated calls, such as one for every checkbox change,
            // do not pile up entries.
            if (ParentControl.RequiredComponents != null)
            {
                ParentControl.RequiredComponents.Clear();
            }

            var view = GetControlByName("dataGridViewComponents") as DataGridView;

            if (view != null)
            {
                // These flags come from InstalledComponents, i.e. what is already installed, not
                // from what the user ticked on this page.
                ParentControl.InstallationInfo.InstallPAM4exchange = ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition);
                ParentControl.InstallationInfo.InstallPAM4files = ParentControl.InstalledComponents.ContainsKey(wizardProducts.FilesEdition);
                ParentControl.InstallationInfo.InstallHSM = ParentControl.InstalledComponents.ContainsKey(wizardProducts.HSM);
                ParentControl.InstallationInfo.InstallArchiveWeb = ParentControl.InstalledComponents.ContainsKey(wizardProducts.ArchiveWeb);
                ParentControl.InstallationInfo.Install64BitExtention = ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeExtensionEdition);
                ParentControl.InstallationInfo.InstallFulltext = ParentControl.InstalledComponents.ContainsKey(wizardProducts.Search);
                ParentControl.InstallationInfo.InstallIMAP = ParentControl.InstalledComponents.ContainsKey(wizardProducts.IMAP);
                ParentControl.InstallationInfo.InstallSMTP = ParentControl.InstalledComponents.ContainsKey(wizardProducts.SMTP);

               
                // FilesEdition and ExchangeEdition are required only when their checkbox is
                // ticked, while Search, DataBase and ArchiveWeb always are; any other product is
                // skipped. Both checkboxes must exist here, as they are dereferenced without a
                // null check.
                if (ParentControl.isBaseInstallation)
                {
                    foreach (wizardProducts product in ParentControl.SetupComponents.Keys)
                    {
                        if ((product == wizardProducts.FilesEdition && filesCheckBox.Checked)
                            || (product == wizardProducts.ExchangeEdition && exchangeCheckBox.Checked)
                            || product == wizardProducts.Search
                            || product == wizardProducts.DataBase
                            || product == wizardProducts.ArchiveWeb)
                        {
                            ManageRequiredComponents(product);
                        }
                    }
                }
                else
                {
                    // A row counts when its first cell converts to true (Convert.ToBoolean gives
                    // false for a null value); its Product cell must hold a wizardProducts value
                    // for the cast to succeed.
                    foreach (DataGridViewRow row in view.Rows)
                    {
                        if (Convert.ToBoolean(row.Cells[0].Value))
                        {
                            ManageRequiredComponents((wizardProducts)row.Cells["Product"].Value);
                        }
                    }
                }
            }

            // Called after RequiredComponents is final and before it is counted below.
            ManageMainSetupComponentsForPrerequisiteCheck();

            bool folderValid = false;

            // Only this path checks the folder and writes it to InstallationInfo.BasePath and the
            // "Path" product setting, so silent calls never change the saved path.
            if (displayError)
            {
                if (ParentControl.RequiredComponents.Count > 0)
                {
                    folderValid = CheckFolderPath(GetControlByName("textBoxBaseFolder").Text, displayError);
                    ParentControl.InstallationInfo.BasePath = GetControlByName("textBoxBaseFolder").Text;
                    ParentControl.InstallationInfo.ChangeProductSetting("Path", ParentControl.InstallationInfo.BasePath);
                }
                else
                {
                    MessageBox.Show("Please, select some component for installation.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }

                // Shown in addition to any earlier message when a base installation has neither
                // edition ticked.
                if (ParentControl.isBaseInstallation && !filesCheckBox.Checked && !exchangeCheckBox.Checked)
                {
                    MessageBox.Show("Please, select minimaly one component for installation.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // All three must hold: something required, a valid folder, and for a base installation
            // at least one of the two edition checkboxes. When displayError is false folderValid
            // stays false, so the result is always false then.
            return (ParentControl.RequiredComponents.Count != 0)
                   && (folderValid != false)
                   && (!ParentControl.isBaseInstallation || (exchangeCheckBox.Checked || filesCheckBox.Checked));
        }

        /// <summary>
        /// Adds one row per setup product: tick, product, name, setup version, installed version
        /// (empty when not installed) and an empty last cell. The tick is set only for an installed
        /// product whose setup version is strictly newer, e.g. 2.1.0 over 2.0.5 is ticked, while
        /// 2.0.5 over 2.0.5 or a product not yet installed is not. A version string that Version
        /// cannot parse throws.
        /// </summary>
        public override void Initialize()
        {
            // Fixed at true, so (found && !isMaintenance) below is false and the tick cell stays
            // editable on every row.
            var isMaintenance = true;

            var view = GetControlByName("dataGridViewComponents") as DataGridView;

            if (view != null)
            {
                foreach (wizardProducts product in ParentControl.SetupComponents.Keys)
                {
                    var found = ParentControl.InstalledComponents.ContainsKey(product);

                    bool upgrade = found;

                    if (found)
                    {
                        Version newVersion = new Version(ParentControl.SetupComponents[product].Version);
                        Version curVersion = new Version(ParentControl.InstalledComponents[product].Version);

                        int comparer = newVersion.CompareTo(curVersion);

                        if (comparer <= 0)
                        {
                            upgrade = false;
                        }
                    }

                    view.Rows.Add(new object[] { upgrade, product, ParentControl.SetupComponents[product].ProductName, ParentControl.SetupComponents[product].Version, found ? ParentControl.InstalledComponents[product].Version : "", "" });

                    var row = view.Rows[view.Rows.Count - 1];
                    // Each cell is made read-only rather than the row: Mono keeps every cell of a
                    // read-only row read-only, whatever the cell says.
                    foreach (DataGridViewCell cell in row.Cells) cell.ReadOnly = true;
                    row.Cells[0].ReadOnly = (found && !isMaintenance);

                    if (row.Cells[0].ReadOnly)
                    {
                        row.Cells[0].Style.BackColor = System.Drawing.Color.FromArgb(128, 180, 219);
                    }

                    // Re-enabled after the loop above locked every cell, leaving this column as
                    // the only other editable one.
                    row.Cells["EULA"].ReadOnly = false;

                    // Rows for installed products are greyed through the row default style, which
                    // individual cell styles can still override.
                    if (found)
                    {
                        row.DefaultCellStyle.BackColor = System.Drawing.Color.LightGray;
                    }
                }
            }

            // The default comes from InstallationInfo; an installed FilesEdition, or failing that
            // ExchangeEdition, replaces it with the parent of its install folder, e.g. an
            // InstallPath of C:\Prog\Files gives C:\Prog.
            string basePath = ParentControl.InstallationInfo.BasePath;
            if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.FilesEdition))
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(ParentControl.InstalledComponents[wizardProducts.FilesEdition].InstallPath);
                basePath = di.Parent.FullName;

            }
            else if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition))
            {
                System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(ParentControl.InstalledComponents[wizardProducts.ExchangeEdition].InstallPath);
                basePath = di.Parent.FullName;
            }

            GetControlByName("textBoxBaseFolder").Text = basePath;

            // Selects the first cell and calls the handler directly with null event args, so the
            // description label shows the first product before any user action.
            if (view.RowCount > 0)
            {
                view.CurrentCell = view[0, 0];
                dataGridViewDB_CellEndEdit(view, null);
            }
        }

        /// <summary>
        /// Listed products take their text from resources; any other product, such as DataBase,
        /// falls back to its ProductDescription in SetupComponents.
        /// </summary>
        private string GetProductDescription(wizardProducts product)
        {
            switch (product)
            {
                case wizardProducts.ExchangeEdition:
                    return Properties.Resources.ExchangeEdition;
                case wizardProducts.ExchangeExtensionEdition:
                    return Properties.Resources.ExchangeEdition64;
                case wizardProducts.HSM:
                    return Properties.Resources.HSM;
                case wizardProducts.IMAP:
                    return Properties.Resources.IMAP;
                case wizardProducts.Search:
                    return Properties.Resources.Search;
                case wizardProducts.ArchiveWeb:
                    return Properties.Resources.ArchiveWeb;
                case wizardProducts.FilesEdition:
                    return Properties.Resources.FilesEdition;
                case wizardProducts.SMTP:
                    return Properties.Resources.SMTP;
                default:
                    return ParentControl.SetupComponents[product].ProductDescription;
            }
        }

        /// <summary>
        /// Reads the product from cell 1 of the current row and ignores e, which is why Initialize
        /// can pass null.
        /// </summary>
        public void dataGridViewDB_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (((DataGridView)sender).CurrentRow.Index >= 0)
            {
                GetControlByName("labelProductDescription").Text = GetProductDescription((wizardProducts)((DataGridView)sender).CurrentRow.Cells[1].Value);
            }
        }

        /// <summary>
        /// The licence checkbox itself is skipped so ticking it does not rebuild the list; for any
        /// other checkbox the false result of Validate(false) is ignored and only the refreshed
        /// RequiredComponents is used.
        /// </summary>
        public override void CheckBoxCheckedChange(CheckBox control)
        {
            if (control.Name != "checkBoxAcceptLicense")
            {
                this.Validate(false);
                var acceptLicenseCheckBox = GetControlByName("checkBoxAcceptLicense");
                if (acceptLicenseCheckBox != null)
                {
                    ((CheckBox)acceptLicenseCheckBox).Enabled = (ParentControl.RequiredComponents.Count > 0);
                }
            }
        }

        /// <summary>
        /// The chosen path only goes into the text box; Validate(true) checks it and saves it to
        /// InstallationInfo.
        /// </summary>
        public override void FolderBrowserDialog(Button sender)
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    GetControlByName("textBoxBaseFolder").Text = folderDialog.SelectedPath;
                }
            }
        }

        #endregion
    }
}
