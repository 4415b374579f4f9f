using System;

namespace Brabefen.BPOS.PShell.Providers
{
    /// <summary>
    /// Picks the provider that matches the PowerShell API on the host.
    /// </summary>
    public class ShellProviderFactory
    {
        /// <summary>
        /// Retrieves for appropriate shell provider for the version of Powershell provide
        /// </summary>
        /// <param name="version">The version of Powershell currently open</param>
        /// <returns></returns>
        public static IShellProvider GetShellProvider(Version version)
        {
            // Any version below 2.0, such as 1.0, gets the Pipeline-based provider; 2.0 and above,
            // such as 3.0, get the PowerShell-class provider.
            if (version.CompareTo(new Version("2.0")) < 0)
            {
                return new ShellProvider();
            }
            else
            {
                return new ShellProvider2();
            }
        }
    }
}
