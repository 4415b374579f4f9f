/*
 * Runs one Exchange management request in a separate helper process, using a file as the channel
 * between the two processes. The caller first calls WriteParameters to save a ShellSerializer,
 * holding its EMSCommand, to Components\emswrapper.dat. It then calls StartWrapper, which launches
 * Components\exchangePAMInstall2k7.exe and blocks until it exits. In the helper, Main calls
 * InvokeMethod, which reads the same file, runs the selected ExchangeManager method, stores its
 * return value in Command.Result and overwrites the file. The caller then gets the result back
 * through ReadResults. ExchangeManagementShellWrapper keeps one PowerShell runspace per process,
 * with the Exchange admin snap-in loaded and Exchange assemblies resolved from the server's bin
 * folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Collections;
using System.Management.Automation;





namespace exchangePAMInstall2k7
{
    /// <summary>
    /// Entry point of the helper process; it handles one request per run and reports the outcome
    /// only through its exit code.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main()
        {
            // Any exception lands here, whether from reading the file, casting parameters or
            // running the command. The write-back then never happens, so the file still holds the
            // request without a result.
            try
            {
                ShellSerializer shellSerializer = new ShellSerializer();
                shellSerializer.InvokeMethod();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("exchangePAMInstall2k7 >> " + ex.ToString());
                return -2;
            }
            return 0;
        }
    }

    /// <summary>
    /// The whole object graph is written with BinaryFormatter, so Command and every parameter and
    /// result it holds must also be serializable.
    /// </summary>
    [Serializable]
    public class ShellSerializer
    {
        /// <summary>
        /// Must run before StartWrapper. FileMode.Create overwrites the request left by any earlier
        /// run.
        /// </summary>
        public static void WriteParameters(ShellSerializer shellSerializer)
        {
            string wrapperPath = Path.Combine(Application.StartupPath, @"Components\emswrapper.dat");

            using (Stream stream = new FileStream(wrapperPath, FileMode.Create))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, shellSerializer);
            }
        }

        /// <summary>
        /// Returns -1 without starting anything when the helper executable is absent; otherwise it
        /// returns the helper's exit code. Codes from 128 to 255 are mapped back to negative
        /// values, so 254 becomes -2, while 0 stays 0.
        /// </summary>
        public static int StartWrapper()
        {
            string wrapperPath = Path.Combine(Application.StartupPath, @"Components\exchangePAMInstall2k7.exe");
            if (!File.Exists(wrapperPath))
                return -1;

            // WaitForExit has no timeout, so the caller blocks until the helper finishes; only
            // after that does the file hold the result.
            Process process = Process.Start(wrapperPath);
            process.WaitForExit();

            // A Unix exit status is one byte, so Main's -2 comes back as 254.
            return process.ExitCode > 127 && process.ExitCode < 256 ? process.ExitCode - 256 : process.ExitCode;
        }

        /// <summary>
        /// Works on the copy read from disk, never on this instance's own Command. The path has no
        /// Components segment because the helper runs from that folder, so its StartupPath already
        /// points there. Parameters are taken by position and cast to string; too few entries or a
        /// non-string value throws, and Main turns that into -2.
        /// </summary>
        public void InvokeMethod()
        {
            string wrapperPath = Path.Combine(Application.StartupPath, "emswrapper.dat");
            ShellSerializer shellSerializer;
            using (Stream stream = new FileStream(wrapperPath, FileMode.Open))
            {
                IFormatter formatter = new BinaryFormatter();
                shellSerializer = (ShellSerializer)formatter.Deserialize(stream);
            }
            ExchangeManager exchMng = new ExchangeManager();
            // A command type with no case here leaves Result as it was read and still writes the
            // file back.
            switch (shellSerializer.Command.CommandType)
            {
                case EMSCommandType.CreateOFL:
                    shellSerializer.Command.Result = exchMng.CreateFormsLib2007((string)shellSerializer.Command.Parameters[0]);
                    break;
                case EMSCommandType.CreateOFL2013:
                    shellSerializer.Command.Result = exchMng.CreateFormsLib2013((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1]);
                    break;
                case EMSCommandType.GrantOFL:
                    shellSerializer.Command.Result = exchMng.GrantFormsLib2007((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1], (string)shellSerializer.Command.Parameters[2]);
                    break;
                case EMSCommandType.GrantOFL2013:
                    shellSerializer.Command.Result = exchMng.GrantFormsLib2013((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1], (string)shellSerializer.Command.Parameters[2], (string)shellSerializer.Command.Parameters[3]);
                    break;
                // Reads no parameters, so an empty Parameters list is accepted here.
                case EMSCommandType.GetOFL:
                    shellSerializer.Command.Result = exchMng.GetFormsLib2007();
                    break;
                case EMSCommandType.GetOFL2013:
                    shellSerializer.Command.Result = exchMng.GetFormsLib2013((string)shellSerializer.Command.Parameters[0]);
                    break;
                case EMSCommandType.CreateMailbox:
                    shellSerializer.Command.Result = exchMng.CreateMailbox2007((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1]);
                    break;
                case EMSCommandType.CreateMailbox2013:
                    shellSerializer.Command.Result = exchMng.CreateMailbox2013((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1], (string)shellSerializer.Command.Parameters[2]);
                    break;
                case EMSCommandType.SetSuperUserRights2007:
                    shellSerializer.Command.Result = exchMng.SetSuperUserRights2007((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1]);
                    break;
                case EMSCommandType.SetSuperUserRights2010:
                    shellSerializer.Command.Result = exchMng.SetSuperUserRights2010((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1]);
                    break;
                case EMSCommandType.SetSuperUserRights2013:
                    shellSerializer.Command.Result = exchMng.SetSuperUserRights2013((string)shellSerializer.Command.Parameters[0], (string)shellSerializer.Command.Parameters[1], (string)shellSerializer.Command.Parameters[2]);
                    break;
                case EMSCommandType.CheckEMS:
                    shellSerializer.Command.Result = exchMng.CheckEMS();
                    break;
                // Test runs GetUser2007 with no parameters.
                case EMSCommandType.Test:
                    shellSerializer.Command.Result = exchMng.GetUser2007();
                    break;
            }

            // FileMode.Create truncates the request file, so the answer replaces it in place for
            // ReadResults.
            using (Stream stream = new FileStream(wrapperPath, FileMode.Create))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, shellSerializer);
            }
        }

        /// <summary>
        /// Must run only after StartWrapper has returned. FileMode.Open throws if the file is
        /// missing, and the result is in the returned object's Command.Result.
        /// </summary>
        public static ShellSerializer ReadResults()
        {
            string wrapperPath = Path.Combine(Application.StartupPath, @"Components\emswrapper.dat");
            ShellSerializer shellSerializer;

            using (Stream stream = new FileStream(wrapperPath, FileMode.Open))
            {
                IFormatter formatter = new BinaryFormatter();
                shellSerializer = (ShellSerializer)formatter.Deserialize(stream);
            }
            return shellSerializer;
        }

        /// <summary>
        /// Carries the command type and parameters to the helper, and the result back to the
        /// caller.
        /// </summary>
        public EMSCommand Command;
    }

    /// <summary>
    /// Process-wide holder of a single Exchange runspace, created lazily by whichever invoke method
    /// is called first.
    /// </summary>
    public sealed class ExchangeManagementShellWrapper
    {
        // Singleton instance
        private static readonly ExchangeManagementShellWrapper
                                instance = new ExchangeManagementShellWrapper();

        private ExchangeManagementShellWrapper() { }

        public static ExchangeManagementShellWrapper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// rc configures r. ri is built on r, so r must exist before ri.
        /// </summary>
        System.Management.Automation.Runspaces.RunspaceConfiguration rc;
        System.Management.Automation.Runspaces.Runspace r;
        System.Management.Automation.RunspaceInvoke ri;

        /// <summary>
        /// The resolver is registered before the snap-in is added, so that Exchange assemblies the
        /// snap-in depends on can be found at load time.
        /// </summary>
        private void InitializeRunspace()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);
            rc = System.Management.Automation.Runspaces.RunspaceConfiguration.Create();

            System.Management.Automation.Runspaces.PSSnapInException pssnapinex;

            rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out pssnapinex);
            
            // A load warning is only traced: the snap-in is added all the same.
            if (pssnapinex != null)
            {
                Trace.WriteLine(pssnapinex.Message);
            }
            
            // Every invoke method reuses this open runspace until Dispose closes it.
            r = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(rc);
            r.Open();
            
        }

        /// <summary>
        /// Creates the runspace first if needed, because RunspaceInvoke must wrap an existing one.
        /// </summary>
        private void InitializeRunspaceInvoke()
        {
            if (r == null)
                this.InitializeRunspace();

            ri = new System.Management.Automation.RunspaceInvoke(r);
        }

        /// <summary>
        /// Runs a script string through the shared invoker, creating it on first use.
        /// </summary>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand)
        {
            if (ri == null)
                this.InitializeRunspaceInvoke();

            return ri.Invoke(EMSCommand);
        }

        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, IEnumerable input)
        {
            if (ri == null)
                this.InitializeRunspaceInvoke();

            return ri.Invoke(EMSCommand, input);
        }

        /// <summary>
        /// Passes null as input, so the command runs with no pipeline input.
        /// </summary>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, out IList errors)
        {
            return RunspaceInvoke(EMSCommand, null, out errors);
        }

        /// <summary>
        /// Non-terminating errors come back in errors instead of being thrown.
        /// </summary>
        public ICollection<PSObject> RunspaceInvoke(string EMSCommand, IEnumerable input, out IList errors)
        {
            if (ri == null)
                this.InitializeRunspaceInvoke();

            return ri.Invoke(EMSCommand, input, out errors);
        }

        /// <summary>
        /// Commands are added in collection order, so each command's output becomes the next one's
        /// input.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Collection<System.Management.Automation.Runspaces.Command> EMSCommands, out PipelineReader<Object> Errors)
        {
            if (r == null)
                this.InitializeRunspace();

            System.Management.Automation.Runspaces.Pipeline pi = r.CreatePipeline();

            foreach (Command c in EMSCommands)
            {
                pi.Commands.Add(c);
            }

            ICollection<PSObject> results = pi.Invoke();
            // Read only after Invoke, so the reader holds every error the pipeline wrote.
            Errors = pi.Error;

            // Drops only the local reference; results and Errors remain usable.
            pi = null;

            return results;
        }

        /// <summary>
        /// No error reader is returned, so non-terminating errors from these commands do not reach
        /// the caller.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Collection<System.Management.Automation.Runspaces.Command> EMSCommands)
        {
            if (r == null)
                this.InitializeRunspace();

            System.Management.Automation.Runspaces.Pipeline pi = r.CreatePipeline();

            foreach (Command c in EMSCommands)
            {
                pi.Commands.Add(c);
            }

            return pi.Invoke();
        }

        /// <summary>
        /// Runs one Command object in its own pipeline and also returns its error reader.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Command EMSCommand, out PipelineReader<Object> Errors)
        {
            if (r == null)
                this.InitializeRunspace();
            
            System.Management.Automation.Runspaces.Pipeline pi = r.CreatePipeline();
            pi.Commands.Add(EMSCommand);
            ICollection<PSObject> results = pi.Invoke();
            Errors = pi.Error;
            pi = null;

            return results;
        }

        /// <summary>
        /// Runs one Command object in its own pipeline and returns only its output.
        /// </summary>
        public ICollection<PSObject> PipelineInvoke(Command EMSCommand)
        {
            if (r == null)
                this.InitializeRunspace();

            System.Management.Automation.Runspaces.Pipeline pi = r.CreatePipeline();
            pi.Commands.Add(EMSCommand);
            return pi.Invoke();
        }

        /// <summary>
        /// Precondition: a runspace must already be open, because r is used without a null check.
        /// Clearing both fields makes the next invoke call build a fresh runspace and invoker.
        /// </summary>
        public void Dispose()
        {
            r.Close();
            ri = null;
            r = null;
        }

        /// <summary>
        /// Appends \bin to the MsiInstallPath value, so D:\Exchange becomes D:\Exchange\bin. A
        /// missing value yields just \bin, and the Setup key must exist.
        /// </summary>
        private static string ReadInstallationPath()
        {
            const string registryServerSetupKey = "SOFTWARE\\Microsoft\\Exchange\\Setup";
            RegistryKey key = Registry.LocalMachine.OpenSubKey(registryServerSetupKey);
            string installPath = (string)key.GetValue("MsiInstallPath", "");
            installPath = installPath + "\\bin";
            Trace.WriteLine("Path 1.5 >> " + installPath);
            return installPath;
        }
        /// <summary>
        /// Handles only names containing Microsoft.Exchange; for any other name it returns null, so
        /// normal resolution failure proceeds. The file name is the text before the first comma, so
        /// a full name such as Microsoft.Exchange.Data, Version=... gives
        /// Microsoft.Exchange.Data.dll. The fixed default folder is tried first, then the registry
        /// path.
        /// </summary>
        private static Assembly AssemblyResolver(object p, ResolveEventArgs args)
        {
            if (args.Name.Contains("Microsoft.Exchange"))
            {
                string path = @"C:\Program Files\Microsoft\Exchange Server\bin\";
                string assemName = args.Name;

                path = Path.Combine(path, assemName.Split(',')[0] + ".dll");
                Trace.WriteLine("Path 1 >> " + path);

                if (!File.Exists(path))
                {
                    Trace.WriteLine("Path 1 >> doesn't exist");

                    // use installation path
                    path = ReadInstallationPath();

                    path = Path.Combine(path, assemName.Split(',')[0] + ".dll");
                    Trace.WriteLine("Path 2 >> " + path);
                }

                Trace.WriteLine("Just before LoadFrom >> Exists = " + File.Exists(path));

                // Tried even when the fallback path does not exist either, in which case LoadFrom
                // throws.
                return Assembly.LoadFrom(path);
            }
            return null;
        }
    }
}


namespace exchangePAMInstall2k7.Properties
{
    /// <summary>
    /// Gives typed access to the assembly's embedded resources; this class defines no resource
    /// properties of its own.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Created on first access and then cached for later calls.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("exchangePAMInstall2k7.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// When left null, lookups use the current UI culture.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }

    /// <summary>
    /// Declares no settings; Default is a synchronized wrapper created once, when the type is
    /// initialized.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0" +
        ".0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
