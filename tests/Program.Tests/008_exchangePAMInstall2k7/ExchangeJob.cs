using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using exchangePAMInstall2k7;

namespace Program.Tests.ExchangeCommandRunner
{
    /// <summary>
    /// One run of exchangePAMInstall2k7.exe as the installer makes it: the request written to
    /// emswrapper.dat beside the exe (ShellSerializer, BinaryFormatter), the exe started and waited
    /// for (here with a time limit), the result read back. The organisation is a scratch state file.
    /// </summary>
    internal sealed class ExchangeJob : IDisposable
    {
        internal readonly string Folder = Path.Combine(Path.GetTempPath(), "exchange008-" + Guid.NewGuid().ToString("N"));
        internal string StateFile { get { return Path.Combine(Folder, "organisation.xml"); } }

        internal ExchangeJob(string organisation)
        {
            Directory.CreateDirectory(Folder);
            string bin = Path.GetDirectoryName(new Uri(typeof(ShellSerializer).Assembly.CodeBase).LocalPath);
            foreach (string file in new[] { "exchangePAMInstall2k7.exe", "Brabefen.BPOS.PShell.dll", "RemotePowerShell.dll", "System.Management.Automation.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(Folder, file));
            File.WriteAllText(StateFile, organisation);
        }

        /// <summary>Exit code of the exe; result = Command.Result read back from emswrapper.dat.</summary>
        internal int Run(EMSCommandType type, out object result, params object[] parameters)
        {
            string data = Path.Combine(Folder, "emswrapper.dat");
            ShellSerializer request = new ShellSerializer { Command = new EMSCommand { CommandType = type, Parameters = parameters } };
            using (Stream stream = new FileStream(data, FileMode.Create))
                new BinaryFormatter().Serialize(stream, request);

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, "exchangePAMInstall2k7.exe") + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["EXCHANGE_STATE_FILE"] = StateFile;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException(type + " did not end within 60 s");
                }
                using (Stream stream = new FileStream(data, FileMode.Open))
                    result = ((ShellSerializer)new BinaryFormatter().Deserialize(stream)).Command.Result;
                return process.ExitCode;
            }
        }

        internal object Run(EMSCommandType type, params object[] parameters)
        {
            object result;
            int exitCode = Run(type, out result, parameters);
            if (exitCode != 0)
                throw new Exception(type + " exited with " + exitCode);
            return result;
        }

        internal XElement State { get { return XElement.Load(StateFile); } }

        /// <summary>The state elements of one kind, each as "attribute=value ..." text.</summary>
        internal string[] Entries(string kind)
        {
            return State.Descendants(kind).Select(e => string.Join(" ", e.Attributes().Select(a => a.Name + "=" + a.Value))).ToArray();
        }

        public void Dispose() { Directory.Delete(Folder, true); }

        /// <summary>
        /// A small organisation: two servers (EX1 a client access server), one database, a
        /// superuser with a mailbox and a user without one, the forms registry with a library "Old"
        /// where jdoe holds Reviewer rights, the two role groups. snapIn: Admin (2007), E2010 or null.
        /// </summary>
        internal static string Organisation(string snapIn, string powerShellVersion = "2.0")
        {
            return "<Organisation Domain='CORP' PowerShellVersion='" + powerShellVersion + "'>"
                + (snapIn == null ? "" : "<SnapIn Name='Microsoft.Exchange.Management.PowerShell." + snapIn + "' ModuleName='/opt/exchange/bin/Microsoft.Exchange.PowerShell.Configuration.dll' />")
                + "<Server Name='EX1' DistinguishedName='CN=EX1,CN=Servers' IsClientAccessServer='true' />"
                + "<Server Name='HUB1' DistinguishedName='CN=HUB1,CN=Servers' IsClientAccessServer='false' />"
                + "<MailboxDatabase Name='DB1' DistinguishedName='CN=DB1,CN=Databases' Server='EX1' />"
                + "<User Name='Archive Admin' SamAccountName='archadmin' Guid='6f1c7a52-3b1e-4c2a-9d7e-1a2b3c4d5e6f' Database='DB1' />"
                + "<User Name='John Doe' SamAccountName='jdoe' Guid='0b7d5c1e-8a4f-4e3b-b2c1-9f8e7d6c5b4a' />"
                + "<PublicFolder Identity='\\NON_IPM_SUBTREE\\EFORMS REGISTRY' />"
                + "<PublicFolder Identity='\\NON_IPM_SUBTREE\\EFORMS REGISTRY\\Old'><Permission User='jdoe' AccessRights='Reviewer,CreateItems' /></PublicFolder>"
                + "<RoleGroup Name='View-Only Organization Management' /><RoleGroup Name='Public Folder Management' />"
                + "</Organisation>";
        }
    }
}
