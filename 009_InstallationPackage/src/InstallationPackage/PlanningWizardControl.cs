/*
 * A fixed panel with a bold header and a label listing the installation prerequisites; the
 * constructor sets the header colour after InitializeComponent has created the labels.
 */
using System.Drawing;
using System.Windows.Forms;

namespace InstallationPackage
{
    /// <summary>
    /// The PLANNING panel of the main page: what the installation needs, as the wizard checks it.
    /// </summary>
    public class PlanningWizardControl : UserControl
    {
        private Label labelPlanningHeader;
        private Label labelPlanningText;

        public PlanningWizardControl()
        {
            InitializeComponent();
            labelPlanningHeader.ForeColor = ColorTranslator.FromHtml("#006AA8");
        }

        private void InitializeComponent()
        {
            this.labelPlanningHeader = new Label();
            this.labelPlanningText = new Label();
            this.SuspendLayout();
            this.labelPlanningHeader.AutoSize = true;
            this.labelPlanningHeader.Font = new Font("Tahoma", 12F, FontStyle.Bold);
            this.labelPlanningHeader.Location = new Point(23, 19);
            this.labelPlanningHeader.Name = "labelPlanningHeader";
            this.labelPlanningHeader.Text = "Planning";
            this.labelPlanningText.Location = new Point(26, 56);
            this.labelPlanningText.Name = "labelPlanningText";
            this.labelPlanningText.Size = new Size(520, 260);
            this.labelPlanningText.Text = "Before the installation, have ready:\r\n\r\n" +
                "- a local and domain administrator account,\r\n" +
                "- a database server (Microsoft SQL Server, Azure SQL or Oracle) and its credentials,\r\n" +
                "- the account of the archive super user (DOMAIN\\user),\r\n" +
                "- IIS, MDAC, the Visual C++ runtimes and a licence key,\r\n" +
                "- for the Exchange edition: the Exchange management tools and Outlook (MAPI),\r\n" +
                "- folders for the storage (HSM) store and the search index.";
            this.BackColor = Color.Transparent;
            this.Controls.Add(this.labelPlanningText);
            this.Controls.Add(this.labelPlanningHeader);
            this.Name = "PlanningWizardControl";
            this.Size = new Size(570, 555);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
