namespace Brabefen.BPOS.PShell
{
    //Enummerate thesupported shell versions.
    public enum PSVersions
    { 
        V1, V2
    }
    //object enumerantion for the supported command libraries.  PowerShell Providers.
    //Add items at the end to ensure values are constant.
    public enum PSSnapInTypes
    {
        Transporter, Exchange2007,
        Exchange2010        
    }

    //This is an implementation of the Factory design pattern with an aim to
    //make it simpler for developers to use PowerShell to accomplish tasks.
    public class ShellWrapperFactory
    {
        /// <summary>
        /// Replaced wholesale under the lock in GetSnapInModuleName with the result of
        /// "Get-PSSnapin -registered", so it only holds the most recent query.
        /// </summary>
        private volatile System.Collections.Generic.List<System.Management.Automation.PSObject> _snapIns =
                new System.Collections.Generic.List<System.Management.Automation.PSObject>();

        //internal cache for snapin paths
        private System.Collections.Generic.Dictionary<PSSnapInTypes, string> _snapInPath = new
                System.Collections.Generic.Dictionary<PSSnapInTypes, string>();

        #region Singleton Implementation
        //voltile forces instruction ordering
        private static volatile ShellWrapperFactory swf = new ShellWrapperFactory();
        #endregion

        #region Methods and Properties
        /// <summary>
        /// Looks up every add-in path before hooking AssemblyResolve, so the resolver mostly reads
        /// the cache instead of starting a shell while a load is in progress.
        /// </summary>
        private ShellWrapperFactory()
        {
            foreach (PSSnapInTypes pst in System.Enum.GetValues(typeof(PSSnapInTypes)))
            {
                GetSnapInPath(pst);
            }
            System.AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
        }

        /// <summary>
        /// Only names containing "Microsoft" are probed. The simple name (text before the first
        /// comma) plus ".dll" is tried in each cached add-in folder in enum order, and the first
        /// existing file is loaded. Returning null lets the runtime report the failure.
        /// </summary>
        private System.Reflection.Assembly AssemblyResolver(object sender, System.ResolveEventArgs args)
        {
            if (args.Name.Contains("Microsoft"))
            {
                //try to resolve assemblies dependent upon the exchange snapins
                string path = string.Empty, snapInpath = string.Empty;
                foreach (PSSnapInTypes snap in System.Enum.GetValues(typeof(PSSnapInTypes)))
                {
                    snapInpath = GetSnapInPath(snap);
                    if (!string.IsNullOrEmpty(snapInpath))
                    {
                        path = System.IO.Path.Combine(snapInpath, args.Name.Split(',')[0] + ".dll");
                        if (System.IO.File.Exists(path))
                            break;
                    }
                }
                // Checked again because path keeps the last folder tried even when no file existed
                // there.
                if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                    return System.Reflection.Assembly.LoadFrom(path);
            }
            return null;
        }

        //Retrieve the module name, e.g. config.xml for the snapin based on the name, e.g. Microsoft.Exchange.Management.PowerShell.Admin
        private string GetSnapInModuleName(string snapInName)
        {
            // Every call runs a new shell query, and the cached list is read after the lock is
            // released.
            lock (_snapIns)
            {
                using (ShellWrapper sw = new ShellWrapper())
                {
                    System.Management.Automation.Runspaces.Command cmd = new System.Management.Automation.Runspaces.Command("Get-PSSnapin");
                    cmd.Parameters.Add("registered");
                    _snapIns = new System.Collections.Generic.List<System.Management.Automation.PSObject>(sw.PipelineInvoke(cmd, null));
                }
            }
            foreach (System.Management.Automation.PSObject snapin in _snapIns)
            {
                // Names are compared case-insensitively. An unmatched name gives an empty string,
                // which GetSnapInPath treats as not installed.
                if (string.Compare(snapInName, (string)snapin.Properties["Name"].Value, true) == 0)
                    return (string)snapin.Properties["ModuleName"].Value;
            }
            return string.Empty;
        }

        private string GetSnapInPath(PSSnapInTypes snapIn)
        {
            // The cache also holds null, so an add-in that is absent is reported the same way on
            // later calls.
            if (_snapInPath.ContainsKey(snapIn))
                return _snapInPath[snapIn];
            string retString = null, path = null;
            // The 64-bit registry view is tried first and the 32-bit redirected view second; the
            // first key that exists wins, even if it has no ApplicationBase value.
            string[] commonTransPath = new string[]{
                @"SOFTWARE\Microsoft\Transporter",
                @"SOFTWARE\Wow6432Node\Microsoft\Transporter"                 
            };
            switch (snapIn)
            {
                case PSSnapInTypes.Exchange2010:
                    path = GetSnapInModuleName("Microsoft.Exchange.Management.PowerShell.E2010");
                    if (string.IsNullOrEmpty(path))
                        return null;
                    // ModuleName is a file path, so its folder is where the dependent libraries
                    // are looked for.
                    retString = System.IO.Path.GetDirectoryName(path);
                    break;
                case PSSnapInTypes.Exchange2007:
                    path = GetSnapInModuleName("Microsoft.Exchange.Management.PowerShell.Admin");
                    if (string.IsNullOrEmpty(path))
                        return null;
                    retString = System.IO.Path.GetDirectoryName(path);
                    break;
                case PSSnapInTypes.Transporter:
                    foreach (string p in commonTransPath)
                    {
                        using (Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(p))
                        {
                            if (rkey != null)
                            {
                                retString = (string)rkey.GetValue("ApplicationBase", string.Empty);
                                break;
                            }
                        }
                    }
                    break;
            }
            _snapInPath[snapIn] = retString;
            return retString;
        }

        /// <summary>
        /// The static field is already set by its initializer, so the null checks and the lock only
        /// matter if the field were ever cleared.
        /// </summary>
        public static ShellWrapperFactory Instance 
        { 
            get
            {
                if (swf == null)
                {
                    lock (typeof(ShellWrapperFactory))
                    {
                        if (swf == null)
                            swf = new ShellWrapperFactory();
                    }
                }
                return swf;
            }
        }

        //This returns an instance of the shell wrapper object.
        public ShellWrapper GetShellWrapper(params PSSnapInTypes[] snapIns)
        {
            return new ShellWrapper(snapIns);
        }
        //this returns an instance of the shell without any
        //command libraries.
        public ShellWrapper GetShellWrapper()
        {
            return new ShellWrapper();
        }
        #endregion

        /// <summary>
        /// True when the type was looked up and found installed; the cache stores null for a
        /// snap-in that is not.
        /// </summary>
        public bool IsRegistered(PSSnapInTypes snapIn)
        {
            return _snapInPath.ContainsKey(snapIn) && _snapInPath[snapIn] != null;
        }
    }
}
