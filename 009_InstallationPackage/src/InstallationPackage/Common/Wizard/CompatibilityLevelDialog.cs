using System;
using System.Collections;
using System.Windows.Forms;

namespace InstallationPackage.Common.Wizard
{
    /// <summary>
    /// Lists the databases whose compatibility level is below 100 (rows of product, server,
    /// database, level and connection string) and asks whether to raise it. Yes means change.
    /// </summary>
    public class CompatibilityLevelDialog : Form
    {
        public ArrayList DatabaseRows;
        private ListView listViewDatabases;

        public CompatibilityLevelDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label labelQuestion = new Label();
            Button buttonYes = new Button();
            Button buttonNo = new Button();
            this.listViewDatabases = new ListView();
            this.SuspendLayout();

            labelQuestion.Location = new System.Drawing.Point(12, 9);
            labelQuestion.Size = new System.Drawing.Size(460, 44);
            labelQuestion.Text = "The compatibility level of the following databases is lower than 100 (SQL Server 2008). " +
                "Do you want to set the compatibility level of these databases to 100?";

            this.listViewDatabases.Location = new System.Drawing.Point(12, 56);
            this.listViewDatabases.Size = new System.Drawing.Size(460, 150);
            this.listViewDatabases.View = View.Details;
            this.listViewDatabases.FullRowSelect = true;
            this.listViewDatabases.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listViewDatabases.Columns.Add("Component", 110);
            this.listViewDatabases.Columns.Add("Server", 130);
            this.listViewDatabases.Columns.Add("Database", 130);
            this.listViewDatabases.Columns.Add("Level", 60);

            buttonYes.DialogResult = DialogResult.Yes;
            buttonYes.Location = new System.Drawing.Point(316, 216);
            buttonYes.Size = new System.Drawing.Size(75, 23);
            buttonYes.Text = "Yes";

            buttonNo.DialogResult = DialogResult.No;
            buttonNo.Location = new System.Drawing.Point(397, 216);
            buttonNo.Size = new System.Drawing.Size(75, 23);
            buttonNo.Text = "No";

            this.AcceptButton = buttonYes;
            this.CancelButton = buttonNo;
            this.ClientSize = new System.Drawing.Size(484, 251);
            this.Controls.Add(labelQuestion);
            this.Controls.Add(this.listViewDatabases);
            this.Controls.Add(buttonYes);
            this.Controls.Add(buttonNo);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Database compatibility level";
            this.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            listViewDatabases.Items.Clear();
            if (DatabaseRows != null)
            {
                // The fifth value, the connection string, is not shown.
                foreach (string[] row in DatabaseRows)
                {
                    listViewDatabases.Items.Add(new ListViewItem(new string[] { row[0], row[1], row[2], row[3] }));
                }
            }
        }
    }
}
