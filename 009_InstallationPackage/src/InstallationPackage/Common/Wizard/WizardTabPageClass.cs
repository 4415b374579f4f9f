using System;
using System.IO;
using System.Windows.Forms;
using SYBEMEX.Installer;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Logic behind one wizard tab page: the base of every page class. A page without a class of
    /// its own gets this one, which validates and initialises nothing.
    /// </summary>
    public class WizardTabPageClass
    {
        #region Constructors

        public WizardTabPageClass(WizardTabPage ParentControlContainer)
        {
            this.ParentControlContainer = ParentControlContainer;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The tab page this class works on.
        /// </summary>
        public WizardTabPage ParentControlContainer { get; private set; }

        /// <summary>
        /// The wizard that holds the tab page.
        /// </summary>
        public InstallationWizard ParentControl
        {
            get
            {
                Control control = ParentControlContainer;
                while (control != null && !(control is InstallationWizard))
                {
                    control = control.Parent;
                }
                return control as InstallationWizard;
            }
        }

        #endregion

        #region Public Methods

        public virtual void Initialize()
        {
        }

        public virtual bool Validate(bool displayError)
        {
            return true;
        }

        public virtual void CheckBoxCheckedChange(CheckBox control)
        {
        }

        public virtual void FolderBrowserDialog(Button sender)
        {
        }

        /// <summary>
        /// Finds a control by name anywhere in the wizard (every page), or null.
        /// </summary>
        public Control GetControlByName(string name)
        {
            Control root = (Control)ParentControl ?? ParentControlContainer;
            Control[] found = root.Controls.Find(name, true);
            return found.Length > 0 ? found[0] : null;
        }

        public bool IsChecked(string name)
        {
            Control control = GetControlByName(name);
            if (control is CheckBox)
            {
                return ((CheckBox)control).Checked;
            }
            if (control is RadioButton)
            {
                return ((RadioButton)control).Checked;
            }
            return false;
        }

        /// <summary>
        /// A folder path is valid when it is absolute, holds no invalid characters and its drive
        /// (root) exists.
        /// </summary>
        public bool CheckFolderPath(string path, bool displayError)
        {
            bool valid = false;
            try
            {
                valid = !string.IsNullOrEmpty(path)
                        && path.IndexOfAny(Path.GetInvalidPathChars()) < 0
                        && Path.IsPathRooted(path)
                        && Directory.Exists(Path.GetPathRoot(path));
            }
            catch (Exception ex)
            {
                Tools.TraceOutput("CheckFolderPath", path, ex.Message);
            }
            if (!valid && displayError)
            {
                MessageBox.Show(string.Format("The folder path '{0}' is not valid.", path), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return valid;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Takes a setup component into the required components. An edition also brings the
        /// Auditing and Users databases, which have no setup of their own.
        /// </summary>
        protected void ManageRequiredComponents(wizardProducts product)
        {
            InstallationWizard wizard = ParentControl;
            if (!wizard.SetupComponents.ContainsKey(product))
            {
                return;
            }
            if (!wizard.RequiredComponents.ContainsKey(product))
            {
                wizard.RequiredComponents.Add(product, wizard.SetupComponents[product]);
            }
            if (product == wizardProducts.FilesEdition || product == wizardProducts.ExchangeEdition)
            {
                foreach (wizardProducts database in new[] { wizardProducts.Auditing, wizardProducts.Users })
                {
                    if (!wizard.RequiredComponents.ContainsKey(database))
                    {
                        ComponentInformation information = wizard.InstalledComponents.ContainsKey(database)
                            ? wizard.InstalledComponents[database].Clone()
                            : new ComponentInformation(database) { ProductName = database.ToString() };
                        wizard.RequiredComponents.Add(database, information);
                    }
                }
            }
        }

        /// <summary>
        /// The products with a setup among the required components are the ones whose
        /// prerequisites are checked.
        /// </summary>
        protected void ManageMainSetupComponentsForPrerequisiteCheck()
        {
            InstallationWizard wizard = ParentControl;
            wizard.MainSetupProducts.Clear();
            foreach (wizardProducts product in wizard.RequiredComponents.Keys)
            {
                if (wizard.SetupComponents.ContainsKey(product))
                {
                    wizard.MainSetupProducts.Add(product);
                }
            }
        }

        #endregion
    }
}
