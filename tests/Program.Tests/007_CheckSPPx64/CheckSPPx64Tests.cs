/*
 * Runs the check exe as a child mono process against a scratch file-backed registry, where
 * AddProduct writes install properties as values.xml files. Its exit code is the result: 1 when a
 * product from the list for the requested check is installed, 0 otherwise, and also 0 with no
 * argument or no products key. Run captures standard output for the usage test.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Program.Tests.CheckSPPx64
{
    /// <summary>Runs CheckSPPx64.exe under mono, each run with its own scratch registry.</summary>
    public class CheckSPPx64Tests : IDisposable
    {
        /// <summary>
        /// The folder is created only once AddProduct writes a key, which is why Dispose first
        /// checks that it exists.
        /// </summary>
        private readonly string registry = Path.Combine(Path.GetTempPath(), "checkspp-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(this.registry))
                Directory.Delete(this.registry, true);
        }

        // Mono's file-backed registry: each key a lower-cased folder holding values.xml.
        private void AddProduct(string key, string displayName)
        {
            string dir = Path.Combine(this.registry, "LocalMachine", "software", "microsoft", "windows", "currentversion",
                "installer", "userdata", "s-1-5-18", "products", key, "installproperties");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "values.xml"),
                "<values><value name=\"DisplayName\" type=\"string\">" + displayName + "</value></values>");
        }

        private int Run(string args, out string output)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CheckSPPx64.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = this.registry;
            using (var p = Process.Start(psi))
            {
                // Output is read asynchronously before waiting, because a child blocked on a full
                // stdout pipe would never exit and WaitForExit would time out.
                var read = p.StandardOutput.ReadToEndAsync();
                if (!p.WaitForExit(30000))
                {
                    p.Kill();
                    throw new TimeoutException("CheckSPPx64.exe did not end");
                }
                output = read.Result;
                return p.ExitCode;
            }
        }

        [Fact]
        public void EachCheckMatchesItsOwnProductList()
        {
            // One product that appears only in the SPP list: the lower-case "spp" argument still
            // selects that check and gives 1, while MSSearch gives 0.
            AddProduct("00005109110000000000000000f01fec", "Microsoft SharePoint Foundation 2010");

            Assert.Equal(1, Run("spp", out _));
            Assert.Equal(0, Run("MSSearch", out _));
        }

        [Fact]
        public void MatchIsOnTheWholeTrimmedNameIgnoringCase()
        {
            // A name that only begins with a listed name does not match. The same listed name in
            // lower case with trailing spaces does match, and the argument's case is ignored as
            // well.
            AddProduct("a", "Microsoft Office SharePoint Server 2007 Language Pack");
            Assert.Equal(0, Run("MSSearch", out _));

            AddProduct("b", "microsoft windows sharepoint services 3.0   ");
            Assert.Equal(1, Run("MSSEARCH", out _));
        }

        [Fact]
        public void ProductKeysWithoutInstallPropertiesAreSkipped()
        {
            // Windows Installer leaves such keys behind; the product after them must still be found.
            string products = Path.Combine(this.registry, "LocalMachine", "software", "microsoft", "windows", "currentversion",
                "installer", "userdata", "s-1-5-18", "products");
            // Ten empty product keys, each with no installproperties folder, come before the real
            // ones, so the scan has to step past them all.
            foreach (string key in new[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" })
                Directory.CreateDirectory(Path.Combine(products, key));
            AddProduct("00005109110000000000000000f01fec", "Microsoft SharePoint Foundation 2010");
            AddProduct("a0005109110000000000000000f01fec", "Microsoft Windows SharePoint Services 3.0");

            Assert.Equal(1, Run("SPP", out _));
            Assert.Equal(1, Run("MSSearch", out _));
        }

        [Fact]
        public void NoArgumentPrintsUsageAndNoProductsKeyGivesZero()
        {
            // An empty argument prints the usage line and still exits 0. SPP with no products key
            // at all also exits 0.
            Assert.Equal(0, Run("", out string usage));
            Assert.Contains("Usage:\tCheckSPPx64.exe [ SPP | MSSearch ]", usage);

            Assert.Equal(0, Run("SPP", out _));
        }
    }
}
