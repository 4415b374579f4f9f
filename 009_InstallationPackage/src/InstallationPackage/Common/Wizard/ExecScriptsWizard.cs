/*
 * Runs a set of SQL script sections against one database connection on a thread-pool thread.
 * Meanwhile a fixed dialog shows one status row per script, a progress bar that counts sections, a
 * stopwatch and a status line. In silent mode the constructor builds the rows and the Shown event
 * starts the run; the worker opens the connection, runs every section in order, stops at the first
 * failing script and writes an HTML error log whose path goes to that script's row. Every control
 * update from the worker is re-posted to the UI thread with BeginInvoke, so updates arrive in call
 * order without blocking the worker. PamLabel is a separate owner-drawn label whose StringFormat
 * is kept in step with TextAlign and Trimming.
 */
#region Using directives

using System.Collections.Generic;
using System.Data.SqlClient;

using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.Data;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Security.Permissions;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;


using Pam.Data;

using Options = System.Collections.Specialized.ListDictionary;


#endregion

namespace InstallationPackage.Common.Wizard
{
    public class ExecScriptsWizard : Form
    {
        private static object _silentLock = new object();
        private Panel gradientPanel1;
        private Button roundedButtonCancelFinish;
        private IContainer components;
        private PamDBConnection _connection;
        /// <summary>
        /// Overwritten by every status-row update, so after a run it holds the last data passed:
        /// the error log path if a script failed, or null after a fully successful run.
        /// </summary>
        private string _scriptLogData;
        private ScriptSectionList[] _scripts;
        private List<ExecutionStatusRow> _statusRows;
        private LinkLabelLinkClickedEventHandler _showErrorDetailsEventHandler;
        /// <summary>
        /// One command shared by every section of a run; it is non-null only between CreateCommand
        /// and DestroyCommand, which also open and close the connection.
        /// </summary>
        private PamDBCommand _currentCommand;
        /// <summary>
        /// Set only by the worker's finally block when no script failed; the close button reads it
        /// to choose OK over Cancel.
        /// </summary>
        private bool _scriptExecuted;
        private bool _success = true;
        private bool _silentRun;
        private ImageSet imageSet;
        private Panel panelExecScript;
        private StopWatch stopWatch;
        private Label label8;
        private Label label9;
        private Panel panelScriptStatus;
        private Label labelExecStatus;
        private PamProgressBar progressBar;
        public string ScriptLogData { get { return _scriptLogData; } }
        public bool IsScriptExecuted { get { return _scriptExecuted; } }

        public bool SilentRun { get { return _silentRun; } set { _silentRun = value; } }

        /// <summary>
        /// Builds only the controls; scripts, connection and component stay unset.
        /// </summary>
        public ExecScriptsWizard()
        {
            _silentRun = false;
            InitializeComponent();
        }

        public ExecScriptsWizard(PamDBConnection connection, ComponentInformation component, ScriptSectionList[] scripts, bool silentRun)
        {
            InitializeComponent();
            _silentRun = silentRun;
            _scripts = scripts;
            _component = component;
            _connection = connection;

            _showErrorDetailsEventHandler = new LinkLabelLinkClickedEventHandler(OnShowErrorDetails);
            // Only silent mode builds the status rows and starts execution once the dialog is shown
            // (a run that ended before ShowDialog would lose its result). Otherwise _statusRows
            // stays null, and the row updates in ExecuteScripts would throw.
            if (_silentRun)
            {
                _statusRows = new List<ExecutionStatusRow>(scripts.Length);
                for (int i = 0; i < scripts.Length; i++)
                {
                    ExecutionStatusRow row = new ExecutionStatusRow();
                    // The row shows only the file name part of ScriptPath, without its folder.
                    row.ScriptName = Path.GetFileName(scripts[i].ScriptPath);
                    row.LinkClicked += this._showErrorDetailsEventHandler;
                    panelScriptStatus.Controls.Add(row);
                    row.Dock = DockStyle.Top;
                    row.BringToFront();
                    _statusRows.Add(row);
                }
                labelExecStatus.Text = "Executing SQL Scripts...";
                Shown += delegate { ExecuteScripts(); };
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imageSet = new ImageSet(components);
            this.gradientPanel1 = new System.Windows.Forms.Panel();
            this.roundedButtonCancelFinish = new System.Windows.Forms.Button();
            this.panelExecScript = new System.Windows.Forms.Panel();
            this.progressBar = new PamProgressBar();
            this.labelExecStatus = new System.Windows.Forms.Label();
            this.panelScriptStatus = new System.Windows.Forms.Panel();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.stopWatch = new StopWatch();
            this.gradientPanel1.SuspendLayout();
            this.panelExecScript.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageSet
            // 
            this.imageSet.ImageSize = new System.Drawing.Size(22, 22);
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Controls.Add(this.roundedButtonCancelFinish);
            this.gradientPanel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gradientPanel1.Location = new System.Drawing.Point(0, 359);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new System.Drawing.Size(570, 32);
            this.gradientPanel1.TabIndex = 15;
            // 
            // roundedButtonCancelFinish
            // 
            this.roundedButtonCancelFinish.BackColor = System.Drawing.Color.Transparent;
            this.roundedButtonCancelFinish.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.roundedButtonCancelFinish.Location = new System.Drawing.Point(484, 6);
            this.roundedButtonCancelFinish.Name = "roundedButtonCancelFinish";
            this.roundedButtonCancelFinish.Size = new System.Drawing.Size(72, 20);
            this.roundedButtonCancelFinish.TabIndex = 0;
            this.roundedButtonCancelFinish.Text = "Cancel";
            this.roundedButtonCancelFinish.UseVisualStyleBackColor = false;
            this.roundedButtonCancelFinish.Click += new System.EventHandler(this.roundedButtonCancelFinish_Click);
            // 
            // panelExecScript
            // 
            this.panelExecScript.Controls.Add(this.stopWatch);
            this.panelExecScript.Controls.Add(this.label8);
            this.panelExecScript.Controls.Add(this.label9);
            this.panelExecScript.Controls.Add(this.panelScriptStatus);
            this.panelExecScript.Controls.Add(this.labelExecStatus);
            this.panelExecScript.Controls.Add(this.progressBar);
            this.panelExecScript.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelExecScript.Location = new System.Drawing.Point(0, 0);
            this.panelExecScript.Name = "panelExecScript";
            this.panelExecScript.Size = new System.Drawing.Size(570, 359);
            this.panelExecScript.TabIndex = 17;
            // 
            // progressBar
            // 
            this.progressBar.Animation = true;
            this.progressBar.BarColorDark = System.Drawing.Color.FromArgb(((int)(((byte)(112)))), ((int)(((byte)(128)))), ((int)(((byte)(144)))));
            this.progressBar.BarColorLight = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(220)))), ((int)(((byte)(220)))));
            this.progressBar.CornerRadius = 2;
            this.progressBar.Location = new System.Drawing.Point(24, 326);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(520, 16);
            this.progressBar.Step = -1;
            this.progressBar.TabIndex = 16;
            this.progressBar.UpdateInterval = 75;
            // 
            // labelExecStatus
            // 
            this.labelExecStatus.Location = new System.Drawing.Point(24, 298);
            this.labelExecStatus.Name = "labelExecStatus";
            this.labelExecStatus.Size = new System.Drawing.Size(454, 28);
            this.labelExecStatus.TabIndex = 17;
            this.labelExecStatus.Text = "Click on Next to execute scripts.";
            this.labelExecStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panelScriptStatus
            // 
            this.panelScriptStatus.AutoScroll = true;
            this.panelScriptStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelScriptStatus.Location = new System.Drawing.Point(24, 68);
            this.panelScriptStatus.Name = "panelScriptStatus";
            this.panelScriptStatus.Size = new System.Drawing.Size(520, 227);
            this.panelScriptStatus.TabIndex = 14;
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label9.ForeColor = System.Drawing.Color.SlateGray;
            this.label9.Location = new System.Drawing.Point(24, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(512, 23);
            this.label9.TabIndex = 19;
            this.label9.Text = "Execute SQL scripts.";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label8
            // 
            this.label8.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.label8.Location = new System.Drawing.Point(24, 44);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(516, 18);
            this.label8.TabIndex = 20;
            this.label8.Text = "Here you can execute the selected SQL scripts to set up the database.";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // stopWatch
            // 
            this.stopWatch.Elapsed = System.TimeSpan.Parse("00:00:00");
            this.stopWatch.Location = new System.Drawing.Point(484, 298);
            this.stopWatch.Name = "stopWatch";
            this.stopWatch.Size = new System.Drawing.Size(60, 28);
            this.stopWatch.TabIndex = 21;
            this.stopWatch.Text = "stopWatch1";
            this.stopWatch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // ExecScriptsWizard
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.BackColor = System.Drawing.SystemColors.Window;
            this.CancelButton = this.roundedButtonCancelFinish;
            this.ClientSize = new System.Drawing.Size(570, 391);
            this.Controls.Add(this.panelExecScript);
            this.Controls.Add(this.gradientPanel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExecScriptsWizard";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Database configuration";
            this.gradientPanel1.ResumeLayout(false);
            this.panelExecScript.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Button.OnClick first copies the button's Cancel result to the form and then raises
        /// Click, so this value wins. Silent mode also calls this handler directly to close the
        /// dialog after a successful run.
        /// </summary>
        private void roundedButtonCancelFinish_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = _scriptExecuted ? DialogResult.OK : DialogResult.Cancel;
        }

        /// <summary>
        /// A second call while a command exists only traces and returns, so the connection opens
        /// once per run. The command is built before Open, so if Open throws, _currentCommand is
        /// already set and the worker's finally can still dispose it and close the connection.
        /// </summary>
        private void CreateCommand()
        {
            if (_currentCommand != null)
            {
                Tools.TraceOutput("CreateCommand", _component.wizardProduct, "There is already a command created.");
                return;
            }
            _currentCommand = new PamDBCommand(_connection, true);
            _currentCommand.CommandType = CommandType.Text;
            // 86400 seconds, which is 24 hours per statement.
            _currentCommand.CommandTimeout = 86400;
            _connection.Open();
        }

        /// <summary>
        /// The trace-and-return guard lets the worker's finally call this even when CreateCommand
        /// was never reached.
        /// </summary>
        private void DestroyCommand()
        {
            if (_currentCommand == null)
            {
                Tools.TraceOutput("DestroyCommand", _component.wizardProduct, "There is no command to destroy.");
                return;
            }
            _currentCommand.Dispose();
            _currentCommand = null;
            _connection.Close();
        }

        private void roundedButtonSaveScript_Click(object sender, System.EventArgs e)
        {
            try
            {
                using (SaveFileDialog savefiledialog = new SaveFileDialog())
                {
                    savefiledialog.Title = "Save Script As";
                    savefiledialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                    savefiledialog.RestoreDirectory = true;
                    savefiledialog.Filter = "SQL Query Files (*.sql)|*.sql|All Files (*.*)|*.*";
                    savefiledialog.FileName = "*.sql";
                    savefiledialog.OverwritePrompt = true;
                    if (savefiledialog.ShowDialog() == DialogResult.OK)
                    {
                        using (StreamWriter sw = new StreamWriter(savefiledialog.FileName, false))
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                InteractException(ex);
            }
        }

        #region ExecuteScripts

        /// <summary>
        /// Runs on the UI thread. It sets the wait cursor and hands the run to a thread-pool thread
        /// so the dialog keeps painting; the worker restores the cursor through SetDefaultCursor
        /// when it ends.
        /// </summary>
        private void ExecuteScripts()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                ThreadPool.QueueUserWorkItem(new WaitCallback(ExecuteScripts));
            }
            catch (Exception ex)
            {
                InteractException(ex);
            }
        }

        public void ParseOracleError(string message, out string error, out int line)
        {
            line = -1;
            error = null;
            Regex regex = new Regex(@"(?<err>ORA-\d+):\s+.+\s+(?<ln>\d+),", RegexOptions.IgnoreCase);
            Match match = regex.Match(message);
            if (match.Success)
            {
                error = match.Groups["err"].Value;
                double ln;
                if (Double.TryParse(match.Groups["ln"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ln))
                {
                    line = Convert.ToInt32(ln);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it reaches controls only through the BeginInvoke
        /// helpers below.
        /// </summary>
        private void ExecuteScripts(object state)
        {
            bool success = true;
            try
            {
                int i = 0;
                int count = 0;
                ScriptSectionList list = null;

                // The first pass resets every row and sums the sections for the progress maximum.
                // For example, scripts with 3 and 5 sections give a maximum of 8.
                for (; i < _scripts.Length; i++)
                {
                    count += _scripts[i].Count;
                    this.InteractUpdateStatusRow(i, ExecutionStatusRow.ScriptStatus.Initial, null);
                }
                InitProgressBar(count);

                this.CreateCommand();

                stopWatch.Start();
                i = 0;
                for (; i < _scripts.Length; i++)
                {
                    try
                    {
                        this.InteractUpdateStatusRow(i, ExecutionStatusRow.ScriptStatus.Running, null);
                        list = _scripts[i];
                        // count is reused here as the section index within the current script. It
                        // advances only after ExecuteNonQuery returns, so in the catch block it
                        // points at the section that failed.
                        count = 0;
                        for (; count < list.Count; count++)
                        {
                            ScriptSection sec = list[count];
                            if (!String.IsNullOrEmpty(sec.Action))
                                UpdateStatusLabel(sec.Action + "...");
                            // Each section is sent as its own batch on the shared command.
                            _currentCommand.CommandTextNoReplace = sec.Text;
                            _currentCommand.ExecuteNonQuery();
                            IncrementProgressBar();
                        }
                        this.InteractUpdateStatusRow(i, ExecutionStatusRow.ScriptStatus.Succeeded, null);
                    }
                    catch (Exception e)
                    {
                        // WriteError reprints the failing section and returns the log path, which
                        // the row receives as its data. The break leaves every later script at
                        // Initial.
                        this.InteractUpdateStatusRow(i, ExecutionStatusRow.ScriptStatus.Failed, WriteError(list, count, e));
                        success = false;
                        break;
                    }
                }
                stopWatch.Stop();
            }
            catch (Exception e)
            {
                success = false;
                InteractException(e);
            }
            finally
            {
                // The connection is closed before the final messages, and the bar is filled to its
                // maximum whether the run failed or not.
                DestroyCommand();
                SetProgressBarMax();
                if (success == false)
                {
                    UpdateStatusLabel("There were some errors while executing SQL scripts.");
                }
                else
                {
                    UpdateStatusLabel("Scripts were executed successfully.");
                    _scriptExecuted = true;
                }

                SetDefaultCursor();
                // In silent mode a successful run closes the dialog through the button handler,
                // run on the UI thread, which sets DialogResult to OK. A failure leaves the dialog
                // open so the error link can be used.
                if (_silentRun)
                {
                    if (success == true)
                        BeginInvoke(new EventHandler(roundedButtonCancelFinish_Click), null, EventArgs.Empty);
                }

            }
        }

        /// <summary>
        /// Writes the failing section to an ASCII HTML file next to the executable and returns its
        /// full path. With a SqlException, the line number and error number come from the
        /// exception; any other exception goes through ParseOracleError.
        /// </summary>
        private string WriteError(ScriptSectionList script, int section, Exception exc)
        {
            DateTime now = DateTime.Now;
            // The name is the script's base name plus the local time as _year_MM_dd_HH_mm_ss.
            // Month, day and time parts are padded to two digits, so month 3 becomes 03.
            string file = Path.Combine(Application.StartupPath,
                Path.GetFileNameWithoutExtension(script.ScriptPath) +
                string.Format("_{0}_{1:00}_{2:00}_{3:00}_{4:00}_{5:00}", now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second) + ".html");

            using (StreamWriter log = new StreamWriter(file, false, Encoding.ASCII))
            {
                int lineNumber = -1;
                string explicitError = null;

                if (exc is SqlException)
                {
                    SqlException sqlEx = (SqlException)exc;
                    lineNumber = sqlEx.LineNumber;
                    explicitError = sqlEx.Number.ToString();
                }
                else
                {
                    ParseOracleError(exc.Message, out explicitError, out lineNumber);
                }

                log.WriteLine(
            "<html>\r\n" +
            "<head>\r\n" +
            "<title>" + _component.ProductName + " database script error log</title>\n" +
            "</head>\n" +
            "<body>");
                log.WriteLine("<h2>Error executing SQL command</h2>");
                log.WriteLine("<hr>\r\n" +
            "<pre>");
                if (lineNumber >= 0)
                {
                    string[] lines = script[section].Text.Split('\n');
                    string line = null;
                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Each line is HTML-encoded, so characters such as < and & in the SQL show
                        // as text.
                        line = HttpUtility.HtmlEncode(lines[i].TrimEnd('\r', '\n'));
                        log.WriteLine(i == lineNumber - 1 ? "<font color=\"#ee0000\"><b>" + line + "</b></font>" : line);
                    }

                }
                else
                {
                    // With no line number, the whole section text is written, HTML-encoded.
                    log.WriteLine(HttpUtility.HtmlEncode(script[section].Text));
                }
                log.WriteLine("</pre>\r\n<hr>");
                // ScriptPath must form an absolute Uri, or the constructor throws. That exception
                // escapes the worker's inner catch and reaches its outer one.
                Uri uri = new System.Uri(script.ScriptPath);
                log.Write("in file <a href=\"" + uri.AbsoluteUri + "\" target=\"blank\">\"" + script.ScriptPath + "\"</a>");
                log.WriteLine(lineNumber > 0 ? " at line " + (lineNumber + script[section].Line).ToString() : string.Empty);
                log.WriteLine("<br><br><b>Error: </b>" + explicitError);
                log.WriteLine("<br><b>Message: </b>" + exc.Message);
                log.WriteLine(
                    "</body>\r\n" +
                    "</html>");
            }

            return file;
        }

        private ComponentInformation _component;

        /// <summary>
        /// Opens the clicked link's data through the shell. LinkData is cast to string, so a
        /// non-string value throws, and that exception is only traced.
        /// </summary>
        private void OnShowErrorDetails(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                ProcessStartInfo startInfo = new ProcessStartInfo((string)e.Link.LinkData);
                startInfo.UseShellExecute = true;
                Process p = new Process();
                p.StartInfo = startInfo;
                p.Start();
                e.Link.Visited = true;
            }
            catch (Exception exc)
            {
                InteractException(exc);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }

        }

        public delegate void DelegateUpdateStatusRow(int i, ExecutionStatusRow.ScriptStatus status, string data);

        /// <summary>
        /// Each helper below follows the same rule. Off the UI thread it re-posts itself with
        /// BeginInvoke and returns at once; on the UI thread it touches the control. Because
        /// BeginInvoke queues the calls in order, the worker's updates are applied in the order
        /// they were made.
        /// </summary>
        private void InitProgressBar(int max)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateOneInt(InitProgressBar), new object[] { max });
                return;
            }
            progressBar.Value = 0;
            progressBar.Maximum = max;
        }

        private void IncrementProgressBar()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateVoid(IncrementProgressBar));
                return;
            }
            progressBar.Value += 1;
        }

        private void SetProgressBarMax()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateVoid(SetProgressBarMax));
                return;
            }
            // Also runs after a failure, so the bar shows full whatever the outcome.
            progressBar.Value = progressBar.Maximum;
        }

        private void SetWaitCursor()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateVoid(SetWaitCursor));
                return;
            }
            this.Cursor = Cursors.WaitCursor;
        }

        private void SetDefaultCursor()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateVoid(SetDefaultCursor));
                return;
            }
            this.Cursor = Cursors.Default;

        }

        /// <summary>
        /// Turns the cancel button into an enabled Finish button that also acts as the form's
        /// AcceptButton.
        /// </summary>
        private void FinishScriptButtons()
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateVoid(FinishScriptButtons));
                return;
            }
            roundedButtonCancelFinish.Enabled = true;
            roundedButtonCancelFinish.Text = "Finish";
            this.AcceptButton = roundedButtonCancelFinish;
        }

        private void UpdateStatusLabel(string text)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateOneString(UpdateStatusLabel), new object[] { text });
                return;
            }
            labelExecStatus.Text = text;

        }

        /// <summary>
        /// Status Initial does not scroll, so the first pass over all rows leaves the view where it
        /// is. The assignment inside the call stores each update's data into _scriptLogData,
        /// including null.
        /// </summary>
        private void InteractUpdateStatusRow(int i, ExecutionStatusRow.ScriptStatus status, string data)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke((DelegateUpdateStatusRow)InteractUpdateStatusRow, new object[] { i, status, data });
                return;
            }
            if (status != ExecutionStatusRow.ScriptStatus.Initial)
                panelScriptStatus.ScrollControlIntoView(_statusRows[i]);
            _statusRows[i].SetStatus(status, _scriptLogData = data);

        }

        /// <summary>
        /// Only writes the exception to the trace output; nothing is shown to the user.
        /// </summary>
        private void InteractException(Exception ex)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateException(InteractException), new object[] { ex });
                return;
            }
            Tools.TraceOutput("InteractException", "Returned from call", ex);
            Trace.WriteLine("InteractException >> returned from call");
        }
        #endregion

    }

    /// <summary>
    /// Label replacement that paints its own text. The text is drawn on one line, with no clipping,
    /// and trimmed with an ellipsis unless Trimming is changed.
    /// </summary>
    [DefaultProperty("Text")]
    [ToolboxBitmap(typeof(Label))]
    public class PamLabel : Control
    {
        private StringFormat _format;
        private SolidBrush _brush;
        private ContentAlignment _textAlign = ContentAlignment.MiddleLeft;

        /// <summary>
        /// The StringFormat starts as Near and Center, which matches the MiddleLeft default of
        /// _textAlign. The brush is created from the current ForeColor and later follows it.
        /// </summary>
        public PamLabel()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint, true);
            _format = new StringFormat(StringFormat.GenericDefault);
            _format.Alignment = StringAlignment.Near;
            _format.LineAlignment = StringAlignment.Center;
            _format.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
            _format.Trimming = StringTrimming.EllipsisCharacter;
            _brush = new SolidBrush(ForeColor);
        }

        /// <summary>
        /// The format and brush hold GDI+ resources, so they are released here and set to null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_format != null)
                {
                    _format.Dispose();
                    _format = null;
                }
                if (_brush != null)
                {
                    _brush.Dispose();
                    _brush = null;
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Text is laid out in the client area inset by 2 pixels on each side; a 100 by 20
            // control draws into 96 by 16 at (2, 2).
            e.Graphics.DrawString(Text, Font, _brush, new Rectangle(2, 2, Width - 4, Height - 4), _format);
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            // The brush is reused across paints, so it is recolored here instead of being
            // recreated.
            _brush.Color = ForeColor;
            Invalidate();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        [Category("Appearance")]
        [DefaultValue(StringTrimming.EllipsisCharacter)]
        public StringTrimming Trimming
        {
            get
            {
                return _format.Trimming;
            }
            set
            {
                // Only a real change repaints the control.
                if (value != _format.Trimming)
                {
                    _format.Trimming = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The declared default is the field's initial value of MiddleLeft.
        /// </summary>
        [DefaultValue(ContentAlignment.MiddleLeft)]
        [Category("Appearance")]
        public ContentAlignment TextAlign
        {
            get
            {
                return _textAlign;
            }
            set
            {
                if (_textAlign != value)
                {
                    _textAlign = value;
                    // Each ContentAlignment is split into a horizontal Alignment and a vertical
                    // LineAlignment. Left and Top map to Near, Center to Center, and Right and
                    // Bottom to Far; for example BottomRight gives Far and Far.
                    switch (_textAlign)
                    {
                        case ContentAlignment.TopLeft:
                            _format.Alignment = StringAlignment.Near;
                            _format.LineAlignment = StringAlignment.Near;
                            break;
                        case ContentAlignment.TopCenter:
                            _format.Alignment = StringAlignment.Center;
                            _format.LineAlignment = StringAlignment.Near;
                            break;
                        case ContentAlignment.TopRight:
                            _format.Alignment = StringAlignment.Far;
                            _format.LineAlignment = StringAlignment.Near;
                            break;
                        case ContentAlignment.MiddleLeft:
                            _format.Alignment = StringAlignment.Near;
                            _format.LineAlignment = StringAlignment.Center;
                            break;
                        case ContentAlignment.MiddleCenter:
                            _format.Alignment = StringAlignment.Center;
                            _format.LineAlignment = StringAlignment.Center;
                            break;
                        case ContentAlignment.MiddleRight:
                            _format.Alignment = StringAlignment.Far;
                            _format.LineAlignment = StringAlignment.Center;
                            break;
                        case ContentAlignment.BottomLeft:
                            _format.Alignment = StringAlignment.Near;
                            _format.LineAlignment = StringAlignment.Far;
                            break;
                        case ContentAlignment.BottomCenter:
                            _format.Alignment = StringAlignment.Center;
                            _format.LineAlignment = StringAlignment.Far;
                            break;
                        case ContentAlignment.BottomRight:
                            _format.Alignment = StringAlignment.Far;
                            _format.LineAlignment = StringAlignment.Far;
                            break;
                    }
                    Invalidate();
                }
            }
        }
    }
}
