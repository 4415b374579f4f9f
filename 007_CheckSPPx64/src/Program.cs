/*
 * Looks in the local machine's Windows Installer product registrations for SharePoint-family
 * display names and reports the result only through the process exit code. Main picks one of two
 * scans by its first argument. Each scan opens the same Products key under HKLM, reads every
 * product's InstallProperties subkey, and sets exit code 1 on the first display name found in its
 * list. The exit code stays 0 when nothing matches, when the argument is missing or unknown, or
 * when any exception is thrown. Details go to Trace output only.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;
namespace CheckSPPx64
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // 0 is the default result, meaning no match. Any path that ends without a match leaves
            // it unchanged.
            Environment.ExitCode = 0;
            if (args.Length < 1)
            {
                // The exit code stays 0 here, so a missing argument looks the same to the caller
                // as a scan that found nothing.
                Console.WriteLine("\nUsage:\tCheckSPPx64.exe [ SPP | MSSearch ]");
            }
            else
            {
                // The match is case-insensitive, so "spp" or "Spp" also selects this scan. Only
                // args[0] is read. It can equal at most one of the two names, so at most one scan
                // runs; any other value runs neither.
                if (string.Compare(args[0], "SPP", true) == 0)
                {
                    CheckSPP();
                }
                if (string.Compare(args[0], "MSSearch", true) == 0)
                {
                    CheckMSSearch();
                }
            }
        }

        /// <summary>
        /// Matches three names: Search Server 2008, WSS 3.0 and SharePoint Server 2007. Unlike
        /// CheckSPP, it does not look for the 2003 or 2010 products.
        /// </summary>
        private static void CheckMSSearch()
        {
            try
            {
                // S-1-5-18 is the LocalSystem SID, so this key lists products installed per
                // machine rather than per user.
                const string productsKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

               
                // If this key does not exist, OpenSubKey returns null and the GetSubKeyNames call
                // below throws. The catch block then reports exit code 0.
                using (var key = Registry.LocalMachine.OpenSubKey(productsKeyPath))
                {
                    foreach (var skName in key.GetSubKeyNames())
                    {
                        // A product key without an InstallProperties subkey makes this null; that
                        // key is skipped and the scan goes on.
                        using (var pk = key.OpenSubKey(skName))
                        using (var sk = pk.OpenSubKey("InstallProperties"))
                        {
                            if (sk == null)
                                continue;
                            // A missing DisplayName falls back to "no name", which matches
                            // nothing. Trim lets a name stored with stray spaces, such as "
                            // Microsoft Windows SharePoint Services 3.0 ", still match.
                            var name = sk.GetValue("DisplayName", "no name").ToString().Trim();
                            Trace.WriteLine("CheckSPPx64 >> Display name: " + name);

                            // The comparison ignores case under the invariant culture, so
                            // "microsoft search server 2008" also counts as a match.
                            if (String.Compare(name, "Microsoft Search Server 2008", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> Microsoft Search Server 2008 detected");
                                // Returning on the first match leaves the remaining products
                                // unread. The using blocks still dispose both opened keys.
                                return;
                            }
                            if (String.Compare(name, "Microsoft Windows SharePoint Services 3.0", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // WSS found
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> WSS 3.0 detected");
                                return;
                            }
                            if (String.Compare(name, "Microsoft Office SharePoint Server 2007", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> SPP 2007 detected");
                                return;
                            }
                        }

                    }
                }

                // Check Fails
                Trace.WriteLine("CheckSPPx64 >> No SPP detected");
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or unreadable key, is logged and forces exit code
                // 0. A failed scan therefore reports the same as no match.
                Trace.WriteLine("CheckSPPx64 >> Error: " + ex.ToString());
                Environment.ExitCode = 0;
            }
        }

        /// <summary>
        /// Matches five names: Portal Server 2003, WSS 3.0, SharePoint Server 2007, SharePoint
        /// Server 2010 and SharePoint Foundation 2010. The loop, the return on the first hit and
        /// the error handling mirror CheckMSSearch.
        /// </summary>
        private static void CheckSPP()
        {
            try
            {
                const string productsKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";

                
                using (var key = Registry.LocalMachine.OpenSubKey(productsKeyPath))
                {
                    foreach (var skName in key.GetSubKeyNames())
                    {
                        // Null here skips the key, as in CheckMSSearch.
                        using (var pk = key.OpenSubKey(skName))
                        using (var sk = pk.OpenSubKey("InstallProperties"))
                        {
                            if (sk == null)
                                continue;
                            var name = sk.GetValue("DisplayName", "no name").ToString().Trim();
                            Trace.WriteLine("CheckSPPx64 >> Display name: " + name);

                            if (String.Compare(name, "Microsoft Office SharePoint Portal Server 2003", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> SPP 2003 detected");
                                return;
                            }
                            if (String.Compare(name, "Microsoft Windows SharePoint Services 3.0", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // WSS found
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> WSS 3.0 detected");
                                return;
                            }
                            if (String.Compare(name, "Microsoft Office SharePoint Server 2007", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> SPP 2007 detected");
                                return;
                            }

                            // The two 2010 names are checked only in this scan, so running the
                            // MSSearch scan on a machine with only a 2010 product gives exit code
                            // 0.
                            if (String.Compare(name, "Microsoft SharePoint Server 2010", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> SPP 2010 detected");
                                return;
                            }
                            if (String.Compare(name, "Microsoft SharePoint Foundation 2010", true, CultureInfo.InvariantCulture) == 0)
                            {
                                // Set ExitCode 1, which means No
                                Environment.ExitCode = 1;
                                Trace.WriteLine("CheckSPPx64 >> SPP Foundation 2010 detected");
                                return;
                            }
                        }

                    }
                }

                // Check Fails
                Trace.WriteLine("CheckSPPx64 >> No SPP detected");
               
            }
            catch (Exception ex)
            {
                // As in CheckMSSearch, an exception is logged and the result is forced to 0.
                Trace.WriteLine("CheckSPPx64 >> Error: " + ex.ToString());
                Environment.ExitCode = 0;
            }
        }
    }
}
