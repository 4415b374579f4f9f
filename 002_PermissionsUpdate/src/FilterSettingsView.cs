/*
 * Shows the filter saved in application settings, read-only. Two labels state whether only folders
 * or also files are processed and which time filter applies, and a grid lists the saved folders
 * with their recursive flag. The constructor builds the controls and hooks the Load event, so all
 * reading happens when the form is first shown. Folder entries are parsed from the settings
 * string, and each ID is turned into a path through PUDataAccess before the table is bound to the
 * grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using PermissionsUpdate.Properties;

namespace PermissionsUpdate
{
    public class FilterSettingsView : Form
    {
        private IContainer components;
        private Label labelFilesFolders;
        private Label labelTimeFilter;
        private DataGridView dataGridView1;

        public FilterSettingsView()
        {
            InitializeComponent();          
        }

        /// <summary>
        /// Each FolderSettings entry is "id-recursive", with entries joined by commas; for
        /// "12-1,40-0" the grid gets the path for 12 marked Yes and the path for 40 marked No.
        /// </summary>
        private void FilterSettingsView_Load(object sender, EventArgs e)
        {            
            //Verify if folders or files will be processed.
            labelFilesFolders.Text = Settings.Default.FoldersOnly ? "Filter: Folders will be processed." :
                "Filter: Folders and files will be processed.";

            //Verify if the Timestamp filter will be used.
            switch (Settings.Default.TimeStampType)
            {
                // A TimeStampType matching none of these cases leaves the label's designer text in
                // place.
                case (int)PUDataAccess.TimeFilterType.NoFilter:
                    labelTimeFilter.Text = "Time filter: No time filter will be used.";
                break;

                case (int)PUDataAccess.TimeFilterType.After:
                    labelTimeFilter.Text = string.Format("Time filter: Folders or files last time updated after {0} will be processed.", Settings.Default.TimeStamp);
                break;

                case (int)PUDataAccess.TimeFilterType.Before:
                    labelTimeFilter.Text = string.Format("Time filter: Folders or files last time updated before {0} will be processed.", Settings.Default.TimeStamp);
                break;
            }

            //Defining columns for the table.
            DataTable localTable = new DataTable("Folders");
            localTable.Columns.Add("Path");
            localTable.Columns.Add("Recursive");
            //Verify if folders are saved in the configuration file.
            if (Settings.Default.FolderSettings.Length> 0)
            {
                string folderSettings = Settings.Default.FolderSettings;
                string[] splitFolders;
                splitFolders = folderSettings.Split(',');

                    //Process every saved folder.
                    foreach (string folder in splitFolders)
                    {
                        string[] filterInformation;
                        filterInformation = folder.Split('-');
                        //Verify if the list of items has two elements.
                        if (filterInformation.Length < 2)
                        {
                            MessageBox.Show("Configuration values are corrupted.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        long id = Convert.ToInt64(filterInformation[0]);
                        int recursive = Convert.ToInt32(filterInformation[1]);

                        //Return the path of the folder based on its ID.
                        PUDataAccess localData = new PUDataAccess();
                        // The ID is stored as long but narrowed to int for the lookup. Only the
                        // first returned row is read; an ID with no archived folder is not shown,
                        // as a run has nothing to process for it.
                        DataTable requestedFolders = localData.GetArchivedFolders((int)id);
                        if (requestedFolders.Rows.Count == 0)
                        {
                            continue;
                        }

                        DataRow row = localTable.NewRow();
                        row["Path"] = requestedFolders.Rows[0]["Folder"].ToString();
                        // Any value other than 1 is displayed as No.
                        row["Recursive"] = recursive == 1 ? "Yes" : "No";
                        localTable.Rows.Add(row);
                    }

                    //Displays the information into the datagrid.
                    dataGridView1.DataSource = localTable;
                    // Column sizes can be set only after binding has created the columns; with the
                    // designer grid width of 561 the path column gets 461 pixels.
                    dataGridView1.Columns["Path"].Width = dataGridView1.Width - 100;
                    dataGridView1.Columns["Path"].HeaderText = "List of folders to be processed";
                    dataGridView1.Columns["Recursive"].Width = 96;
               
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Grid initialization and layout are suspended while properties are set and resumed at the
        /// end; the Load handler attached here is what fills the labels and the grid.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FilterSettingsView));
            labelFilesFolders = new Label();
            labelTimeFilter = new Label();
            dataGridView1 = new DataGridView();
            ((ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            //
            // labelFilesFolders
            //
            labelFilesFolders.AutoSize = true;
            labelFilesFolders.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelFilesFolders.Location = new Point(12, 11);
            labelFilesFolders.Name = "labelFilesFolders";
            labelFilesFolders.Size = new Size(93, 13);
            labelFilesFolders.TabIndex = 0;
            labelFilesFolders.Text = "labelFilesFolders";
            //
            // labelTimeFilter
            //
            labelTimeFilter.AutoSize = true;
            labelTimeFilter.Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            labelTimeFilter.Location = new Point(12, 29);
            labelTimeFilter.Name = "labelTimeFilter";
            labelTimeFilter.Size = new Size(81, 13);
            labelTimeFilter.TabIndex = 1;
            labelTimeFilter.Text = "labelTimeFilter";
            //
            // dataGridView1
            //
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Dock = DockStyle.Bottom;
            dataGridView1.Location = new Point(0, 62);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.ReadOnly = true;
            dataGridView1.RowHeadersVisible = false;
            dataGridView1.Size = new Size(561, 376);
            dataGridView1.TabIndex = 2;
            //
            // FilterSettingsView
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(561, 438);
            Controls.Add(dataGridView1);
            Controls.Add(labelTimeFilter);
            Controls.Add(labelFilesFolders);
            Font = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FilterSettingsView";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "View saved filter";
            Load += new EventHandler(FilterSettingsView_Load);
            ((ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
