/*
 * Wizard start page. Initialize loads the licence RTF from resources into the rich text box.
 * Validate keeps the user from leaving the page until the licence checkbox is ticked. On every
 * call Validate first sets the "Advanced" product setting to "true", so the setting is written
 * even when validation then fails and the warning box is shown.
 */
using System;
using System.Windows.Forms;
using InstallationPackage.Common;
using System.Diagnostics;

namespace InstallationPackage.Common.Wizard
{
    public class StartPage : WizardTabPageClass
    {
        public StartPage(System.Windows.Forms.WizardTabPage ParentControlContainer)            : base(ParentControlContainer)        {            Trace.WriteLine(String.Format("TabPage was initialized {0}", ParentControlContainer.PamInstallationPage));   }
        public override bool Validate(bool displayError)        {
            ParentControl.InstallationInfo.ChangeProductSetting("Advanced", "true");

            if (IsChecked("checkBoxAcceptLicense") == false)            {
                MessageBox.Show("The End User License Agreement(EULA) has to be accepted.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);                return false;            }            return true;        }
        public override void Initialize()
        {
            base.Initialize();

                RichTextBox license = (GetControlByName("richTextBoxLicense") as RichTextBox);
                if (license != null)
                {
                    license.Rtf = InstallationPackage.Properties.Resources.Brabefen_License_Agreement;

                }
        }
    }
}
