/*
 * Collects HSM server names and, when a new HSM is needed, its store path, store name and schema
 * name. Initialize rebuilds a two-column grid with one row per installed or required
 * Files/Exchange edition, shows or hides the local-HSM panel and its new-store subpanel, and
 * presets the server text box. Validate reads those controls back into InstallationInfo. The
 * Visible flags set in Initialize decide which fields Validate checks.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using SYBEMEX.Installer;
using System.Drawing;

namespace InstallationPackage.Common.Wizard
{
    class HsmPage: WizardTabPageClass
    {
        public HsmPage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(String.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        public override void Initialize()
        {
            base.Initialize();

            // Default server for newly required components: this machine when HSM is installed
            // here or in express mode (whose grid is hidden), otherwise empty so the user must
            // enter one.
            String address;
           if ( ParentControl.InstallationInfo.InstallHSM == false && !ParentControl.isBaseInstallation)  
           {
               address = "";
           }
           else
           {
               address = Environment.MachineName;
           }
           // True only when HSM is neither installed nor required; it enables the server text box
           // below.
           bool editAddress = (ParentControl.InstalledComponents.ContainsKey(SYBEMEX.Installer.wizardProducts.HSM) == false) &&
               (ParentControl.RequiredComponents.ContainsKey(SYBEMEX.Installer.wizardProducts.HSM) == false);

            DataGridView dataGridView = GetControlByName("dataGridViewHSM") as DataGridView;
            if (dataGridView != null)
            {
                dataGridView.ReadOnly = false;
                // Rows are cleared first so running Initialize again does not add duplicate rows.
                dataGridView.Rows.Clear();
                if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.FilesEdition) || ParentControl.RequiredComponents.ContainsKey(wizardProducts.FilesEdition))
                {
                    // Installed editions show their stored HSMServerName; editions that are only
                    // required get the default address chosen above.
                    dataGridView.Rows.Add(wizardProducts.FilesEdition, ParentControl.InstalledComponents.ContainsKey(wizardProducts.FilesEdition) ? ParentControl.InstalledComponents[wizardProducts.FilesEdition].HSMServerName : address);
                    // The product-name column is always locked.
                    dataGridView[0, dataGridView.Rows.Count - 1].ReadOnly = true;
                    // Editions that are installed but not required are greyed out and locked in
                    // both columns, so only required editions have an editable server cell.
                    if (ParentControl.RequiredComponents.ContainsKey(wizardProducts.FilesEdition) == false)
                    {
                        dataGridView[0, dataGridView.Rows.Count - 1].Style.ForeColor = Color.Gray;
                        dataGridView[1, dataGridView.Rows.Count - 1].Style.ForeColor = Color.Gray;
                        dataGridView[1, dataGridView.Rows.Count - 1].ReadOnly = true;
                    }
                }

                // Same pattern as the Files row, added after it, so when both editions appear the
                // Exchange row is the last row.
                if (ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition) || ParentControl.RequiredComponents.ContainsKey(wizardProducts.ExchangeEdition))
                {
                    dataGridView.Rows.Add(wizardProducts.ExchangeEdition, ParentControl.InstalledComponents.ContainsKey(wizardProducts.ExchangeEdition) ? ParentControl.InstalledComponents[wizardProducts.ExchangeEdition].HSMServerName : address);
                    dataGridView[0, dataGridView.Rows.Count - 1].ReadOnly = true;
                    if (ParentControl.RequiredComponents.ContainsKey(wizardProducts.ExchangeEdition) == false)
                    {
                        dataGridView[0, dataGridView.Rows.Count - 1].Style.ForeColor = Color.Gray;
                        dataGridView[1, dataGridView.Rows.Count - 1].Style.ForeColor = Color.Gray;
                        dataGridView[1, dataGridView.Rows.Count - 1].ReadOnly = true;
                    }
                }
            }

            Panel hsmPanel = GetControlByName("panelHSMLocalInstallation") as Panel;
            if (hsmPanel != null)
            {
                bool hsmInstalled = ParentControl.InstalledComponents.ContainsKey(wizardProducts.HSM);

                // The panel is shown when HSM is installed or required.
                hsmPanel.Visible = (hsmInstalled || ParentControl.RequiredComponents.ContainsKey(wizardProducts.HSM));
                
                // ContainsKey matches by control Name among the panel's direct children only.
                Control serverControl = hsmPanel.Controls.ContainsKey("textBoxHSMServer") ? hsmPanel.Controls["textBoxHSMServer"] : null;
                if (serverControl != null)
                {
                    // The text box always gets this machine's name, unlike the grid, which can get
                    // an empty default.
                    serverControl.Text = Environment.MachineName;
                    serverControl.Enabled = editAddress;
                }
                Control hsmInformationControl = hsmPanel.Controls.ContainsKey("panelNewHSMRequiredInformation") ? hsmPanel.Controls["panelNewHSMRequiredInformation"] : null;
                if (hsmInformationControl != null)
                {
                    // The new-store subpanel is shown only when HSM is not yet installed; Validate
                    // uses this visibility to decide whether to check the store fields.
                    hsmInformationControl.Visible = (hsmInstalled == false);
                }
            }
        }
        
        public override bool Validate(bool displayError)
        {
            Panel hsmStorePanel = GetControlByName("panelNewHSMRequiredInformation") as Panel;
            // Visible returns false when a parent is hidden, so if the HSM panel is hidden the
            // store fields are skipped.
            if (hsmStorePanel != null && hsmStorePanel.Visible)
            {
                Control pathControl = GetControlByName("textBoxHSMStorePath");
                if (pathControl != null)
                {
                    // CheckFolderPath receives displayError, but the name and schema checks below
                    // show their message boxes whatever displayError is.
                    if (CheckFolderPath(GetControlByName("textBoxHSMStorePath").Text, displayError) == false)
                    {
                        return false;
                    }
                    // Values are stored one at a time, so a later failure leaves the earlier
                    // values already written to InstallationInfo.
                    ParentControl.InstallationInfo.HsmStorePath = pathControl.Text;
                }

                Control nameControl = GetControlByName("textBoxHSMStoreName");
                if (nameControl != null)
                {
                    if (string.IsNullOrEmpty(nameControl.Text))
                    {
                        MessageBox.Show("Please, fill for installed components the HSM store name.",
                            "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return false;
                    }
                    ParentControl.InstallationInfo.HsmStoreName = nameControl.Text;
                }

                Control schemaNameControl = GetControlByName("textBoxHSMSchemaName");
                if (schemaNameControl != null)
                {
                    if (string.IsNullOrEmpty(schemaNameControl.Text))
                    {
                        MessageBox.Show("Please, fill for installed components the HSM schema name.",
                            "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return false;
                    }
                    ParentControl.InstallationInfo.HsmSchemaName = schemaNameControl.Text;
                }
            }

            // Every pass that gets past the store checks sets the store type to HSM.
            ParentControl.InstallationInfo.ChangeProductSetting("StoreType", "HSM");

            Control serverNameControl = GetControlByName("textBoxHSMServer");

            // The text box is hidden along with its panel, so no HSMServer is taken from it then.
            if (serverNameControl != null && serverNameControl.Visible)
            {
                ParentControl.InstallationInfo.ChangeProductSetting("HSMServer", serverNameControl.Text);
            }
            
            DataGridView dataGridView = GetControlByName("dataGridViewHSM") as DataGridView;
            if (dataGridView != null && dataGridView.Rows.Count > 0)
            {
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    // Every row must have a non-empty server name, greyed rows included; a null or
                    // empty cell stops validation.
                    if (row.Cells[1].Value == null || string.IsNullOrEmpty(row.Cells[1].Value as string))
                    {
                        MessageBox.Show("Please, fill for installed components the HSM server name.",
                            "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                        return false;
                    }
                }
                // Runs after the text-box write, so it overrides that value. With Files and
                // Exchange rows, HSMServer gets the Exchange row's server.
                ParentControl.InstallationInfo.ChangeProductSetting("HSMServer", dataGridView[1, dataGridView.Rows.Count - 1].Value.ToString());
            }

            return true;
        }

        /// <summary>
        /// On OK the chosen folder goes into the store-path box; on cancel the box is left
        /// unchanged. The using block disposes the dialog either way.
        /// </summary>
        public override void FolderBrowserDialog(Button sender)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    GetControlByName("textBoxHSMStorePath").Text = dialog.SelectedPath;
                }
            }
        }
    }
}
