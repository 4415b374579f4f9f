/*
 * Maps the wizard's database engine choice between the stored installation type and three radio
 * buttons, and picks a database provider for components that still need installing. Initialize
 * checks the button that matches InstallationInfo.DatabaseType. Validate writes the checked button
 * back to InstallationInfo and SpecialTools, then sets the provider on each required component
 * that is not yet installed.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    public class DatabaseEnginePage : WizardTabPageClass
    {
        public DatabaseEnginePage(WizardTabPage ParentControlContainer)
            : base(ParentControlContainer)
        {
            Trace.WriteLine(String.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));
        }

        public override void Initialize()
        {
            // Any value other than "AZURE" or "ORACLE", null included, falls to default and checks
            // the MSSQL button.
            switch (ParentControl.InstallationInfo.DatabaseType)
            {
                case "AZURE":
                    (GetControlByName("radioButtonAzureSQL") as RadioButton).Checked = true;
                    break;
                case "ORACLE":
                    (GetControlByName("radioButtonOracle") as RadioButton).Checked = true;
                    break;
                default:
                    (GetControlByName("radioButtonMSSQL") as RadioButton).Checked = true;
                    break;
            }
        }

        public override bool Validate(bool displayError)
        {
            if (((RadioButton)GetControlByName("radioButtonMSSQL")).Checked)
            {
                ParentControl.InstallationInfo.DatabaseType = "MSSQL";
            }
            else if (((RadioButton)GetControlByName("radioButtonOracle")).Checked)
            {
                ParentControl.InstallationInfo.DatabaseType = "ORACLE";
            }
            else
            {
                ParentControl.InstallationInfo.DatabaseType = "AZURE";
            }

            SpecialTools.DatabaseType = ParentControl.InstallationInfo.DatabaseType;

            foreach (ComponentInformation component in ParentControl.RequiredComponents.Values)
            {
                // Components already installed keep their existing provider; only components still
                // to be installed are changed.
                if (!ParentControl.InstalledComponents.ContainsKey(component.wizardProduct))
                {
                    switch (ParentControl.InstallationInfo.DatabaseType)
                    {
                        // Azure and MSSQL share the same OLE DB provider.
                        case "AZURE":
                        case "MSSQL":
                            component.DatabaseProvider = "sqloledb";
                            break;
                        case "ORACLE":
                            component.DatabaseProvider = "OraOLEDB.Oracle";
                            break;
                    }
                }
            }

            // Returns true in every case, so this page never blocks the wizard.
            return true;
        }
    }
}
