using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace PermissionsUpdate
{
	/// <summary>
	/// Shows the results of a run: the counts and one tab each for the succeeded, skipped and
	/// failed items (tables succeedtab, skippedtab, failedtab of DSResults).
	/// </summary>
	public class ResultDial : Form
	{
		public DataSet DSResults;
		public int succeeded;
		public int skipped;
		public int failed;

		private readonly Label labelCounts = new Label();
		private readonly TabControl tabControl = new TabControl();
		private readonly Button buttonOk = new Button();

		public ResultDial()
		{
			Text = "Permissions update results";
			ClientSize = new Size(600, 400);
			StartPosition = FormStartPosition.CenterParent;
			BackColor = Color.White;

			labelCounts.Dock = DockStyle.Top;
			labelCounts.Height = 24;
			labelCounts.TextAlign = ContentAlignment.MiddleLeft;

			buttonOk.Text = "OK";
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Dock = DockStyle.Bottom;
			AcceptButton = buttonOk;

			tabControl.Dock = DockStyle.Fill;

			Controls.Add(tabControl);
			Controls.Add(labelCounts);
			Controls.Add(buttonOk);

			Load += ResultDial_Load;
		}

		private void ResultDial_Load(object sender, EventArgs e)
		{
			labelCounts.Text = string.Format("Succeeded: {0}   Skipped: {1}   Failed: {2}", succeeded, skipped, failed);

			AddTab("Succeeded", "succeedtab");
			AddTab("Skipped", "skippedtab");
			AddTab("Failed", "failedtab");
		}

		private void AddTab(string title, string tableName)
		{
			DataTable table = DSResults != null ? DSResults.Tables[tableName] : null;

			TabPage page = new TabPage(string.Format("{0} ({1})", title, table != null ? table.Rows.Count : 0));
			DataGridView grid = new DataGridView
			{
				Dock = DockStyle.Fill,
				ReadOnly = true,
				AllowUserToAddRows = false,
				AllowUserToDeleteRows = false,
				RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
				DataSource = table
			};

			page.Controls.Add(grid);
			tabControl.TabPages.Add(page);
		}
	}
}
