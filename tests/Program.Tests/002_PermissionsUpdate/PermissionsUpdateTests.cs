/*
 * Runs the permissions-update tool end to end against a SQL Server process started under Mono. The
 * database holds a small archive whose folders and files are mirrored on disk under a temp
 * directory. ArchiveDatabase is the class fixture: it starts the server, loads the schema script
 * batch by batch, seeds rows and matching files, and removes everything on Dispose. Each test
 * points the tool at that server through the HKLM key written by ToolKey. It then opens MainForm
 * on its own STA thread through WithWindow, calls DoWork without a window, or calls PUDataAccess
 * directly, and checks dialogs, log files or rows. Settings.Default is shared by the whole
 * process, so every test that changes it reloads or resets it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using PermissionsUpdate;
using Settings = PermissionsUpdate.Properties.Settings;
using Xunit;

namespace Program.Tests.Part002
{
	/// <summary>
	/// The SQL Server stand-in with the archive schema and a small archive of one machine:
	/// root (1) with a (2, file f2.txt and missing.txt) and a/deep (4) and b (3, last updated 2010),
	/// files f1.txt and old.txt (last updated 2010) in root, and gone (5), which is not on disk. Folder 9 belongs to another machine.
	/// </summary>
	public sealed class ArchiveDatabase : IDisposable
	{
		/// <summary>
		/// Machine name the tool is given in the registry key; the seed rows register it as machine
		/// 1, so only rows with MACHINE_ID 1 belong to it.
		/// </summary>
		public const string Machine = "PU002TEST";
		/// <summary>
		/// Unique per fixture instance, so runs never share data files or seeded folders; every
		/// archived path is this directory followed by a path such as "/root/a/".
		/// </summary>
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "pu002-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Starts on the master catalog and is switched to PAM002 in Fill once that database
		/// exists; Exec and Query always use its current value.
		/// </summary>
		public string ConnectionString;
		/// <summary>
		/// Chosen once by FreePort and shared by the server's environment, the connection string
		/// and ToolKey.
		/// </summary>
		public readonly int Port;
		readonly Process _server;
		/// <summary>
		/// One-shot watchdog that stops the server after ten minutes even if Dispose is never
		/// reached.
		/// </summary>
		readonly System.Threading.Timer _limit;

		public ArchiveDatabase()
		{
			// Walks up from the test binaries to the folder holding Program.sln, which is the base
			// for the server executable and the schema script.
			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));

			Port = FreePort();
			Directory.CreateDirectory(Path.Combine(Dir, "data"));
			// The server runs as a separate mono process and takes its port and data folder from
			// environment variables rather than from arguments.
			var psi = new ProcessStartInfo("mono", Path.Combine(root, "stubs/SqlServer/bin/Debug/net48/SqlServer.exe")) { UseShellExecute = false };
			psi.EnvironmentVariables["SQLSERVER_PORT"] = Port.ToString();
			psi.EnvironmentVariables["SQLSERVER_DATA"] = Path.Combine(Dir, "data");
			_server = Process.Start(psi);
			// An infinite period makes the timer fire only once.
			_limit = new System.Threading.Timer(_ => Stop(), null, TimeSpan.FromMinutes(10), Timeout.InfiniteTimeSpan);
			try
			{
				// Fill runs after the server process exists, so a failure while seeding must still
				// stop the process and delete Dir; Dispose does both before the exception is
				// rethrown.
				Fill(root);
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		void Fill(string root)
		{
			// Connects to master first because PAM002 does not exist yet.
			ConnectionString = string.Format("Data Source=127.0.0.1,{0};Initial Catalog=master;User ID=sa;Password=pu002", Port);
			// Polls for up to 30 seconds until the server accepts a TCP connection; a
			// SocketException means it is not listening yet.
			WaitFor(() => { try { using (var c = new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; } }, 30);

			Exec("CREATE DATABASE PAM002");
			// Every later statement, the schema included, runs inside PAM002.
			ConnectionString = ConnectionString.Replace("master", "PAM002");
			string schema = File.ReadAllText(Path.Combine(root, "002_PermissionsUpdate/sql/PermissionsUpdate.sql"));
			// GO is a batch separator and not T-SQL, so the script is split on lines holding only
			// GO and each non-blank batch is sent on its own.
			foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline).Where(b => b.Trim().Length > 0))
				Exec(batch);

			// Machine 2 exists only so that folder 9 can belong to a machine the tool is not
			// configured for.
			Exec("INSERT INTO dbo.PAM_FS_MACHINES (ID, NAME) VALUES (1, @p0), (2, @p1)", Machine, "OTHER");
			// Parents are inserted before their children, and a folder row must exist before
			// AddFile looks up its path.
			AddFolder(1, null, 1, "root", "/root/", null);
			AddFolder(2, 1, 1, "a", "/root/a/", null);
			AddFolder(3, 1, 1, "b", "/root/b/", new DateTime(2010, 1, 1));
			AddFolder(4, 2, 1, "deep", "/root/a/deep/", null);
			AddFolder(5, null, 1, "gone", "/gone/", null);
			AddFolder(9, null, 2, "other", "/other/", null);
			AddFile(10, 1, "f1.txt");
			AddFile(11, 2, "f2.txt");
			AddFile(12, 2, "missing.txt");
			AddFile(13, 1, "old.txt", new DateTime(2010, 1, 1));
			// AddFile created missing.txt on disk, so deleting it leaves a document row with no
			// file; gone likewise keeps its folder row without a directory.
			File.Delete(Path.Combine(Dir, "root/a/missing.txt"));
			Directory.Delete(Path.Combine(Dir, "gone"));
		}

		void AddFolder(int id, int? parent, int machine, string name, string path, DateTime? updated)
		{
			// Paths start and end with "/", so Dir + path gives the full directory, and the FOLDER
			// column stores it with a trailing slash that AddFile appends names to.
			Directory.CreateDirectory(Dir + path);
			Exec("INSERT INTO dbo.PAM_FS_FOLDERS (FOLDER_ID, PARENT_ID, MACHINE_ID, SHORTFOLDER, FOLDER, LAST_UPDATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
				id, (object)parent ?? DBNull.Value, machine, name, Dir + path, (object)updated ?? DBNull.Value);
		}

		void AddFile(int id, int folder, string name, DateTime? updated = null)
		{
			// Reads the stored full path back so the file lands where the row says; the folder row
			// must already exist or Rows[0] throws.
			string folderPath = (string)Query("SELECT FOLDER FROM dbo.PAM_FS_FOLDERS WHERE FOLDER_ID = @p0", folder).Rows[0][0];
			// Each seeded file contains its own name as text.
			File.WriteAllText(folderPath + name, name);
			// MACHINE_ID is fixed at 1, so every seeded document belongs to Machine.
			Exec("INSERT INTO dbo.PAM_FS_DOCUMENT (PAM_FS_DOC_ID, FOLDER_ID, MACHINE_ID, FILENAMEA, LAST_UPDATE) VALUES (@p0, @p1, 1, @p2, @p3)",
				id, folder, name, (object)updated ?? DBNull.Value);
		}

		/// <summary>
		/// Opens a new connection for each statement; extra arguments are bound by position through
		/// Command.
		/// </summary>
		public void Exec(string sql, params object[] args)
		{
			using (var conn = new SqlConnection(ConnectionString))
			using (var cmd = Command(conn, sql, args))
			{
				conn.Open();
				cmd.ExecuteNonQuery();
			}
		}

		public DataTable Query(string sql, params object[] args)
		{
			var table = new DataTable();
			using (var conn = new SqlConnection(ConnectionString))
			using (var cmd = Command(conn, sql, args))
			{
				conn.Open();
				// The adapter copies the whole result into table while the connection is open, so
				// the table stays usable after the connection is disposed.
				new SqlDataAdapter(cmd).Fill(table);
			}
			return table;
		}

		static SqlCommand Command(SqlConnection conn, string sql, object[] args)
		{
			var cmd = new SqlCommand(sql, conn);
			// Names follow argument positions: the first extra argument is @p0, the second @p1, so
			// the SQL text must use those names.
			for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
			return cmd;
		}

		public static int FreePort()
		{
			// Port 0 lets the system pick any free loopback port; the listener is stopped right
			// away so the number can be handed to the server.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// Checks done every 100 ms and throws TimeoutException once more than seconds have passed;
		/// 30 seconds allow about 300 checks.
		/// </summary>
		public static void WaitFor(Func<bool> done, int seconds)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done())
			{
				if (DateTime.Now > end) throw new TimeoutException();
				Thread.Sleep(100);
			}
		}

		void Stop()
		{
			// Called by both the watchdog and Dispose; Kill is skipped when the process has
			// already ended.
			if (!_server.HasExited) _server.Kill();
			// Waits up to five seconds for the process to end before Dispose deletes its data
			// folder.
			_server.WaitForExit(5000);
		}

		public void Dispose()
		{
			// Stops the watchdog before the server is stopped here.
			_limit.Dispose();
			Stop();
			// The recursive delete takes the server data, the seeded tree and every work folder
			// made by InLogFolder.
			Directory.Delete(Dir, true);
		}
	}

	/// <summary>
	/// Sends callbacks to the thread that owns control: Post queues them through BeginInvoke
	/// without waiting, while Send blocks through Invoke until the callback has run.
	/// </summary>
	sealed class FormContext : SynchronizationContext
	{
		readonly Control _control;

		public FormContext(Control control)
		{
			_control = control;
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_control.BeginInvoke(d, state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			_control.Invoke(d, state);
		}
	}

	/// <summary>
	/// The shared collection keeps these tests from running alongside other window tests in the
	/// process, and the class fixture gives every test here the same seeded database.
	/// </summary>
	[Collection("Windows in this process")]
	public class PermissionsUpdateTests : IClassFixture<ArchiveDatabase>
	{
		/// <summary>
		/// Relative to HKEY_LOCAL_MACHINE; the tool reads its database settings and machine name
		/// from this key.
		/// </summary>
		const string KeyPath = @"Software\Brabefen\fsaPAM";
		readonly ArchiveDatabase _db;

		public PermissionsUpdateTests(ArchiveDatabase db)
		{
			_db = db;
		}

		/// <summary>Encrypted as the installer writes dbpassword.</summary>
		internal static string Encrypt(string text)
		{
			// The key is the 16-byte MD5 hash of a fixed passphrase, a size TripleDES accepts; ECB
			// uses no IV, so the same text always gives the same Base64 output.
			using (var md5 = new MD5CryptoServiceProvider())
			using (var des = new TripleDESCryptoServiceProvider { Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
			{
				des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("Brabefen"));
				byte[] data = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
			}
		}

		/// <summary>Points the tool at the given server through the HKLM key; the key's former values come back on Dispose.</summary>
		sealed class ToolKey : IDisposable
		{
			/// <summary>
			/// Values the key held before the test, written back by Dispose.
			/// </summary>
			readonly Dictionary<string, object> _saved = new Dictionary<string, object>();
			/// <summary>
			/// Tells Dispose whether to delete the key or restore it.
			/// </summary>
			readonly bool _existed;

			public ToolKey(int port)
			{
				using (RegistryKey old = Registry.LocalMachine.OpenSubKey(KeyPath))
				{
					_existed = old != null;
					if (old != null) foreach (string n in old.GetValueNames()) _saved[n] = old.GetValue(n);
				}
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
				{
					key.SetValue("dbtype", "sqlserver");
					// Holds neither user nor password; those come from dbuser and the encrypted
					// dbpassword.
					key.SetValue("dbconnectionstring", string.Format("Data Source=127.0.0.1,{0};Initial Catalog=PAM002", port));
					key.SetValue("dbschema", "dbo");
					key.SetValue("dbuser", "sa");
					key.SetValue("dbpassword", Encrypt("pu002"));
					// Must match the seeded machine row so that the tool sees machine 1's folders.
					key.SetValue("MachineName", ArchiveDatabase.Machine);
				}
			}

			public void Dispose()
			{
				if (!_existed)
				{
					// The false argument means a missing key raises no exception.
					Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false);
					return;
				}
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyPath))
				{
					// Values written during the test are deleted first so names the former key
					// lacked do not remain, and then the saved values are written back.
					foreach (string n in key.GetValueNames()) key.DeleteValue(n);
					foreach (var v in _saved) key.SetValue(v.Key, v.Value);
				}
			}
		}

		static T Field<T>(object o, string name)
		{
			// Reads a private instance field by name; a wrong name makes GetField return null and
			// the call throw.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>The text of a MessageBox (Mono draws it; it is no control).</summary>
		static string MessageText(Form box)
		{
			// Reads msgbox_text when the form has that field, otherwise the form's own Text.
			FieldInfo f = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
			return f == null ? box.Text : (string)f.GetValue(box);
		}

		static int State(TreeNode node)
		{
			// Reads CheckedNum from the node's Tag: the checkbox test shows 0 for off, 1 for this
			// folder and 2 for this folder with subfolders.
			return (int)node.Tag.GetType().GetProperty("CheckedNum").GetValue(node.Tag);
		}

		/// <summary>
		/// Runs script on its own UI thread with the window open. Every other window that opens is
		/// passed to onDialog and closed. The thread gets two minutes.
		/// </summary>
		void WithWindow(Action<MainForm> script, Action<Form> onDialog)
		{
			// Holds an exception from the window thread so the test thread can rethrow it after
			// Join.
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					using (var form = new MainForm(false))
					using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
					{
						var seen = new HashSet<Form>();
						// Every 100 ms each visible form other than the main window is passed once
						// to onDialog and then closed; seen keeps a closing form from being
						// handled again.
						timer.Tick += (s, e) =>
						{
							// ToList copies OpenForms first because closing a form changes that
							// collection.
							foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
							{
								if (f != form && f.Visible && seen.Add(f))
								{
									onDialog(f);
									f.Close();
								}
							}
						};
						form.Show();
						timer.Start();
						// The script runs on this thread, so while it waits it must pump messages
						// itself through Pump for the timer and posted callbacks to run.
						script(form);
						form.Close();
					}
				}
				catch (Exception ex)
				{
					error = ex;
				}
			});
			// A background thread cannot keep the test process alive if the window hangs.
			thread.IsBackground = true;
			// Windows Forms needs a single-threaded apartment.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "window thread timed out");
			// The window thread's exception is kept as the inner exception.
			if (error != null) throw new Exception("window thread failed", error);
		}

		/// <summary>
		/// Like WaitFor, but it processes window messages between checks, every 20 ms for up to 60
		/// seconds; it must run on the thread whose messages it should process.
		/// </summary>
		static void Pump(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (!done())
			{
				if (DateTime.Now > end) throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>Runs action in a scratch working folder and returns the run's log folder.</summary>
		string InLogFolder(Action action)
		{
			// Lies inside _db.Dir, so the fixture's Dispose removes it.
			string work = Path.Combine(_db.Dir, "work-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
			string before = Environment.CurrentDirectory;
			// The tool writes PermissionsUpdateLogs under the current directory, so each action
			// gets an empty folder; the directory belongs to the whole process, so finally
			// restores it.
			Environment.CurrentDirectory = work;
			try
			{
				action();
			}
			finally
			{
				Environment.CurrentDirectory = before;
			}
			// Single throws unless the action created exactly one log folder.
			return Directory.GetDirectories(Path.Combine(work, "PermissionsUpdateLogs")).Single();
		}

		static int[] Summary(string logs)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(logs, "summary.xml"));
			// Returns the counts in the order succeeded, skipped, failed, each read from a child
			// element of /summary, for example {0, 1, 5}.
			return new[] { "Suceeded", "Skipped", "Failed" }.Select(n => int.Parse(doc.SelectSingleNode("/summary/" + n).InnerText)).ToArray();
		}

		static string[] LogLines(string logs, string name)
		{
			// Drops everything up to and including the first '|'; a line without one is kept whole
			// because IndexOf returns -1.
			return File.ReadAllLines(Path.Combine(logs, name)).Select(l => l.Substring(l.IndexOf('|') + 1)).ToArray();
		}

		/// <summary>
		/// folderSettings lists folder id and recursive flag pairs, so "1-1,5-0" means folder 1
		/// with its subfolders and folder 5 alone.
		/// </summary>
		static void Silent(string folderSettings, bool foldersOnly, int timeStampType = 0)
		{
			Settings.Default.FolderSettings = folderSettings;
			Settings.Default.FoldersOnly = foldersOnly;
			Settings.Default.TimeStampType = timeStampType;
			// A fixed cutoff makes the time-filtered runs give the same result every time.
			Settings.Default.TimeStamp = new DateTime(2015, 1, 1);
			try
			{
				// The whole job runs on the calling thread without the window being shown.
				new MainForm(true).DoWork();
			}
			finally
			{
				// Reload drops the in-memory changes so later tests see the stored settings.
				Settings.Default.Reload();
			}
		}

		[Fact]
		public void Window_ShowsArchivedTree_RunsSelectionWithOptions_ShowsResults()
		{
			string logs = null;
			DataSet results = null;
			int[] counts = null;

			using (new ToolKey(_db.Port))
			{
				logs = InLogFolder(() => WithWindow(form =>
				{
					TreeView tree = Field<TreeView>(form, "treeViewFolders");
					// Only machine 1's folders without a parent are at the top: gone is listed
					// though it is not on disk, and folder 9 never is.
					Assert.Equal(new[] { "root", "gone" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
					Assert.Equal(new[] { "a", "b" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

					TreeNode root = tree.Nodes[0];
					// Two toggles move root to the with-subfolders state, as the checkbox test
					// traces.
					root.Checked = true;
					root.Checked = false;
					Field<RadioButton>(form, "radioButFoldersFiles").Checked = true;
					Field<RadioButton>(form, "radioButtonAfter").Checked = true;
					Field<MonthCalendar>(form, "monthCalendar1").SetDate(new DateTime(2020, 1, 1));
					Field<DateTimePicker>(form, "dateTimePicker1").Value = new DateTime(2020, 1, 1, 0, 0, 0);

					// Mono posts the worker's completion to the first UI thread of the process, which in a
					// test run is another test's; here it goes to this window's thread as in the program.
					SynchronizationContext.SetSynchronizationContext(new FormContext(form));
					// The click starts the worker; Pump keeps messages flowing until the timer has
					// handed over the result dialog.
					Field<Button>(form, "buttonStart").PerformClick();
					Pump(() => results != null);
				}, dialog =>
				{
					// Other forms are ignored here but are still closed by WithWindow.
					var rd = dialog as ResultDial;
					if (rd == null) return;
					results = rd.DSResults;
					counts = new[] { rd.succeeded, rd.skipped, rd.failed };
				}));
			}

			// root recursive after 2020: root, a, a/deep (b was last updated in 2010) and the files
			// f1, f2 fail reading access rules on Mono; missing.txt is not on disk.
			Assert.Equal(new[] { 0, 1, 5 }, counts);
			// The row counts of the dialog's three tables must equal its counters.
			Assert.Equal(new[] { 0, 1, 5 }, new[] { "succeedtab", "skippedtab", "failedtab" }.Select(t => results.Tables[t].Rows.Count).ToArray());
			// The only skipped item is the document whose file was deleted from disk.
			Assert.Equal(_db.Dir + "/root/a/missing.txt", results.Tables["skippedtab"].Rows[0]["Path"]);
			Assert.All(results.Tables["failedtab"].Rows.Cast<DataRow>(), r => Assert.NotEmpty((string)r["Result"]));
			Assert.Equal(new[] { 0, 1, 5 }, Summary(logs));
			// b is outside the time filter, so its path never appears as the part of a failed line
			// before " | ".
			Assert.DoesNotContain(_db.Dir + "/root/b/", LogLines(logs, "UP_FAILED000.log").Select(l => l.Split(new[] { " | " }, StringSplitOptions.None)[0]));
		}

		[Fact]
		public void Start_ReadsSelectionAndOptionsOnTheWindowThread()
		{
			var offThread = new List<string>();
			bool ended = false;
			MainForm window = null;
			// Records any setting changed from a thread other than the window's own.
			System.Configuration.SettingChangingEventHandler changing = (s, e) => { if (window != null && window.InvokeRequired) offThread.Add(e.SettingName); };

			Settings.Default.SettingChanging += changing;
			try
			{
				using (new ToolKey(_db.Port))
				{
					InLogFolder(() => WithWindow(form =>
					{
						window = form;
						// Nodes[1] is gone; one toggle selects it without its subfolders.
						Field<TreeView>(form, "treeViewFolders").Nodes[1].Checked = true;

						SynchronizationContext.SetSynchronizationContext(new FormContext(form));
						Field<Button>(form, "buttonStart").PerformClick();
						// Any dialog, the result or a message, ends the wait.
						Pump(() => ended);
					}, dialog => ended = true));
				}
			}
			finally
			{
				// Unsubscribed and reloaded even on failure, since Settings.Default is shared by
				// every test.
				Settings.Default.SettingChanging -= changing;
				Settings.Default.Reload();
			}

			// The options go into the settings as the tree and controls are read.
			Assert.Empty(offThread);
		}

		[Fact]
		public void SilentRun_ProcessesSavedFilter_WritesLogsOnly()
		{
			string logs;
			using (new ToolKey(_db.Port))
			{
				// Saved filter "1-1,5-0", folders and files, TimeStampType 2.
				logs = InLogFolder(() => Silent("1-1,5-0", false, 2));
			}

			// Saved filter: root with subfolders and gone alone, with files, updated after 2015 (or never).
			Assert.Empty(Application.OpenForms.OfType<ResultDial>());
			Assert.Equal(new[] { 0, 2, 5 }, Summary(logs));
			// The missing file is skipped first, then the folder absent from disk.
			Assert.Equal(new[] { _db.Dir + "/root/a/missing.txt", _db.Dir + "/gone/" }, LogLines(logs, "UP_SKIPPED000.log"));
			string[] failed = LogLines(logs, "UP_FAILED000.log");
			// The order shows a folder's files processed before the folder itself, and a folder
			// before its subfolders.
			Assert.Equal(new[] { "/root/f1.txt", "/root/", "/root/a/f2.txt", "/root/a/", "/root/a/deep/" }.Select(p => _db.Dir + p),
				failed.Select(l => l.Split(new[] { " | " }, StringSplitOptions.None)[0]));
			// Every failed line carries a reason after the separator.
			Assert.All(failed, l => Assert.Contains(" | ", l));
		}

		[Fact]
		public void SilentRun_DescendsOnlyIntoRecursiveSelections()
		{
			string once, recursive;
			using (new ToolKey(_db.Port))
			{
				// Folder 2 is a: "2-0" processes only a, while "2-1" also goes into a/deep;
				// foldersOnly keeps f2.txt out of both logs.
				once = InLogFolder(() => Silent("2-0", true));
				Thread.Sleep(1100);
				recursive = InLogFolder(() => Silent("2-1", true));
			}

			Assert.Equal(new[] { _db.Dir + "/root/a/" }, LogLines(once, "UP_FAILED000.log").Select(l => l.Split(new[] { " | " }, StringSplitOptions.None)[0]));
			Assert.Equal(new[] { _db.Dir + "/root/a/", _db.Dir + "/root/a/deep/" }, LogLines(recursive, "UP_FAILED000.log").Select(l => l.Split(new[] { " | " }, StringSplitOptions.None)[0]));
		}

		[Fact]
		public void SaveFilter_ThenViewFilter_ShowsSelectionOptionsAndPaths()
		{
			var messages = new List<string>();
			DataTable shown = null;
			string optionsLabel = null, timeLabel = null;
			string saved = null;

			try
			{
				using (new ToolKey(_db.Port))
				{
					WithWindow(form =>
					{
						TreeView tree = Field<TreeView>(form, "treeViewFolders");
						// Two toggles put root in the with-subfolders state, then one toggle
						// selects gone alone.
						tree.Nodes[0].Checked = true;
						tree.Nodes[0].Checked = false;
						tree.Nodes[1].Checked = true;
						Field<RadioButton>(form, "radioButtonBefore").Checked = true;
						Field<MonthCalendar>(form, "monthCalendar1").SetDate(new DateTime(2021, 3, 4));
						Field<DateTimePicker>(form, "dateTimePicker1").Value = new DateTime(2021, 3, 4, 5, 6, 7);

						// Saving writes the tree selection to FolderSettings, which is read right
						// after.
						Field<Button>(form, "buttonSaveSettings").PerformClick();
						saved = Settings.Default.FolderSettings;
						Field<Button>(form, "buttonLoadSettings").PerformClick();
						Pump(() => shown != null);
					}, dialog =>
					{
						var view = dialog as FilterSettingsView;
						if (view == null)
						{
							// Message boxes are collected to check for the save confirmation.
							messages.Add(MessageText(dialog));
							return;
						}
						optionsLabel = Field<Label>(view, "labelFilesFolders").Text;
						timeLabel = Field<Label>(view, "labelTimeFilter").Text;
						// A null data source counts as an empty table so that the wait still ends.
						shown = (DataTable)Field<DataGridView>(view, "dataGridView1").DataSource ?? new DataTable();
					});
				}
			}
			finally
			{
				// Reset rather than Reload, so values the save button may have stored are cleared
				// as well.
				Settings.Default.Reset();
			}

			// Root with subfolders and gone alone, in tree order.
			Assert.Equal("1-1,5-0", saved);
			Assert.Contains(messages, m => m.Contains("Filter settings are successfully saved."));
			Assert.Equal("Filter: Folders will be processed.", optionsLabel);
			Assert.Equal(string.Format("Time filter: Folders or files last time updated before {0} will be processed.", new DateTime(2021, 3, 4, 5, 6, 7)), timeLabel);
			Assert.Equal(new[] { _db.Dir + "/root/|Yes", _db.Dir + "/gone/|No" }, shown.Rows.Cast<DataRow>().Select(r => r["Path"] + "|" + r["Recursive"]).ToArray());
		}

		[Fact]
		public void ViewFilter_SavedFolderNoLongerArchived_ShowsTheOthers()
		{
			DataTable shown = null;

			// Folder 77 has no row in the archive.
			Settings.Default.FolderSettings = "1-1,77-0";
			try
			{
				using (new ToolKey(_db.Port))
				{
					WithWindow(form =>
					{
						Field<Button>(form, "buttonLoadSettings").PerformClick();
						Pump(() => shown != null);
					}, dialog =>
					{
						var view = dialog as FilterSettingsView;
						if (view != null) shown = (DataTable)Field<DataGridView>(view, "dataGridView1").DataSource ?? new DataTable();
					});
				}
			}
			finally
			{
				Settings.Default.Reload();
			}

			// The unknown folder is dropped and the known one is still shown.
			Assert.Equal(new[] { _db.Dir + "/root/|Yes" }, shown.Rows.Cast<DataRow>().Select(r => r["Path"] + "|" + r["Recursive"]).ToArray());
		}

		[Fact]
		public void Checkbox_CyclesThisFolder_WithSubfolders_Off()
		{
			using (new ToolKey(_db.Port))
			{
				WithWindow(form =>
				{
					TreeView tree = Field<TreeView>(form, "treeViewFolders");
					TreeNode root = tree.Nodes[0], a = root.Nodes[0];

					// The first toggle gives state 1: root is checked and its child is left alone.
					root.Checked = true;
					Assert.True(root.Checked);
					Assert.Equal(1, State(root));
					Assert.False(a.Checked);

					// Unchecking a node in state 1 moves it to state 2: it stays checked, turns
					// bold, and its children go to state 2.
					root.Checked = false;
					Assert.True(root.Checked);
					Assert.Equal(2, State(root));
					Assert.True(root.NodeFont.Bold);
					Assert.True(a.Checked);
					Assert.Equal(2, State(a));

					// Unchecking a child in state 2 drops it to 0 and moves its parent back to
					// state 1, no longer bold.
					a.Checked = false;
					Assert.False(a.Checked);
					Assert.Equal(0, State(a));
					Assert.Equal(1, State(root));
					Assert.False(root.NodeFont.Bold);

					// From state 1 these three toggles end at state 0 with the child unchecked.
					root.Checked = false;
					root.Checked = true;
					root.Checked = false;
					Assert.False(root.Checked);
					Assert.Equal(0, State(root));
					Assert.False(a.Checked);
				}, dialog => { });
			}
		}

		[Fact]
		public void TimeFilter_AfterAndBefore_KeepUndatedFolders()
		{
			using (new ToolKey(_db.Port))
			{
				// Created while ToolKey points the registry key at the test server.
				var data = new PUDataAccess();
				var date = new DateTime(2015, 6, 1);

				// Sorted subfolder ids of root (1) for one filter type, all at the same cutoff.
				Func<PUDataAccess.TimeFilterType, string[]> ids = t =>
					data.GetArchivedSubFolders(1, t, date).Rows.Cast<DataRow>().Select(r => r["FOLDER_ID"].ToString()).OrderBy(s => s).ToArray();

				Assert.Equal(new[] { "2", "3" }, ids(PUDataAccess.TimeFilterType.NoFilter));
				// After drops b, which was updated before the cutoff, and keeps a, which has no
				// date.
				Assert.Equal(new[] { "2" }, ids(PUDataAccess.TimeFilterType.After));
				// Before keeps both b and the undated a.
				Assert.Equal(new[] { "2", "3" }, ids(PUDataAccess.TimeFilterType.Before));
				// With an earlier cutoff Before drops b as well.
				Assert.Empty(data.GetArchivedSubFolders(1, PUDataAccess.TimeFilterType.Before, new DateTime(2005, 1, 1)).Rows.Cast<DataRow>().Where(r => r["FOLDER_ID"].ToString() == "3"));
			}
		}

		[Fact]
		public void UpdateACL_StoresRulesForItemsWithAndWithoutAclRow()
		{
			using (new ToolKey(_db.Port))
			{
				var data = new PUDataAccess();

				// Folder 4 has no ACL row yet: the call returns 0 and leaves an ACL_ID on the
				// folder row.
				Assert.Equal(0, data.UpdateACL("D:(A;;FA;;;BA)", 1, 4L));
				long aclId = Convert.ToInt64(_db.Query("SELECT ACL_ID FROM dbo.PAM_FS_FOLDERS WHERE FOLDER_ID = 4").Rows[0][0]);
				// Called with that ACL_ID, it replaces the stored rules of the existing row.
				Assert.Equal(0, data.UpdateACL("D:(A;;FR;;;WD)", 2, aclId));
				Assert.Equal("D:(A;;FR;;;WD)", _db.Query("SELECT ACL FROM dbo.PAM_FS_ACL WHERE ACL_ID = @p0", aclId).Rows[0][0]);

				// This overload finds the document by machine, folder path and file name and
				// returns true once its rules are stored.
				Assert.True(data.UpdateACL("D:(A;;FA;;;SY)", 0, data._machineID, _db.Dir + "/root/", "f1.txt"));
				Assert.Equal("D:(A;;FA;;;SY)", _db.Query("SELECT a.ACL FROM dbo.PAM_FS_DOCUMENT d JOIN dbo.PAM_FS_ACL a ON a.ACL_ID = d.ACL_ID WHERE d.PAM_FS_DOC_ID = 10").Rows[0][0]);

				// An unknown id gives -1 and an unknown folder path gives false.
				Assert.Equal(-1, data.UpdateACL("D:", 1, 999L));
				Assert.False(data.UpdateACL("D:", 1, data._machineID, _db.Dir + "/nowhere/", ""));
			}
		}
	}

	[Collection("Windows in this process")]
	public class PermissionsUpdateNoDatabaseTests
	{
		/// <summary>
		/// X11 and XTest calls send a key press to the window that has focus on the display.
		/// </summary>
		[DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
		[DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
		[DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
		[DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

		static void PressEnter()
		{
			IntPtr d = XOpenDisplay(IntPtr.Zero);
			// Converts the keysym to this display's keycode, then sends a press and a release.
			byte key = XKeysymToKeycode(d, (IntPtr)0xff0d);
			XTestFakeKeyEvent(d, key, true, IntPtr.Zero);
			XTestFakeKeyEvent(d, key, false, IntPtr.Zero);
			XFlush(d);
			XCloseDisplay(d);
		}

		[Fact]
		public void DatabaseNotReachable_ShowsMessageAndEnds()
		{
			// Private registry folder: MONO_REGISTRY_PATH makes the child read its registry values
			// from files under it.
			string reg = Path.Combine(Path.GetTempPath(), "pu002-reg-" + Guid.NewGuid().ToString("N"));
			string values = Path.Combine(reg, "LocalMachine/software/brabefen/fsapam");
			Directory.CreateDirectory(values);
			// The connection string names a freshly freed port where nothing listens, with a
			// five-second connect timeout, so the tool cannot reach a database.
			File.WriteAllText(Path.Combine(values, "values.xml"), string.Format(
				"<values><value name=\"dbtype\" type=\"string\">sqlserver</value><value name=\"dbconnectionstring\" type=\"string\">Data Source=127.0.0.1,{0};Initial Catalog=PAM002;Connect Timeout=5</value>" +
				"<value name=\"dbschema\" type=\"string\">dbo</value><value name=\"dbuser\" type=\"string\">sa</value><value name=\"dbpassword\" type=\"string\">{1}</value></values>",
				ArchiveDatabase.FreePort(), PermissionsUpdateTests.Encrypt("pu002")));

			var psi = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PermissionsUpdate.exe"))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = reg
			};
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = reg;
			// Trace output goes to the console, so the test can see when TestConnection has been
			// reached.
			psi.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
			var output = new StringBuilder();
			using (Process p = Process.Start(psi))
			{
				p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
				p.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				try
				{
					// Waits up to 60 seconds; on timeout the exception carries the output so far
					// and whether the process ended.
					try { ArchiveDatabase.WaitFor(() => { lock (output) return output.ToString().Contains("TestConnection"); }, 60); }
					catch (TimeoutException) { throw new Exception(output.ToString() + p.HasExited); }
					// After two seconds the process must still be running, held open by its
					// message.
					Thread.Sleep(2000);
					Assert.False(p.HasExited, "the message should keep the tool open");
					DateTime end = DateTime.Now.AddSeconds(30);
					// Presses Enter about once a second, for up to 30 seconds, until the process
					// ends.
					while (!p.WaitForExit(1000) && DateTime.Now < end)
					{
						PressEnter();
					}
					Assert.True(p.HasExited, "the tool should end after the message");
					Assert.Equal(0, p.ExitCode);
				}
				finally
				{
					if (!p.HasExited) p.Kill();
					Directory.Delete(reg, true);
				}
			}
			// The update itself never ran.
			Assert.DoesNotContain("UpdateFoldersPermissions", output.ToString());
		}

		[Fact]
		public void Settings_SavedFilterSurvivesReload()
		{
			try
			{
				Settings.Default.FolderSettings = "7-1,8-0";
				Settings.Default.FoldersOnly = false;
				Settings.Default.TimeStampType = 2;
				Settings.Default.TimeStamp = new DateTime(2019, 5, 6, 7, 8, 9);
				Settings.Default.Save();
				// The blanked value is in memory only; Reload must bring back the saved one.
				Settings.Default.FolderSettings = "";
				Settings.Default.Reload();

				Assert.Equal("7-1,8-0", Settings.Default.FolderSettings);
				Assert.False(Settings.Default.FoldersOnly);
				Assert.Equal(2, Settings.Default.TimeStampType);
				Assert.Equal(new DateTime(2019, 5, 6, 7, 8, 9), Settings.Default.TimeStamp);
			}
			finally
			{
				// Reset clears what Save stored, so other tests start from the defaults.
				Settings.Default.Reset();
			}
		}
	}
}
