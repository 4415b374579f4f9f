// Stand-in for the Exchange Management Shell behind the PowerShell engine: the Exchange cmdlets the
// local snap-ins (Microsoft.Exchange.Management.PowerShell.Admin / .E2010) and the remote Exchange
// endpoint offer, run against a small Exchange organisation kept as XML in the file named by the
// environment variable EXCHANGE_STATE_FILE (no variable or no file: an empty organisation with no
// Exchange snap-in registered). A cmdlet on an object that does not exist writes an error record.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Xml.Linq;

namespace System.Management.Automation
{
    /// <summary>
    /// The organisation: root element Organisation (attributes Domain, PowerShellVersion) holding
    /// SnapIn (Name, ModuleName, optional Formats: format file names beside the module, a missing
    /// one gives a load warning), Server, MailboxDatabase, User (Database set = has a mailbox),
    /// PublicFolder (child Permission), ADPermission, MailboxPermission, ExchangeAdministrator,
    /// RoleGroup (child Member), ManagementRoleAssignment and ThrottlingPolicy elements. Users are
    /// referred to by SamAccountName.
    /// </summary>
    internal sealed class ExchangeOrganisation
    {
        internal const string StateVariable = "EXCHANGE_STATE_FILE";
        private readonly string _path;
        internal readonly XElement Root;
        internal bool Changed;

        private ExchangeOrganisation(string path, XElement root) { _path = path; Root = root; }

        internal static ExchangeOrganisation Load()
        {
            string path = Environment.GetEnvironmentVariable(StateVariable);
            XElement root = !string.IsNullOrEmpty(path) && File.Exists(path) ? XElement.Load(path) : new XElement("Organisation");
            return new ExchangeOrganisation(path, root);
        }

        internal void SaveChanges()
        {
            if (Changed && !string.IsNullOrEmpty(_path))
                Root.Save(_path);
            Changed = false;
        }

        internal static string A(XElement e, string name) { return (string)e.Attribute(name); }
        internal static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        internal Version PowerShellVersion { get { return new Version(A(Root, "PowerShellVersion") ?? "2.0"); } }

        internal IEnumerable<PSSnapInInfo> RegisteredSnapIns()
        {
            return Root.Elements("SnapIn").Select(e => new PSSnapInInfo(A(e, "Name"), A(e, "ModuleName"), A(e, "Formats")));
        }

        internal XElement FindNamed(string kind, string id)
        {
            return id == null ? null : Root.Elements(kind).FirstOrDefault(e => Same(A(e, "Name"), id) || Same(A(e, "DistinguishedName"), id));
        }

        internal XElement FindServer(string id)
        {
            return FindNamed("Server", id) ?? Root.Elements("Server").FirstOrDefault(e => Same(A(e, "Fqdn"), id));
        }

        /// <summary>By Name, SamAccountName, DOMAIN\SamAccountName, DistinguishedName or Guid.</summary>
        internal XElement FindUser(string id)
        {
            // Only these forms are matched, and the first match wins; Exchange also accepts forms
            // such as the user principal name, and it reports an error when an identity matches
            // more than one object.
            if (string.IsNullOrEmpty(id))
                return null;
            int slash = id.IndexOf('\\');
            if (slash > 0)
            {
                string domain = A(Root, "Domain");
                if (domain != null && !Same(domain, id.Substring(0, slash)))
                    return null;
                return Root.Elements("User").FirstOrDefault(u => Same(A(u, "SamAccountName"), id.Substring(slash + 1)));
            }
            Guid guid, userGuid;
            bool isGuid = Guid.TryParse(id, out guid);
            foreach (XElement u in Root.Elements("User"))
            {
                if (Same(A(u, "Name"), id) || Same(A(u, "SamAccountName"), id) || Same(A(u, "DistinguishedName"), id)
                    || (isGuid && Guid.TryParse(A(u, "Guid") ?? "", out userGuid) && userGuid == guid))
                    return u;
            }
            return null;
        }

        internal XElement FindMailbox(string id)
        {
            XElement u = FindUser(id);
            return u != null && !string.IsNullOrEmpty(A(u, "Database")) ? u : null;
        }

        internal XElement FindUserBySam(string sam)
        {
            return Root.Elements("User").FirstOrDefault(u => Same(A(u, "SamAccountName"), sam));
        }

        internal static bool IsFolderRoot(string id) { return id == "\\" || Same(id, "\\NON_IPM_SUBTREE"); }

        internal static string FolderPath(string id)
        {
            id = id.Trim().TrimEnd('\\');
            return id.StartsWith("\\") ? id : "\\" + id;
        }

        internal XElement FindFolder(string id)
        {
            id = FolderPath(id);
            return Root.Elements("PublicFolder").FirstOrDefault(f => Same(A(f, "Identity"), id));
        }

        internal static string ParentPath(string identity)
        {
            int last = identity.LastIndexOf('\\');
            return last <= 0 ? "\\" : identity.Substring(0, last);
        }

        /// <summary>Objects that carry AD permissions: servers, mailbox databases and users.</summary>
        internal XElement FindADObject(string id)
        {
            return FindNamed("Server", id) ?? FindNamed("MailboxDatabase", id) ?? FindUser(id);
        }
    }

    internal static class ExchangeShell
    {
        private enum Needs { Core, Exchange, Exchange2007, Exchange2010 }
        private const string AdminSnapIn = "Microsoft.Exchange.Management.PowerShell.Admin";
        private const string E2010SnapIn = "Microsoft.Exchange.Management.PowerShell.E2010";
        /// <summary>
        /// These common parameters are accepted but have no effect here: WhatIf still makes the
        /// change, and ErrorAction Stop does not turn error records into exceptions, as both do in
        /// PowerShell.
        /// </summary>
        private static readonly string[] CommonParameters = { "Confirm", "WhatIf", "Verbose", "Debug", "ErrorAction", "WarningAction", "DomainController" };
        private static readonly string[] AdministratorRoles = { "OrgAdmin", "RecipientAdmin", "ServerAdmin", "ViewOnlyAdmin", "PublicFolderAdmin" };

        private sealed class Cmdlet
        {
            internal Cmdlet(Needs needs, string parameters, Action<Call> body) { Needs = needs; Parameters = parameters.Split(' '); Body = body; }
            internal readonly Needs Needs;
            internal readonly string[] Parameters;
            internal readonly Action<Call> Body;
        }

        private static readonly Dictionary<string, Cmdlet> Cmdlets = new Dictionary<string, Cmdlet>(StringComparer.OrdinalIgnoreCase)
        {
            { "Get-PSSnapin", new Cmdlet(Needs.Core, "Name Registered", GetPSSnapin) },
            { "Get-PublicFolder", new Cmdlet(Needs.Exchange, "Identity GetChildren Server", GetPublicFolder) },
            { "New-PublicFolder", new Cmdlet(Needs.Exchange, "Name Path Server", NewPublicFolder) },
            { "Get-PublicFolderClientPermission", new Cmdlet(Needs.Exchange, "Identity User Server", GetPublicFolderClientPermission) },
            { "Add-PublicFolderClientPermission", new Cmdlet(Needs.Exchange, "Identity User AccessRights Server", AddPublicFolderClientPermission) },
            { "Remove-PublicFolderClientPermission", new Cmdlet(Needs.Exchange, "Identity User AccessRights Server", RemovePublicFolderClientPermission) },
            { "Enable-Mailbox", new Cmdlet(Needs.Exchange, "Identity Database Alias", EnableMailbox) },
            { "Get-Mailbox", new Cmdlet(Needs.Exchange, "Identity ResultSize Database", GetMailbox) },
            { "Set-Mailbox", new Cmdlet(Needs.Exchange, "Identity ThrottlingPolicy", SetMailbox) },
            { "Get-MailboxDatabase", new Cmdlet(Needs.Exchange, "Identity Server", GetMailboxDatabase) },
            { "Add-ADPermission", new Cmdlet(Needs.Exchange, "Identity User AccessRights ExtendedRights InheritanceType", AddADPermission) },
            { "Get-ADPermission", new Cmdlet(Needs.Exchange, "Identity User", GetADPermission) },
            { "Get-ExchangeServer", new Cmdlet(Needs.Exchange, "Identity", GetExchangeServer) },
            { "Add-MailboxPermission", new Cmdlet(Needs.Exchange, "Identity User AccessRights InheritanceType", AddMailboxPermission) },
            { "Get-User", new Cmdlet(Needs.Exchange, "Identity ResultSize", GetUser) },
            { "Get-ExchangeAdministrator", new Cmdlet(Needs.Exchange2007, "Identity", GetExchangeAdministrator) },
            { "Add-ExchangeAdministrator", new Cmdlet(Needs.Exchange2007, "Identity Role Scope", AddExchangeAdministrator) },
            { "Get-ManagementRoleAssignment", new Cmdlet(Needs.Exchange2010, "Identity Role", GetManagementRoleAssignment) },
            { "New-ManagementRoleAssignment", new Cmdlet(Needs.Exchange2010, "Name Role User", NewManagementRoleAssignment) },
            { "Get-RoleGroupMember", new Cmdlet(Needs.Exchange2010, "Identity", GetRoleGroupMember) },
            { "Add-RoleGroupMember", new Cmdlet(Needs.Exchange2010, "Identity Member BypassSecurityGroupManagerCheck", AddRoleGroupMember) },
            { "Get-ThrottlingPolicy", new Cmdlet(Needs.Exchange2010, "Identity", GetThrottlingPolicy) },
            { "New-ThrottlingPolicy", new Cmdlet(Needs.Exchange2010, "Name RCAMaxConcurrency RCAPercentTimeInCAS RCAPercentTimeInMailboxRPC RCAPercentTimeInAD", NewThrottlingPolicy) },
        };

        private static bool Loaded(Runspace runspace, string snapIn)
        {
            return runspace.LoadedSnapIns.Any(s => ExchangeOrganisation.Same(s.Name, snapIn));
        }

        private static bool Available(Runspace runspace, Needs needs)
        {
            switch (needs)
            {
                case Needs.Core: return !runspace.IsRemote;
                case Needs.Exchange2007: return !runspace.IsRemote && Loaded(runspace, AdminSnapIn);
                case Needs.Exchange2010: return runspace.IsRemote || Loaded(runspace, E2010SnapIn);
                default: return runspace.IsRemote || Loaded(runspace, AdminSnapIn) || Loaded(runspace, E2010SnapIn);
            }
        }

        /// <summary>
        /// Runs the commands as one pipeline: each command gets the previous one's output as input,
        /// the last one's output is returned. Unknown commands or parameters stop the run (throw)
        /// before anything runs; errors on single objects are written as error records.
        /// </summary>
        internal static Collection<PSObject> Run(Runspace runspace, IList<Command> commands, IEnumerable input, Action<object> writeError, Func<bool> stopping)
        {
            if (commands.Count == 0)
                throw new InvalidOperationException("The pipeline does not contain a command.");
            List<Cmdlet> cmdlets = new List<Cmdlet>();
            foreach (Command command in commands)
            {
                Cmdlet cmdlet;
                if (!Cmdlets.TryGetValue(command.CommandText, out cmdlet) || !Available(runspace, cmdlet.Needs))
                    throw new CommandNotFoundException("The term '" + command.CommandText + "' is not recognized as the name of a cmdlet, function, script file, or operable program.");
                foreach (CommandParameter p in command.Parameters)
                {
                    // Parameter names must be given in full here; PowerShell also binds any
                    // unambiguous prefix, such as -Iden for -Identity.
                    if (!cmdlet.Parameters.Concat(CommonParameters).Any(n => ExchangeOrganisation.Same(n, p.Name)))
                        throw new ParameterBindingException(command.CommandText + ": A parameter cannot be found that matches parameter name '" + p.Name + "'.");
                }
                cmdlets.Add(cmdlet);
            }

            ExchangeOrganisation org = ExchangeOrganisation.Load();
            List<PSObject> current = input == null ? null : input.Cast<object>().Select(o => o as PSObject ?? Obj(o.ToString())).ToList();
            try
            {
                // Each command runs over all of its input before the next one starts, whereas
                // PowerShell passes each object down the pipeline as soon as it is written, so the
                // order of output and errors across commands can differ.
                for (int i = 0; i < commands.Count; i++)
                {
                    List<PSObject> output = new List<PSObject>();
                    Call call = new Call { Org = org, Runspace = runspace, Command = commands[i], Output = output, WriteError = writeError };
                    foreach (PSObject item in current ?? new List<PSObject> { null })
                    {
                        if (stopping())
                            throw new PipelineStoppedException();
                        call.Input = item;
                        cmdlets[i].Body(call);
                    }
                    current = output;
                }
            }
            finally
            {
                org.SaveChanges();
            }
            return new Collection<PSObject>(current);
        }

        private sealed class Call
        {
            internal ExchangeOrganisation Org;
            internal Runspace Runspace;
            internal Command Command;
            internal PSObject Input;
            internal List<PSObject> Output;
            internal Action<object> WriteError;

            private CommandParameter Param(string name)
            {
                // A parameter given twice takes its last value here; PowerShell refuses to bind a
                // parameter that is specified more than once.
                return Command.Parameters.LastOrDefault(p => ExchangeOrganisation.Same(p.Name, name));
            }
            internal bool Has(string name) { return Param(name) != null; }
            internal bool Switch(string name)
            {
                CommandParameter p = Param(name);
                return p != null && !(p.Value is bool && !(bool)p.Value);
            }
            internal object Value(string name) { CommandParameter p = Param(name); return p == null ? null : p.Value; }
            /// <summary>A value as text; an object passed as value gives its identity.</summary>
            internal string Text(string name) { object v = Value(name); return v == null ? null : v.ToString(); }

            internal string Required(string name)
            {
                string value = Text(name);
                if (value == null)
                    throw new ParameterBindingException(Command.CommandText + ": Cannot process command because of one or more missing mandatory parameters: " + name + ".");
                return value;
            }

            /// <summary>The Identity parameter, or the object piped in.</summary>
            internal string Identity()
            {
                if (!Has("Identity") && Input != null)
                    return Input.ToString();
                return Required("Identity");
            }

            internal List<string> List(string name)
            {
                object v = Value(name);
                if (v == null)
                    return new List<string>();
                if (v is string)
                    return ((string)v).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
                if (v is IEnumerable)
                    return ((IEnumerable)v).Cast<object>().Select(o => o.ToString()).ToList();
                return new List<string> { v.ToString() };
            }

            internal void Error(string errorId, ErrorCategory category, string message, object target)
            {
                // The error ID ends in the cmdlet name as typed, whereas in PowerShell it ends in
                // the full name of the cmdlet's .NET class.
                WriteError(new ErrorRecord(new RuntimeException(message), errorId + "," + Command.CommandText, category, target));
            }

            internal void NotFound(string id)
            {
                Error("ManagementObjectNotFoundException", ErrorCategory.ObjectNotFound,
                    "The operation couldn't be performed because object '" + id + "' couldn't be found.", id);
            }

            internal XElement User(string parameter)
            {
                string id = Required(parameter);
                XElement user = Org.FindUser(id);
                if (user == null)
                    NotFound(id);
                return user;
            }

            internal void Write(PSObject o) { Output.Add(o); }
        }

        // ---- output objects ----

        private static PSObject Obj(string text, params object[] nameValues)
        {
            List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                props.Add(new KeyValuePair<string, object>((string)nameValues[i], nameValues[i + 1]));
            return new PSObject(text, props);
        }

        /// <summary>An organisation object: its attributes as properties (extra ones replace them), with Identity = Name when absent.</summary>
        private static PSObject Obj(XElement e, params object[] extra)
        {
            List<object> nameValues = new List<object>();
            foreach (XAttribute a in e.Attributes())
            {
                if (Enumerable.Range(0, extra.Length / 2).Any(i => ExchangeOrganisation.Same((string)extra[2 * i], a.Name.LocalName)))
                    continue;
                object value = a.Value;
                if (a.Name.LocalName == "AccessRights" || a.Name.LocalName == "ExtendedRights")
                    value = Rights(a.Value);
                else if (a.Value == "true" || a.Value == "false")
                    value = a.Value == "true";
                nameValues.Add(a.Name.LocalName);
                nameValues.Add(value);
            }
            string identity = ExchangeOrganisation.A(e, "Identity") ?? ExchangeOrganisation.A(e, "Name");
            if (e.Attribute("Identity") == null)
            {
                nameValues.Add("Identity");
                nameValues.Add(identity);
            }
            nameValues.AddRange(extra);
            return Obj(identity, nameValues.ToArray());
        }

        private static Collection<string> Rights(string list)
        {
            return new Collection<string>((list ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList());
        }

        private static PSObject UserObj(XElement user)
        {
            return Obj(user, "RecipientType", string.IsNullOrEmpty(ExchangeOrganisation.A(user, "Database")) ? "User" : "UserMailbox");
        }

        private static string UserName(ExchangeOrganisation org, string sam)
        {
            XElement user = org.FindUserBySam(sam);
            return user == null ? sam : ExchangeOrganisation.A(user, "Name");
        }

        private static void Add(Call c, XElement e)
        {
            c.Org.Root.Add(e);
            c.Org.Changed = true;
        }

        // ---- cmdlets ----

        private static void GetPSSnapin(Call c)
        {
            // Without Registered, only Core and the loaded snap-ins are listed, while PowerShell
            // lists all of its built-in snap-ins; Name is compared exactly and writes no error
            // when nothing matches, whereas PowerShell takes wildcards and writes an error.
            IEnumerable<PSSnapInInfo> snapIns = c.Switch("Registered") ? c.Org.RegisteredSnapIns()
                : new[] { new PSSnapInInfo("Microsoft.PowerShell.Core", "System.Management.Automation.dll") }.Concat(c.Runspace.LoadedSnapIns);
            foreach (PSSnapInInfo s in snapIns)
            {
                if (!c.Has("Name") || ExchangeOrganisation.Same(c.Text("Name"), s.Name))
                    c.Write(Obj(s.Name, "Name", s.Name, "ModuleName", s.ModuleName));
            }
        }

        private static PSObject FolderObj(string identity)
        {
            return Obj(identity, "Name", identity.Substring(identity.LastIndexOf('\\') + 1), "Identity", identity,
                "ParentPath", ExchangeOrganisation.ParentPath(identity));
        }

        private static void GetPublicFolder(Call c)
        {
            string id = ExchangeOrganisation.FolderPath(c.Text("Identity") ?? "\\");
            if (!ExchangeOrganisation.IsFolderRoot(id) && c.Org.FindFolder(id) == null)
            {
                c.NotFound(id);
                return;
            }
            if (!c.Switch("GetChildren"))
            {
                c.Write(FolderObj(id));
                return;
            }
            foreach (XElement f in c.Org.Root.Elements("PublicFolder"))
            {
                string child = ExchangeOrganisation.A(f, "Identity");
                if (ExchangeOrganisation.Same(ExchangeOrganisation.ParentPath(child), id))
                    c.Write(FolderObj(child));
            }
        }

        private static void NewPublicFolder(Call c)
        {
            string parent = ExchangeOrganisation.FolderPath(c.Text("Path") ?? "\\");
            string name = c.Required("Name");
            if (!ExchangeOrganisation.IsFolderRoot(parent) && c.Org.FindFolder(parent) == null)
            {
                c.NotFound(parent);
                return;
            }
            string identity = (parent == "\\" ? "" : parent) + "\\" + name;
            if (c.Org.FindFolder(identity) != null)
            {
                c.Error("ObjectAlreadyExists", ErrorCategory.ResourceExists, "The public folder '" + identity + "' already exists.", identity);
                return;
            }
            Add(c, new XElement("PublicFolder", new XAttribute("Identity", identity)));
            c.Write(FolderObj(identity));
        }

        /// <summary>The folder and the user named by Identity and User, with the user's entry (or null).</summary>
        private static bool FolderEntry(Call c, out XElement folder, out XElement user, out XElement entry)
        {
            string id = c.Required("Identity");
            entry = user = null;
            folder = c.Org.FindFolder(id);
            if (folder == null)
            {
                c.NotFound(id);
                return false;
            }
            if (!c.Has("User"))
                return true;
            user = c.User("User");
            if (user == null)
                return false;
            string sam = ExchangeOrganisation.A(user, "SamAccountName");
            entry = folder.Elements("Permission").FirstOrDefault(p => ExchangeOrganisation.Same(ExchangeOrganisation.A(p, "User"), sam));
            return true;
        }

        private static PSObject PermissionObj(Call c, XElement folder, XElement entry)
        {
            string identity = ExchangeOrganisation.A(folder, "Identity");
            return Obj(identity, "Identity", identity, "User", UserName(c.Org, ExchangeOrganisation.A(entry, "User")),
                "AccessRights", Rights(ExchangeOrganisation.A(entry, "AccessRights")));
        }

        private static void GetPublicFolderClientPermission(Call c)
        {
            XElement folder, user, entry;
            if (!FolderEntry(c, out folder, out user, out entry))
                return;
            foreach (XElement p in user == null ? folder.Elements("Permission") : entry == null ? Enumerable.Empty<XElement>() : new[] { entry })
                c.Write(PermissionObj(c, folder, p));
        }

        private static void AddPublicFolderClientPermission(Call c)
        {
            XElement folder, user, entry;
            if (!FolderEntry(c, out folder, out user, out entry))
                return;
            if (user == null)
                throw new ParameterBindingException(c.Command.CommandText + ": Cannot process command because of one or more missing mandatory parameters: User.");
            if (entry != null)
            {
                c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "An existing permission entry was found for user: " + ExchangeOrganisation.A(user, "Name") + ".", c.Text("User"));
                return;
            }
            List<string> rights = c.List("AccessRights");
            if (rights.Count == 0)
                c.Required("AccessRights");
            entry = new XElement("Permission", new XAttribute("User", ExchangeOrganisation.A(user, "SamAccountName")), new XAttribute("AccessRights", string.Join(",", rights)));
            folder.Add(entry);
            c.Org.Changed = true;
            c.Write(PermissionObj(c, folder, entry));
        }

        private static void RemovePublicFolderClientPermission(Call c)
        {
            XElement folder, user, entry;
            if (!FolderEntry(c, out folder, out user, out entry))
                return;
            if (user == null)
                throw new ParameterBindingException(c.Command.CommandText + ": Cannot process command because of one or more missing mandatory parameters: User.");
            if (entry == null)
            {
                c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "There is no existing permission entry found for user: " + ExchangeOrganisation.A(user, "Name") + ".", c.Text("User"));
                return;
            }
            if (c.Has("AccessRights"))
            {
                List<string> held = Rights(ExchangeOrganisation.A(entry, "AccessRights")).ToList();
                List<string> removed = c.List("AccessRights");
                if (removed.Any(r => !held.Any(h => ExchangeOrganisation.Same(h, r))))
                {
                    c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "The user " + ExchangeOrganisation.A(user, "Name") + " doesn't hold all the given access rights.", c.Text("User"));
                    return;
                }
                held.RemoveAll(h => removed.Any(r => ExchangeOrganisation.Same(h, r)));
                if (held.Count > 0)
                {
                    entry.SetAttributeValue("AccessRights", string.Join(",", held));
                    c.Org.Changed = true;
                    return;
                }
            }
            entry.Remove();
            c.Org.Changed = true;
        }

        private static void EnableMailbox(Call c)
        {
            XElement user = c.User("Identity");
            if (user == null)
                return;
            // Alias is accepted but never stored; Exchange sets the mailbox alias from it.
            string dbId = c.Required("Database");
            XElement db = c.Org.FindNamed("MailboxDatabase", dbId);
            if (db == null)
            {
                c.NotFound(dbId);
                return;
            }
            if (!string.IsNullOrEmpty(ExchangeOrganisation.A(user, "Database")))
            {
                c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "The user '" + ExchangeOrganisation.A(user, "Name") + "' is already mailbox-enabled.", c.Text("Identity"));
                return;
            }
            user.SetAttributeValue("Database", ExchangeOrganisation.A(db, "Name"));
            c.Org.Changed = true;
            c.Write(UserObj(user));
        }

        private static void GetMailbox(Call c)
        {
            if (c.Has("Identity"))
            {
                XElement mailbox = c.Org.FindMailbox(c.Text("Identity"));
                if (mailbox == null)
                    c.NotFound(c.Text("Identity"));
                else
                    c.Write(UserObj(mailbox));
                return;
            }
            // Database is accepted but never used to filter, and no warning is written when more
            // mailboxes exist than the limit, unlike Exchange, which filters by the database and
            // warns that only the first 1000 items are returned.
            string size = c.Text("ResultSize") ?? "1000";
            int limit = ExchangeOrganisation.Same(size, "Unlimited") ? int.MaxValue : int.Parse(size);
            foreach (XElement u in c.Org.Root.Elements("User").Where(u => !string.IsNullOrEmpty(ExchangeOrganisation.A(u, "Database"))).Take(limit))
                c.Write(UserObj(u));
        }

        private static void SetMailbox(Call c)
        {
            string id = c.Identity();
            XElement mailbox = c.Org.FindMailbox(id);
            if (mailbox == null)
            {
                c.NotFound(id);
                return;
            }
            // Nothing is written when no setting changes, where Exchange writes a warning that no
            // settings were modified.
            if (c.Has("ThrottlingPolicy"))
            {
                XElement policy = c.Org.FindNamed("ThrottlingPolicy", c.Text("ThrottlingPolicy"));
                if (policy == null)
                {
                    c.NotFound(c.Text("ThrottlingPolicy"));
                    return;
                }
                mailbox.SetAttributeValue("ThrottlingPolicy", ExchangeOrganisation.A(policy, "Name"));
                c.Org.Changed = true;
            }
        }

        private static void GetNamed(Call c, string kind)
        {
            if (c.Has("Identity"))
            {
                XElement e = c.Org.FindNamed(kind, c.Text("Identity"));
                if (e == null)
                    c.NotFound(c.Text("Identity"));
                else
                    c.Write(Obj(e));
                return;
            }
            foreach (XElement e in c.Org.Root.Elements(kind))
                c.Write(Obj(e));
        }

        /// <summary>
        /// Server is accepted but never used to filter the databases, unlike Exchange.
        /// </summary>
        private static void GetMailboxDatabase(Call c) { GetNamed(c, "MailboxDatabase"); }
        private static void GetExchangeServer(Call c) { GetNamed(c, "Server"); }
        private static void GetThrottlingPolicy(Call c) { GetNamed(c, "ThrottlingPolicy"); }

        private static PSObject AceObj(ExchangeOrganisation org, XElement ace)
        {
            string domain = ExchangeOrganisation.A(org.Root, "Domain");
            string sam = ExchangeOrganisation.A(ace, "User");
            return Obj(ace, "User", domain == null ? sam : domain + "\\" + sam, "Deny", false, "IsInherited", false);
        }

        /// <summary>Adds one entry per right (kind, object, user, right); an entry already there is kept as is.</summary>
        private static void AddAces(Call c, string kind, string identity, XElement user, string rightsAttribute, List<string> rights, params string[] otherAttributes)
        {
            string sam = ExchangeOrganisation.A(user, "SamAccountName");
            foreach (string right in rights)
            {
                XElement ace = c.Org.Root.Elements(kind).FirstOrDefault(e => ExchangeOrganisation.Same(ExchangeOrganisation.A(e, "Identity"), identity)
                    && ExchangeOrganisation.Same(ExchangeOrganisation.A(e, "User"), sam) && ExchangeOrganisation.Same(ExchangeOrganisation.A(e, rightsAttribute), right));
                if (ace == null)
                {
                    ace = new XElement(kind, new XAttribute("Identity", identity), new XAttribute("User", sam), new XAttribute(rightsAttribute, right));
                    foreach (string name in otherAttributes)
                    {
                        if (c.Text(name) != null)
                            ace.SetAttributeValue(name, c.Text(name));
                    }
                    Add(c, ace);
                }
                c.Write(AceObj(c.Org, ace));
            }
        }

        private static string DnOf(XElement e)
        {
            return ExchangeOrganisation.A(e, "DistinguishedName") ?? ExchangeOrganisation.A(e, "Name");
        }

        private static void AddADPermission(Call c)
        {
            string id = c.Identity();
            XElement target = c.Org.FindADObject(id);
            if (target == null)
            {
                c.NotFound(id);
                return;
            }
            XElement user = c.User("User");
            if (user == null)
                return;
            List<string> rights = c.List("ExtendedRights");
            if (rights.Count > 0)
                AddAces(c, "ADPermission", DnOf(target), user, "ExtendedRights", rights, "AccessRights", "InheritanceType");
            else
                AddAces(c, "ADPermission", DnOf(target), user, "AccessRights", c.List("AccessRights"), "InheritanceType");
        }

        private static void GetADPermission(Call c)
        {
            string id = c.Required("Identity");
            XElement target = c.Org.FindADObject(id);
            if (target == null)
            {
                c.NotFound(id);
                return;
            }
            XElement user = null;
            if (c.Has("User") && (user = c.User("User")) == null)
                return;
            foreach (XElement ace in c.Org.Root.Elements("ADPermission"))
            {
                if (ExchangeOrganisation.Same(ExchangeOrganisation.A(ace, "Identity"), DnOf(target))
                    && (user == null || ExchangeOrganisation.Same(ExchangeOrganisation.A(ace, "User"), ExchangeOrganisation.A(user, "SamAccountName"))))
                    c.Write(AceObj(c.Org, ace));
            }
        }

        private static void AddMailboxPermission(Call c)
        {
            string id = c.Identity();
            XElement mailbox = c.Org.FindMailbox(id);
            if (mailbox == null)
            {
                c.NotFound(id);
                return;
            }
            XElement user = c.User("User");
            if (user != null)
                AddAces(c, "MailboxPermission", ExchangeOrganisation.A(mailbox, "Name"), user, "AccessRights", c.List("AccessRights"), "InheritanceType");
        }

        private static void GetUser(Call c)
        {
            if (c.Has("Identity"))
            {
                XElement user = c.User("Identity");
                if (user != null)
                    c.Write(UserObj(user));
                return;
            }
            // ResultSize is accepted but ignored, so every user is written; Exchange returns at
            // most 1000 by default.
            foreach (XElement u in c.Org.Root.Elements("User"))
                c.Write(UserObj(u));
        }

        private static void GetExchangeAdministrator(Call c)
        {
            XElement user = null;
            if (c.Has("Identity") && (user = c.User("Identity")) == null)
                return;
            foreach (XElement a in c.Org.Root.Elements("ExchangeAdministrator"))
            {
                string sam = ExchangeOrganisation.A(a, "User");
                if (user == null || ExchangeOrganisation.Same(sam, ExchangeOrganisation.A(user, "SamAccountName")))
                {
                    string name = UserName(c.Org, sam);
                    c.Write(Obj(name, "Identity", name, "Role", ExchangeOrganisation.A(a, "Role"), "Scope", ExchangeOrganisation.A(a, "Scope") ?? ""));
                }
            }
        }

        private static void AddExchangeAdministrator(Call c)
        {
            // Scope is accepted but never stored, and ServerAdmin is accepted without it, whereas
            // Exchange 2007 requires a server scope for that role.
            string role = c.Required("Role");
            if (!AdministratorRoles.Any(r => ExchangeOrganisation.Same(r, role)))
                throw new ParameterBindingException("Add-ExchangeAdministrator: Cannot bind parameter 'Role'. The value '" + role + "' is not one of " + string.Join(", ", AdministratorRoles) + ".");
            XElement user = c.User("Identity");
            if (user == null)
                return;
            string sam = ExchangeOrganisation.A(user, "SamAccountName");
            if (c.Org.Root.Elements("ExchangeAdministrator").Any(a => ExchangeOrganisation.Same(ExchangeOrganisation.A(a, "User"), sam) && ExchangeOrganisation.Same(ExchangeOrganisation.A(a, "Role"), role)))
            {
                c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "The user '" + ExchangeOrganisation.A(user, "Name") + "' already has the role " + role + ".", c.Text("Identity"));
                return;
            }
            Add(c, new XElement("ExchangeAdministrator", new XAttribute("User", sam), new XAttribute("Role", role)));
            c.Write(Obj(ExchangeOrganisation.A(user, "Name"), "Identity", ExchangeOrganisation.A(user, "Name"), "Role", role));
        }

        private static PSObject AssignmentObj(ExchangeOrganisation org, XElement a)
        {
            string assignee = UserName(org, ExchangeOrganisation.A(a, "User"));
            return Obj(a, "RoleAssignee", assignee, "RoleAssigneeName", assignee);
        }

        private static void GetManagementRoleAssignment(Call c)
        {
            foreach (XElement a in c.Org.Root.Elements("ManagementRoleAssignment"))
            {
                if ((!c.Has("Role") || ExchangeOrganisation.Same(ExchangeOrganisation.A(a, "Role"), c.Text("Role")))
                    && (!c.Has("Identity") || ExchangeOrganisation.Same(ExchangeOrganisation.A(a, "Name"), c.Text("Identity"))))
                    c.Write(AssignmentObj(c.Org, a));
            }
        }

        private static void NewManagementRoleAssignment(Call c)
        {
            // Name is mandatory and the role is not checked for existence, while Exchange
            // generates a name when none is given and rejects an unknown role.
            string name = c.Required("Name");
            string role = c.Required("Role");
            XElement user = c.User("User");
            if (user == null)
                return;
            if (c.Org.FindNamed("ManagementRoleAssignment", name) != null)
            {
                c.Error("ObjectAlreadyExists", ErrorCategory.ResourceExists, "The role assignment '" + name + "' already exists.", name);
                return;
            }
            XElement a = new XElement("ManagementRoleAssignment", new XAttribute("Name", name), new XAttribute("Role", role), new XAttribute("User", ExchangeOrganisation.A(user, "SamAccountName")));
            Add(c, a);
            c.Write(AssignmentObj(c.Org, a));
        }

        private static XElement RoleGroup(Call c)
        {
            string id = c.Required("Identity");
            XElement group = c.Org.FindNamed("RoleGroup", id);
            if (group == null)
                c.NotFound(id);
            return group;
        }

        private static void GetRoleGroupMember(Call c)
        {
            XElement group = RoleGroup(c);
            if (group == null)
                return;
            foreach (XElement m in group.Elements("Member"))
            {
                XElement user = c.Org.FindUserBySam(ExchangeOrganisation.A(m, "User"));
                if (user != null)
                    c.Write(UserObj(user));
            }
        }

        private static void AddRoleGroupMember(Call c)
        {
            XElement group = RoleGroup(c);
            XElement user = group == null ? null : c.User("Member");
            if (user == null)
                return;
            string sam = ExchangeOrganisation.A(user, "SamAccountName");
            if (group.Elements("Member").Any(m => ExchangeOrganisation.Same(ExchangeOrganisation.A(m, "User"), sam)))
            {
                c.Error("InvalidOperation", ErrorCategory.InvalidOperation, "The recipient '" + ExchangeOrganisation.A(user, "Name") + "' is already a member of the group '" + ExchangeOrganisation.A(group, "Name") + "'.", sam);
                return;
            }
            group.Add(new XElement("Member", new XAttribute("User", sam)));
            c.Org.Changed = true;
        }

        private static void NewThrottlingPolicy(Call c)
        {
            string name = c.Required("Name");
            if (c.Org.FindNamed("ThrottlingPolicy", name) != null)
            {
                c.Error("ObjectAlreadyExists", ErrorCategory.ResourceExists, "The throttling policy '" + name + "' already exists.", name);
                return;
            }
            XElement policy = new XElement("ThrottlingPolicy", new XAttribute("Name", name), new XAttribute("IsDefault", "false"));
            foreach (CommandParameter p in c.Command.Parameters.Where(p => p.Name.StartsWith("RCA", StringComparison.OrdinalIgnoreCase)))
                policy.SetAttributeValue(p.Name, p.Value == null ? "Unlimited" : p.Value.ToString());
            Add(c, policy);
            c.Write(Obj(policy));
        }
    }

    /// <summary>Script text for RunspaceInvoke: commands joined by |, "-Name value", "-Switch", quoted values, $true/$false/$null.</summary>
    internal static class ScriptParser
    {
        internal static Collection<Command> Parse(string script)
        {
            Collection<Command> commands = new Collection<Command>();
            Command current = null;
            string pending = null;
            foreach (Tuple<string, bool> token in Tokens(script).Concat(new[] { Tuple.Create("|", false) }))
            {
                // A token such as -Identity:x is taken whole as a parameter name here and never
                // binds x through the colon, while PowerShell binds x to Identity.
                bool isParameter = !token.Item2 && token.Item1.Length > 1 && token.Item1[0] == '-';
                if (current != null && pending != null && (isParameter || token.Item1 == "|" && !token.Item2))
                {
                    current.Parameters.Add(pending);
                    pending = null;
                }
                if (token.Item1 == "|" && !token.Item2)
                    current = null;
                else if (current == null)
                    commands.Add(current = new Command(token.Item1));
                else if (isParameter)
                    pending = token.Item1.Substring(1).TrimEnd(':');
                else
                {
                    // Every positional value binds to Identity here, whatever the cmdlet;
                    // PowerShell uses each cmdlet's own positions, such as Name for Get-PSSnapin.
                    current.Parameters.Add(pending ?? "Identity", token.Item2 ? token.Item1 : Literal(token.Item1));
                    pending = null;
                }
            }
            return commands;
        }

        private static object Literal(string text)
        {
            // Only $true, $false and $null are read as values; any other variable stays literal
            // text, where PowerShell would substitute its value.
            if (ExchangeOrganisation.Same(text, "$true")) return true;
            if (ExchangeOrganisation.Same(text, "$false")) return false;
            if (ExchangeOrganisation.Same(text, "$null")) return null;
            return text;
        }

        private static IEnumerable<Tuple<string, bool>> Tokens(string script)
        {
            int i = 0;
            while (i < script.Length)
            {
                char ch = script[i];
                if (char.IsWhiteSpace(ch)) { i++; continue; }
                // Only | separates commands; a semicolon or a # stays inside a token, where
                // PowerShell would start a new statement or a comment.
                if (ch == '|') { i++; yield return Tuple.Create("|", false); continue; }
                // A quoted value ends at the next matching quote mark: a doubled quote is not an
                // escape and double-quoted text is not expanded, both of which PowerShell does.
                if (ch == '\'' || ch == '"')
                {
                    int end = script.IndexOf(ch, i + 1);
                    if (end < 0)
                        throw new ParameterBindingException("The string is missing the terminator: " + ch + ".");
                    yield return Tuple.Create(script.Substring(i + 1, end - i - 1), true);
                    i = end + 1;
                    continue;
                }
                int start = i;
                while (i < script.Length && !char.IsWhiteSpace(script[i]) && script[i] != '|')
                    i++;
                yield return Tuple.Create(script.Substring(start, i - start), false);
            }
        }
    }
}
