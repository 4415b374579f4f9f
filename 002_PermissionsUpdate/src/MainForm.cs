/*
 * Windows Forms front end that lets the user pick folders in a checkbox tree and then updates
 * permissions on those folders and, optionally, their files through PermissionsUpdateClass, using
 * each item's ACL id. The work runs on a BackgroundWorker, or in silent mode runs synchronously
 * from saved settings. The tree is filled from PUDataAccess two levels deep and grows on click.
 * Each node's NodeTag carries a folder id and a selection state that treeViewFolders_BeforeCheck
 * cycles through. InitializeToDoWork turns the tree, or the saved list in silent mode, into
 * _foldersToProcess and copies the filter options into Properties.Settings, which the worker
 * methods then read. The worker records every result in three DataTables and a PULogs log, and
 * RunWorkerCompleted shows them in a ResultDial.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using Brabefen.IO;
using System.Data;
using System.ComponentModel;
using System.Drawing;

namespace PermissionsUpdate
{
	/// <summary>
	/// Holds selection state and result counters between runs; a run must go through DoWork so that
	/// InitializeToDoWork fills _foldersToProcess before UpdatePermissions reads it.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private PUDataAccess _puDataAccess;
		/// <summary>
		/// Created anew per run in UpdatePermissions and closed in its finally block; the per-item
		/// methods write to it, so they must only run inside that window.
		/// </summary>
		private PULogs _puLogs;

		/// <summary>
		/// Per-outcome tables with Path and Result columns, rebuilt by InitializeResults every run;
		/// that is what lets RunWorkerCompleted add them to a fresh DataSet, since a DataTable can
		/// belong to one DataSet only.
		/// </summary>
		private DataTable _success;
		private DataTable _skipped;
		private DataTable _failed;

		/// <summary>
		/// RunWorkerCompleted adds file and folder counts together; AddResults, which handles
		/// folders and documents alike, increments the folder counters.
		/// </summary>
		private int _filesSuccess;
		private int _foldersSuccess;

		private int _filesSkipped;
		private int _foldersSkipped;

		private int _filesFailed;
		private int _foldersFailed;

		/// <summary>
		/// Folders queued for the next run, unique by FolderId through _nodeTagComparer; adding a
		/// second tag with the same id keeps the first one and its CheckedNum.
		/// </summary>
		private HashSet<NodeTag> _foldersToProcess;

		private NodeTagComparer _nodeTagComparer;

		/// <summary>
		/// Bold marks a CHECKED_RECURSIVE node and normal marks any other; both are created only
		/// when the form is shown, since silent mode never loads the tree.
		/// </summary>
		readonly Font _fontNormal;
		readonly Font _fontBold;

		/// <summary>
		/// True when started without UI: the tree is not loaded, the folder list comes from saved
		/// settings, the work runs synchronously, and UpdatePermissions skips the Invoke calls that
		/// reset the progress bar.
		/// </summary>
		private bool _silentMode;

		/// <summary>
		/// Whether the last mouse press on the tree was a double-click; the BeforeExpand and
		/// BeforeCollapse handlers read it.
		/// </summary>
		bool _bDoubleClick;

		private System.ComponentModel.IContainer components;
		private MTreeView treeViewFolders;
		private System.Windows.Forms.Button buttonStart;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.ComponentModel.BackgroundWorker backgroundWorker;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.RadioButton radioButFolders;
		private System.Windows.Forms.RadioButton radioButFoldersFiles;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.MonthCalendar monthCalendar1;
		private System.Windows.Forms.DateTimePicker dateTimePicker1;
		private System.Windows.Forms.RadioButton radioButtonNoTimeFilter;
		private System.Windows.Forms.RadioButton radioButtonBefore;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButtonAfter;
		private System.Windows.Forms.Panel panelCalendar;
		private System.Windows.Forms.Button buttonSaveSettings;
		private System.Windows.Forms.Button buttonLoadSettings;
		private StopWatch stopWatch;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolTip toolTip2;
		private System.Windows.Forms.Panel panelStopWatch;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.PictureBox pictureBox1;

		#region Inner types

		/// <summary>
		/// Value type stored in TreeNode.Tag: reading Tag yields a copy, so every handler that
		/// changes CheckedNum must assign the copy back to Tag for the change to stick.
		/// </summary>
		private struct NodeTag
		{
			readonly string _path;
			int _folderId;
			int _checkedNum;

			public string Path { get { return _path; } }

			public int FolderId
			{
				get { return _folderId; }
				set { _folderId = value; }
			}

			public int CheckedNum
			{
				get { return _checkedNum; }
				set { _checkedNum = value; }
			}

			/// <summary>
			/// Tags parsed from saved settings in silent mode skip this constructor, so their Path
			/// stays null; the worker only uses FolderId and CheckedNum.
			/// </summary>
			public NodeTag(string path, int folderId)
			{
				_path = path;
				_folderId = folderId;
				_checkedNum = 0;
			}
		}

		/// <summary>
		/// Makes tags equal by FolderId alone, so the same folder reached through two nodes is
		/// queued once.
		/// </summary>
		private class NodeTagComparer : EqualityComparer<NodeTag>
		{
			public override bool Equals(NodeTag o1, NodeTag o2)
			{
				return o1.FolderId == o2.FolderId;
			}

            /// <summary>
            /// Returns the comparer object's own hash rather than one taken from the tag, so all
            /// tags share one hash and Equals on FolderId alone separates them.
            /// </summary>
            public override int GetHashCode(NodeTag o)
            {
                return base.GetHashCode();
            }

            public NodeTagComparer()
			{
			}
		}

		/// <summary>
		/// Parameterless delegate used with Control.Invoke to run code on the UI thread from the
		/// worker.
		/// </summary>
		private delegate void ToDoDelegate();

		#endregion

		private PermissionsUpdateClass _permissionsUpdate = new PermissionsUpdateClass();

		/// <summary>
		/// Exits the process if the database test fails, before any tree or font is built; in
		/// silent mode the fonts stay null and the tree stays empty.
		/// </summary>
		public MainForm(bool silent)
		{
			_silentMode = silent;

			InitializeComponent();

			_puDataAccess = new PUDataAccess();
			if (!_puDataAccess.TestConnection())
			{
				MessageBox.Show("Could not be connected to the database. Please check AM Files edition archive database settings.");
				Environment.Exit(0);
			}

			_nodeTagComparer = new NodeTagComparer();
			_foldersToProcess = new HashSet<NodeTag>(_nodeTagComparer);

			if (!silent)
			{
				_fontNormal = new Font(treeViewFolders.Font, FontStyle.Regular);
				_fontBold = new Font(treeViewFolders.Font, FontStyle.Bold);

				InitializeTree();
			}
			else
			{
				Visible = false;
			}
		}

		/// <summary>
		/// Called at the start of each run so counts and rows never carry over from a previous run.
		/// </summary>
		private void InitializeResults()
		{
			_filesSuccess = 0;
			_foldersSuccess = 0;

			_filesSkipped = 0;
			_foldersSkipped = 0;

			_filesFailed = 0;
			_foldersFailed = 0;

			_success = CreateResultsTable("succeedtab");
			_skipped = CreateResultsTable("skippedtab");
			_failed = CreateResultsTable("failedtab");
		}

		private DataTable CreateResultsTable(string tablename)
		{
			DataTable tab = new DataTable(tablename);
			tab.Columns.Add("Path");
			tab.Columns.Add("Result");

			return tab;
		}

		/// <summary>
		/// Loads two levels: the top folders from GetArchivedSubFolders(-1) and the direct children
		/// of each. Deeper levels are added by treeViewFolders_NodeMouseClick. A child tag's Path
		/// is its short name, not a full path.
		/// </summary>
		private void InitializeTree()
		{
			DataTable dtf = _puDataAccess.GetArchivedSubFolders(-1);
			treeViewFolders.Nodes.Clear();

			foreach (DataRow drMainFolder in dtf.Rows)
			{
				string mainFolderName = drMainFolder["SHORTFOLDER"].ToString();
				int mainFolderId = Convert.ToInt32(drMainFolder["FOLDER_ID"]);

				TreeNode tn = CreateDirectoryNode(mainFolderName, mainFolderId);

				DataTable subFolders = _puDataAccess.GetArchivedSubFolders(mainFolderId);

				foreach (DataRow dr in subFolders.Rows)
				{
					string subFolderName = dr["SHORTFOLDER"].ToString();
					int subFolderId = Convert.ToInt32(dr["FOLDER_ID"]);

					TreeNode tNodeSub = new TreeNode(subFolderName) { Tag = new NodeTag(subFolderName, subFolderId) };

					tn.Nodes.Add(tNodeSub);
				}

				treeViewFolders.Nodes.Add(tn);
			}
		}

		private TreeNode CreateDirectoryNode(string path, int folderId)
		{
			TreeNode directoryNode = new TreeNode(path) { Tag = new NodeTag(path, folderId) };
			return directoryNode;
		}

		/// <summary>
		/// Loads grandchildren lazily: when the clicked node is expanded, each child with no nodes
		/// yet is filled from the database. A child with no subfolders stays empty and is queried
		/// again on later clicks. New nodes under a CHECKED_RECURSIVE child are checked so the
		/// recursive selection shows on them.
		/// </summary>
		private void treeViewFolders_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			if (e.Node.IsExpanded)
			{
				foreach (TreeNode tn in e.Node.Nodes)
				{
					if (tn.Nodes.Count == 0)
					{
						NodeTag tag = (NodeTag)tn.Tag;

						DataTable subFolders = _puDataAccess.GetArchivedSubFolders(tag.FolderId);
						foreach (DataRow dr in subFolders.Rows)
						{
							string subFolderName = dr["SHORTFOLDER"].ToString();
							int subFolderId = Convert.ToInt32(dr["FOLDER_ID"]);

							int i = tn.Nodes.Add(CreateDirectoryNode(subFolderName, subFolderId));

							if (tag.CheckedNum == (int)SelectionState.CHECKED_RECURSIVE)
							{
								tn.Nodes[i].Checked = true;
								tn.Nodes[i].Checked = true;
							}

						}
					}
				}
			}
		}

		/// <summary>
		/// Any state other than the first two radio buttons maps to After, so exactly one of the
		/// three filter types is returned.
		/// </summary>
		private PUDataAccess.TimeFilterType GetTimeFilterType()
		{
			PUDataAccess.TimeFilterType time = PUDataAccess.TimeFilterType.NoFilter;

			if (radioButtonNoTimeFilter.Checked)
			{
				time = PUDataAccess.TimeFilterType.NoFilter;
			}
			else if (radioButtonBefore.Checked)
			{
				time = PUDataAccess.TimeFilterType.Before;
			}
			else
			{
				time = PUDataAccess.TimeFilterType.After;
			}

			return time;
		}

		/// <summary>
		/// Combines the calendar's selected day with the picker's time of day, to whole seconds;
		/// the picker's own date part is ignored.
		/// </summary>
		private DateTime GetTimeFilter()
		{
			return new DateTime(monthCalendar1.SelectionStart.Year, monthCalendar1.SelectionStart.Month, monthCalendar1.SelectionStart.Day, dateTimePicker1.Value.Hour, dateTimePicker1.Value.Minute, dateTimePicker1.Value.Second);
		}

		#region Worker

		/// <summary>
		/// Depth-first walk below each row: lists that folder's subfolders with the saved time
		/// filter, updates them, then recurses into them. A null table ends the branch. After
		/// cancellation, each UpdatePermissions call stops at its first row, but this walk still
		/// lists subfolders.
		/// </summary>
		private void UpdateFoldersPermissionsRecursive(DataTable folders, DoWorkEventArgs e)
		{
			if (folders == null)
			{
				return;
			}

			bool updateDocs = !Properties.Settings.Default.FoldersOnly;
			DateTime cDate = Properties.Settings.Default.TimeStamp;
			PUDataAccess.TimeFilterType cFilter = (PUDataAccess.TimeFilterType)Properties.Settings.Default.TimeStampType;

			foreach (DataRow dr in folders.Rows)
			{
				long folderId = Convert.ToInt64(dr["FOLDER_ID"]);

				DataTable subFolders = _puDataAccess.GetArchivedSubFolders((int)folderId, cFilter, cDate);
				UpdatePermissions(subFolders, updateDocs, e);
				UpdateFoldersPermissionsRecursive(subFolders, e);
			}
		}

		/// <summary>
		/// Run entry point; it reads options from Properties.Settings, not the controls, so
		/// InitializeToDoWork must have run first. For each queued tag it takes the rows
		/// GetArchivedFolders returns: CHECKED_NOT_RECURSIVE updates only those, CHECKED_RECURSIVE
		/// also walks every subfolder, and any other state does nothing. The log is closed even if
		/// an item throws.
		/// </summary>
		private void UpdatePermissions(DoWorkEventArgs e)
		{
			InitializeResults();

			stopWatch.Reset();
			stopWatch.Start();

			_puLogs = new PULogs();

			bool updateDocs = !Properties.Settings.Default.FoldersOnly;
			DateTime cDate = Properties.Settings.Default.TimeStamp;
			PUDataAccess.TimeFilterType cFilter = (PUDataAccess.TimeFilterType)Properties.Settings.Default.TimeStampType;

			try
			{
				foreach (NodeTag tag in _foldersToProcess)
				{
					var folders = _puDataAccess.GetArchivedFolders(tag.FolderId, cFilter, cDate);
					if (tag.CheckedNum == (int)SelectionState.CHECKED_NOT_RECURSIVE)
					{
						UpdatePermissions(folders, updateDocs, e);
					}
					else if (tag.CheckedNum == (int)SelectionState.CHECKED_RECURSIVE)
					{
						UpdatePermissions(folders, updateDocs, e);
						UpdateFoldersPermissionsRecursive(folders, e);
					}
				}

				stopWatch.Stop();
			}
			finally
			{
				_puLogs.CloseLogs();
			}
		}

		/// <summary>
		/// Processes one table of folder rows; the progress bar is reset per table, so it shows
		/// progress within the current table only.
		/// </summary>
		private void UpdatePermissions(DataTable folders, bool updateDocs, DoWorkEventArgs e)
		{
			try
			{
				if (!_silentMode)
				{
					// Control properties are set through Invoke because in interactive mode this
					// runs on the worker thread.
					this.Invoke(new ToDoDelegate(() => progressBar.Value = 0));
					this.Invoke(new ToDoDelegate(() => progressBar.Maximum = folders.Rows.Count));
				}

				for (int i = 0; i < folders.Rows.Count; i++)
				{
					// e is null in silent mode, so cancellation is checked only in worker runs;
					// setting e.Cancel makes RunWorkerCompleted see Cancelled.
					if (backgroundWorker.CancellationPending && e != null)
					{
						e.Cancel = true;
						break;
					}

					string id = folders.Rows[i]["ACL_ID"].ToString();
					// A blank ACL_ID is passed as 0.
					long acl_id = String.IsNullOrWhiteSpace(id) ? 0 : Convert.ToInt64(id);
					string path = folders.Rows[i]["FOLDER"].ToString();
					long folderId = Convert.ToInt64(folders.Rows[i]["FOLDER_ID"]);

					string error = "";

					// Folders are updated with an empty file name; documents use the same call
					// with their file name.
					var result = _permissionsUpdate.UpdatePermissions(_puDataAccess._machineID, path, string.Empty, folderId, acl_id, out error);

					// A folder's documents are processed after the folder's own update but before
					// its result is recorded.
					if (updateDocs)
					{
						UpdateDocumentsPermissions((int)folderId, path);
					}

					AddResults(path, result, error);

					_puLogs.AddRecordToLog(path, result, error);

					// Reports i*100/count for the row just done, e.g. 0, 25, 50, 75 for four rows.
					// The handler ignores the value and steps the bar by one, so with Maximum set
					// to the row count the bar is full after the last row.
					backgroundWorker.ReportProgress(i * 100 / folders.Rows.Count);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("PermissionsUpdate>>UpdateFoldersPermissions: " + ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Updates each document in the folder that passes the saved time filter; the reported path
		/// joins folderName and the file name with no separator added.
		/// </summary>
		private void UpdateDocumentsPermissions(int folderId, string folderName)
		{
			DataTable docs = _puDataAccess.GetArchivedFiles(folderId, (PUDataAccess.TimeFilterType)Properties.Settings.Default.TimeStampType, Properties.Settings.Default.TimeStamp);

			foreach (DataRow dr in docs.Rows)
			{
				string id = dr["ACL_ID"].ToString();
				long acl_id = String.IsNullOrWhiteSpace(id) ? 0 : Convert.ToInt64(id);
				string name = dr["FILENAMEA"].ToString();
				long fileId = Convert.ToInt64(dr["PAM_FS_DOC_ID"]);

				string error = "";

				var result = _permissionsUpdate.UpdatePermissions(_puDataAccess._machineID, folderName, name, fileId, acl_id, out error);

				AddResults(folderName + name, result, error);
				_puLogs.AddRecordToLog(folderName + name, result, error);
			}
		}

		/// <summary>
		/// Each call increments one folder counter and adds a row to the matching table; anything
		/// not UP_OK or UP_SKIPPED goes to the failed table with the error text as its Result.
		/// </summary>
		private void AddResults(string path, PermissionsUpdateClass.ResultUpdatePermissions result, string errorString)
		{
			if (result == PermissionsUpdateClass.ResultUpdatePermissions.UP_OK)
			{
				_foldersSuccess++;
				_success.Rows.Add(path, "OK");
			}
			else if (result == PermissionsUpdateClass.ResultUpdatePermissions.UP_SKIPPED)
			{
				_foldersSkipped++;
				_skipped.Rows.Add(path, "SKIPPED");
			}
			else
			{
				_foldersFailed++;
				_failed.Rows.Add(path, errorString);
			}
		}

		/// <summary>
		/// Ignores ProgressPercentage and advances by the bar's Step of 1 per reported item.
		/// </summary>
		private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			progressBar.PerformStep();
		}

		/// <summary>
		/// Runs on the UI thread after the worker ends. Only a normal finish shows the ResultDial
		/// with totals; cancel and error show a message. The buttons, bar and stopwatch panel are
		/// reset in every case.
		/// </summary>
		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			ResultDial rd = new ResultDial();
			DataSet ds = new DataSet();
			ds.Tables.Add(_success);
			ds.Tables.Add(_skipped);
			ds.Tables.Add(_failed);
			rd.DSResults = ds;

			if (e.Cancelled)
			{
				MessageBox.Show("Cancelled");
			}
			else if (e.Error != null)
			{
				MessageBox.Show(string.Format("Error: {0}", e.Error.Message));
			}
			else
			{
				rd.succeeded = _filesSuccess + _foldersSuccess;
				rd.skipped = _filesSkipped + _foldersSkipped;
				rd.failed = _filesFailed + _foldersFailed;
				rd.ShowDialog();
			}

			buttonStart.Enabled = true;
			buttonCancel.Enabled = false;
			progressBar.Visible = false;
			panelStopWatch.Visible = false;
		}
		#endregion

		/// <summary>
		/// Only this radio button is wired; picking Before or After unchecks it and so raises this
		/// handler too. The calendar panel is enabled only when a time filter is chosen, with a
		/// grey or blue title to match.
		/// </summary>
		private void radioButtonNoTimeFilter_CheckedChanged(object sender, EventArgs e)
		{
			panelCalendar.Enabled = !radioButtonNoTimeFilter.Checked;

			if (radioButtonNoTimeFilter.Checked)
			{
				monthCalendar1.TitleBackColor = Color.FromArgb(205, 205, 205);
			}
			else
			{
				monthCalendar1.TitleBackColor = Color.FromArgb(0, 112, 205);
			}
		}

		/// <summary>
		/// InitializeToDoWork runs first to collect the current selection and write the filter
		/// options; Save then stores FolderSettings together with those options. Nothing is saved
		/// when no folder is checked.
		/// </summary>
		private void buttonSaveSettings_Click(object sender, EventArgs e)
		{
			InitializeToDoWork();

			if (_foldersToProcess.Count > 0)
			{
				string filterSettings = GetFoldersToProcess();

				Properties.Settings.Default.FolderSettings = filterSettings;
				Properties.Settings.Default.Save();

				MessageBox.Show("Filter settings are successfully saved.");
			}
			else
			{
				MessageBox.Show("There are no folders selected. Please select some folders for processing.");
			}
		}

		private void buttonLoadSettings_Click(object sender, EventArgs e)
		{
			FilterSettingsView view = new FilterSettingsView();
			view.Show();
		}

		/// <summary>
		/// Only requests cancellation; the worker notices it at the next row it processes.
		/// </summary>
		private void buttonCancel_Click(object sender, EventArgs e)
		{
			try
			{
				if (backgroundWorker.WorkerSupportsCancellation)
				{
					backgroundWorker.CancelAsync();
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("PermissionsUpdate >> Cancel background worker: " + ex.Message);
			}
		}

		private void buttonStart_Click(object sender, EventArgs e)
		{
			DoWork();
		}

		/// <summary>
		/// Ignored while the worker is busy. Interactive mode starts the worker and returns. Silent
		/// mode builds the list from saved settings and runs the whole update on the calling
		/// thread; no RunWorkerCompleted is raised, so no result dialog appears.
		/// </summary>
		public void DoWork()
		{
			if (!backgroundWorker.IsBusy)
			{
				buttonStart.Enabled = false;
				buttonCancel.Enabled = true;

				panelStopWatch.Visible = true;

				progressBar.Visible = true;

				if (!_silentMode)
				{
					backgroundWorker.RunWorkerAsync();
				}
				else
				{
					InitializeToDoWork();
					UpdatePermissions(null);
				}
			}
		}

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// The tree and the options are read on the UI thread.
			this.Invoke(new ToDoDelegate(InitializeToDoWork));

			UpdatePermissions(e);
		}

		/// <summary>
		/// Interactively, copies the UI options into Properties.Settings in memory, saved only when
		/// Save is called as in buttonSaveSettings_Click. Silent mode parses FolderSettings, a
		/// comma list such as "12-1,7-0": type 1 becomes CHECKED_RECURSIVE and any other number
		/// CHECKED_NOT_RECURSIVE. An empty string queues nothing.
		/// </summary>
		private void InitializeToDoWork()
		{
			if (!_silentMode)
			{
				Properties.Settings.Default.FoldersOnly = radioButFolders.Checked;
				Properties.Settings.Default.TimeStamp = GetTimeFilter();
				Properties.Settings.Default.TimeStampType = (int)GetTimeFilterType();

				_foldersToProcess.Clear();

				foreach (TreeNode n in treeViewFolders.Nodes)
				{
					InitializeFoldersToProcessRecursive(n);
				}
			}
			else
			{
				_foldersToProcess.Clear();

				if (Properties.Settings.Default.FolderSettings.Length > 0)
				{
					string str = Properties.Settings.Default.FolderSettings;
					string[] strArray = str.Split(',');

					foreach (string s in strArray)
					{
						string[] folderArray = s.Split('-');
						int folderId = Convert.ToInt32(folderArray[0]);
						int folderType = Convert.ToInt32(folderArray[1]);

						NodeTag tag = new NodeTag();
						tag.FolderId = folderId;
						tag.CheckedNum = folderType == 1 ? (int)SelectionState.CHECKED_RECURSIVE : (int)SelectionState.CHECKED_NOT_RECURSIVE;

						_foldersToProcess.Add(tag);
					}
				}
			}
		}

		/// <summary>
		/// Checked nodes are queued. Below an unchecked or non-recursive node the walk continues,
		/// but it stops at a CHECKED_RECURSIVE node because the worker's recursive walk reaches
		/// that subtree. An unchecked node marked CHECKED_RECURSIVE is neither queued nor
		/// descended.
		/// </summary>
		private void InitializeFoldersToProcessRecursive(TreeNode rootNode)
		{
			NodeTag tag = (NodeTag)rootNode.Tag;
			switch (tag.CheckedNum)
			{
				case (int)SelectionState.UNCHECKED:
				case (int)SelectionState.CHECKED_NOT_RECURSIVE:
				{
					if (rootNode.Checked)
					_foldersToProcess.Add(tag);

					foreach (TreeNode item in rootNode.Nodes)
					{
						InitializeFoldersToProcessRecursive(item);
					}
					break;
				}

				case (int)SelectionState.CHECKED_RECURSIVE:
				{
					if (rootNode.Checked)
					_foldersToProcess.Add(tag);
					break;
				}
			}
		}

		/// <summary>
		/// Serialises the queue as FolderId-type pairs joined by commas, type 1 for
		/// CHECKED_RECURSIVE and 0 otherwise; folder 12 recursive and folder 7 not gives
		/// "12-1,7-0", in set order.
		/// </summary>
		private string GetFoldersToProcess()
		{
			string str = string.Empty;

			foreach (NodeTag tag in _foldersToProcess)
			{
				int type;
				if (tag.CheckedNum == (int)SelectionState.CHECKED_RECURSIVE)
				{
					type = 1;
				}
				else
				{
					type = 0;
				}

				if (!string.IsNullOrEmpty(str))
				{
					str += string.Format(",{0}-{1}", tag.FolderId, type);
				}
				else
				{
					str += string.Format("{0}-{1}", tag.FolderId, type);
				}
			}

			return str;
		}

		/// <summary>
		/// Turns the checkbox into a cycle keyed on Checked and CheckedNum before the change:
		/// unchecked to checked; checked to recursive (bold, uncheck cancelled, descendants
		/// checked); recursive to unchecked (descendants cleared, every ancestor demoted to
		/// CHECKED_NOT_RECURSIVE). An unchecked node already CHECKED_NOT_RECURSIVE goes straight to
		/// recursive.
		/// </summary>
		private void treeViewFolders_BeforeCheck(object sender, TreeViewCancelEventArgs e)
		{
			TreeNode treeNode = e.Node;
			NodeTag tag = (NodeTag)treeNode.Tag;

			if (treeNode.Checked == true)
			{
				switch (tag.CheckedNum)
				{
					case (int)SelectionState.CHECKED_NOT_RECURSIVE:
					{
						tag.CheckedNum = (int)SelectionState.CHECKED_RECURSIVE;
						e.Node.NodeFont = _fontBold;
						// Cancelling keeps the box checked; only the tag, font and descendants
						// change.
						e.Cancel = true;
						CheckSubNodes(treeNode, true);
					}
					break;

					case (int)SelectionState.CHECKED_RECURSIVE:
					{
						tag.CheckedNum = (int)SelectionState.UNCHECKED;
						e.Node.NodeFont = _fontNormal;
						CheckSubNodes(treeNode, false);
						CheckParentNode(treeNode);
					}
					break;
				}
			}
			else
			{
				switch (tag.CheckedNum)
				{
					case (int)SelectionState.CHECKED_NOT_RECURSIVE:
					{
						tag.CheckedNum = (int)SelectionState.CHECKED_RECURSIVE;
						e.Node.NodeFont = _fontBold;
						CheckSubNodes(treeNode, true);
					}
					break;

					default:
					{
						tag.CheckedNum = (int)SelectionState.CHECKED_NOT_RECURSIVE;
						e.Node.NodeFont = _fontNormal;
					}
					break;
				}
			}
			e.Node.Tag = tag;
		}

		private void treeViewFolders_AfterCheck(object sender, TreeViewEventArgs e)
		{
		}

		/// <summary>
		/// Walks up to the root marking each ancestor CHECKED_NOT_RECURSIVE in normal font, since a
		/// recursive selection no longer holds once a descendant is cleared; the ancestors' check
		/// boxes are left as they are.
		/// </summary>
		private void CheckParentNode(TreeNode treeNode)
		{
			TreeNode parentNode = treeNode.Parent;
			if (parentNode == null)
			{
				return;
			}

			NodeTag tag = (NodeTag)parentNode.Tag;
			tag.CheckedNum = (int)SelectionState.CHECKED_NOT_RECURSIVE;
			parentNode.Tag = tag;

			parentNode.NodeFont = _fontNormal;

			CheckParentNode(parentNode);
		}

		private void CheckSubNodes(TreeNode treeNode, bool recursiveCheck)
		{
			foreach (TreeNode node in treeNode.Nodes)
			{
				CheckSubNodesRecursive(node, recursiveCheck);
			}
		}

		/// <summary>
		/// Writes the tag before setting Checked. If that assignment raises
		/// treeViewFolders_BeforeCheck, the handler starts from the written value:
		/// CHECKED_NOT_RECURSIVE on a check ends CHECKED_RECURSIVE and bold, and CHECKED_RECURSIVE
		/// on a checked node ends UNCHECKED, so the subtree follows the parent.
		/// </summary>
		private void CheckSubNodesRecursive(TreeNode treeNode, bool recursiveCheck)
		{
			NodeTag tag = (NodeTag)treeNode.Tag;
			tag.CheckedNum = recursiveCheck ? (int)SelectionState.CHECKED_NOT_RECURSIVE : (int)SelectionState.CHECKED_RECURSIVE;
			treeNode.Tag = tag;

			treeNode.Checked = recursiveCheck;

			foreach (TreeNode node in treeNode.Nodes)
			{
				CheckSubNodesRecursive(node, recursiveCheck);
			}
		}

		private void treeViewFolders_MouseDown(object sender, MouseEventArgs e)
		{
			_bDoubleClick = e.Clicks > 1;
		}

		/// <summary>
		/// Cancels a user collapse when the last mouse press was a double-click, so double-clicking
		/// a node does not fold it.
		/// </summary>
		private void treeViewFolders_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Action == TreeViewAction.Collapse)
			{
				e.Cancel = _bDoubleClick;
			}
		}

		/// <summary>
		/// Same rule for expansion: a double-click does not unfold a node.
		/// </summary>
		private void treeViewFolders_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			if (e.Action == TreeViewAction.Expand)
			{
				e.Cancel = _bDoubleClick;
			}
		}

		/// <summary>
		/// Selection is always cancelled, so no node is ever highlighted; the tree is used for its
		/// check boxes only.
		/// </summary>
		private void treeViewFolders_BeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			e.Cancel = true;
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
		/// Designer layout. The worker is set to report progress and accept cancellation, which
		/// ReportProgress and buttonCancel_Click need, and the progress bar's Step of 1 is what
		/// backgroundWorker_ProgressChanged advances by.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.buttonStart = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.radioButFolders = new System.Windows.Forms.RadioButton();
			this.radioButFoldersFiles = new System.Windows.Forms.RadioButton();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.monthCalendar1 = new System.Windows.Forms.MonthCalendar();
			this.dateTimePicker1 = new System.Windows.Forms.DateTimePicker();
			this.radioButtonNoTimeFilter = new System.Windows.Forms.RadioButton();
			this.radioButtonBefore = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButtonAfter = new System.Windows.Forms.RadioButton();
			this.panelCalendar = new System.Windows.Forms.Panel();
			this.buttonSaveSettings = new System.Windows.Forms.Button();
			this.buttonLoadSettings = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
			this.panelStopWatch = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.treeViewFolders = new PermissionsUpdate.MTreeView();
			this.stopWatch = new PermissionsUpdate.StopWatch();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.panelCalendar.SuspendLayout();
			this.panelStopWatch.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonStart
			// 
			this.buttonStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonStart.Location = new System.Drawing.Point(12, 443);
			this.buttonStart.Name = "buttonStart";
			this.buttonStart.Size = new System.Drawing.Size(75, 23);
			this.buttonStart.TabIndex = 3;
			this.buttonStart.Text = "Start";
			this.buttonStart.UseVisualStyleBackColor = true;
			this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 472);
			this.progressBar.Maximum = 260;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(693, 10);
			this.progressBar.Step = 1;
			this.progressBar.TabIndex = 5;
			this.progressBar.Visible = false;
			// 
			// backgroundWorker
			// 
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
			this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
			this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Enabled = false;
			this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonCancel.Location = new System.Drawing.Point(93, 443);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 6;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// radioButFolders
			// 
			this.radioButFolders.AutoSize = true;
			this.radioButFolders.Checked = true;
			this.radioButFolders.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radioButFolders.Location = new System.Drawing.Point(15, 21);
			this.radioButFolders.Name = "radioButFolders";
			this.radioButFolders.Size = new System.Drawing.Size(88, 17);
			this.radioButFolders.TabIndex = 8;
			this.radioButFolders.TabStop = true;
			this.radioButFolders.Text = "Folders only";
			this.radioButFolders.UseMnemonic = false;
			this.radioButFolders.UseVisualStyleBackColor = true;
			// 
			// radioButFoldersFiles
			// 
			this.radioButFoldersFiles.AutoSize = true;
			this.radioButFoldersFiles.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.radioButFoldersFiles.Location = new System.Drawing.Point(15, 43);
			this.radioButFoldersFiles.Name = "radioButFoldersFiles";
			this.radioButFoldersFiles.Size = new System.Drawing.Size(110, 17);
			this.radioButFoldersFiles.TabIndex = 9;
			this.radioButFoldersFiles.Text = "Folders and files";
			this.radioButFoldersFiles.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButFoldersFiles);
			this.groupBox1.Controls.Add(this.radioButFolders);
			this.groupBox1.Location = new System.Drawing.Point(444, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(261, 84);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			// 
			// monthCalendar1
			// 
			this.monthCalendar1.BackColor = System.Drawing.SystemColors.Window;
			this.monthCalendar1.ForeColor = System.Drawing.SystemColors.WindowText;
			this.monthCalendar1.Location = new System.Drawing.Point(22, 9);
			this.monthCalendar1.MaxSelectionCount = 1;
			this.monthCalendar1.Name = "monthCalendar1";
			this.monthCalendar1.TabIndex = 13;
			this.monthCalendar1.TitleBackColor = System.Drawing.Color.Gray;
			// 
			// dateTimePicker1
			// 
			this.dateTimePicker1.CustomFormat = "";
			this.dateTimePicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
			this.dateTimePicker1.Location = new System.Drawing.Point(22, 173);
			this.dateTimePicker1.Name = "dateTimePicker1";
			this.dateTimePicker1.ShowUpDown = true;
			this.dateTimePicker1.Size = new System.Drawing.Size(206, 22);
			this.dateTimePicker1.TabIndex = 14;
			// 
			// radioButtonNoTimeFilter
			// 
			this.radioButtonNoTimeFilter.AutoSize = true;
			this.radioButtonNoTimeFilter.Checked = true;
			this.radioButtonNoTimeFilter.Location = new System.Drawing.Point(19, 19);
			this.radioButtonNoTimeFilter.Name = "radioButtonNoTimeFilter";
			this.radioButtonNoTimeFilter.Size = new System.Drawing.Size(92, 17);
			this.radioButtonNoTimeFilter.TabIndex = 15;
			this.radioButtonNoTimeFilter.TabStop = true;
			this.radioButtonNoTimeFilter.Text = "No time filter";
			this.radioButtonNoTimeFilter.UseVisualStyleBackColor = true;
			this.radioButtonNoTimeFilter.CheckedChanged += new System.EventHandler(this.radioButtonNoTimeFilter_CheckedChanged);
			// 
			// radioButtonBefore
			// 
			this.radioButtonBefore.AutoSize = true;
			this.radioButtonBefore.Location = new System.Drawing.Point(19, 41);
			this.radioButtonBefore.Name = "radioButtonBefore";
			this.radioButtonBefore.Size = new System.Drawing.Size(144, 17);
			this.radioButtonBefore.TabIndex = 16;
			this.radioButtonBefore.Text = "Items processed before";
			this.radioButtonBefore.UseVisualStyleBackColor = true;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioButtonAfter);
			this.groupBox2.Controls.Add(this.radioButtonBefore);
			this.groupBox2.Controls.Add(this.radioButtonNoTimeFilter);
			this.groupBox2.Controls.Add(this.panelCalendar);
			this.groupBox2.Location = new System.Drawing.Point(444, 102);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(261, 311);
			this.groupBox2.TabIndex = 17;
			this.groupBox2.TabStop = false;
			// 
			// radioButtonAfter
			// 
			this.radioButtonAfter.AutoSize = true;
			this.radioButtonAfter.Location = new System.Drawing.Point(19, 63);
			this.radioButtonAfter.Name = "radioButtonAfter";
			this.radioButtonAfter.Size = new System.Drawing.Size(134, 17);
			this.radioButtonAfter.TabIndex = 17;
			this.radioButtonAfter.Text = "Items processed after";
			this.radioButtonAfter.UseVisualStyleBackColor = true;
			// 
			// panelCalendar
			// 
			this.panelCalendar.BackColor = System.Drawing.Color.White;
			this.panelCalendar.Controls.Add(this.dateTimePicker1);
			this.panelCalendar.Controls.Add(this.monthCalendar1);
			this.panelCalendar.Enabled = false;
			this.panelCalendar.Location = new System.Drawing.Point(6, 86);
			this.panelCalendar.Name = "panelCalendar";
			this.panelCalendar.Size = new System.Drawing.Size(249, 205);
			this.panelCalendar.TabIndex = 18;
			// 
			// buttonSaveSettings
			// 
			this.buttonSaveSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonSaveSettings.Location = new System.Drawing.Point(262, 443);
			this.buttonSaveSettings.Name = "buttonSaveSettings";
			this.buttonSaveSettings.Size = new System.Drawing.Size(75, 23);
			this.buttonSaveSettings.TabIndex = 18;
			this.buttonSaveSettings.Text = "Save filter";
			this.toolTip1.SetToolTip(this.buttonSaveSettings, "Save current filter");
			this.buttonSaveSettings.UseVisualStyleBackColor = true;
			this.buttonSaveSettings.Click += new System.EventHandler(this.buttonSaveSettings_Click);
			// 
			// buttonLoadSettings
			// 
			this.buttonLoadSettings.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.buttonLoadSettings.Location = new System.Drawing.Point(343, 443);
			this.buttonLoadSettings.Name = "buttonLoadSettings";
			this.buttonLoadSettings.Size = new System.Drawing.Size(75, 23);
			this.buttonLoadSettings.TabIndex = 19;
			this.buttonLoadSettings.Text = "View filter";
			this.toolTip2.SetToolTip(this.buttonLoadSettings, "View saved filter");
			this.buttonLoadSettings.UseVisualStyleBackColor = true;
			this.buttonLoadSettings.Click += new System.EventHandler(this.buttonLoadSettings_Click);
			// 
			// panelStopWatch
			// 
			this.panelStopWatch.Controls.Add(this.label1);
			this.panelStopWatch.Controls.Add(this.stopWatch);
			this.panelStopWatch.Location = new System.Drawing.Point(565, 435);
			this.panelStopWatch.Name = "panelStopWatch";
			this.panelStopWatch.Size = new System.Drawing.Size(140, 30);
			this.panelStopWatch.TabIndex = 22;
			this.panelStopWatch.Visible = false;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 9);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(75, 13);
			this.label1.TabIndex = 21;
			this.label1.Text = "Elapsed time:";
			// 
			// panel3
			// 
			this.panel3.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(112)))), ((int)(((byte)(205)))));
			this.panel3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.panel3.Controls.Add(this.pictureBox1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel3.Location = new System.Drawing.Point(0, 489);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(718, 30);
			this.panel3.TabIndex = 23;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(219, 30);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// treeViewFolders
			// 
			this.treeViewFolders.BackColor = System.Drawing.Color.White;
			this.treeViewFolders.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.treeViewFolders.CheckBoxes = true;
			this.treeViewFolders.Location = new System.Drawing.Point(12, 12);
			this.treeViewFolders.Name = "treeViewFolders";
			this.treeViewFolders.Size = new System.Drawing.Size(406, 401);
			this.treeViewFolders.TabIndex = 0;
			this.treeViewFolders.BeforeCheck += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeCheck);
			this.treeViewFolders.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeCollapse);
			this.treeViewFolders.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeExpand);
			this.treeViewFolders.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeViewFolders_BeforeSelect);
			this.treeViewFolders.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewFolders_NodeMouseClick);
			this.treeViewFolders.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeViewFolders_MouseDown);
			// 
			// stopWatch
			// 
			this.stopWatch.Elapsed = System.TimeSpan.Parse("00:00:00");
			this.stopWatch.Location = new System.Drawing.Point(80, 4);
			this.stopWatch.Name = "stopWatch";
			this.stopWatch.Size = new System.Drawing.Size(57, 23);
			this.stopWatch.TabIndex = 20;
			this.stopWatch.Text = "stopWatch1";
			this.stopWatch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(718, 519);
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.panelStopWatch);
			this.Controls.Add(this.buttonLoadSettings);
			this.Controls.Add(this.buttonSaveSettings);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.buttonStart);
			this.Controls.Add(this.treeViewFolders);
			this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "File system permissions update";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.panelCalendar.ResumeLayout(false);
			this.panelStopWatch.ResumeLayout(false);
			this.panelStopWatch.PerformLayout();
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
