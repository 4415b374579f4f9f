/*
 * Gathers operating system, memory, processor and fixed-drive details into a Data object, whose
 * constructor and member constructors read everything at construction, then serializes it to an
 * XML string. Drive details are built as plain text wrapped in Wildcard placeholder markers rather
 * than angle brackets, which the serializer would escape inside a string field. After
 * serialization the placeholders are swapped for real brackets, so each drive becomes its own
 * element. An exception thrown while serializing yields an empty string.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

namespace Brabefen.Licensing.Archive
{
    /// <summary>
    /// This is a container object of the SysInfo classes which houses all system information.
    /// </summary>
    public class SysInfoClass
    {
        /// <summary>
        /// This function collects the system information from the various system and returns it as an XML string
        /// </summary>

        public static string ReturnSysInfo()
        {

            string data;

            var sysInfoData = new Data();

            try
            {
                var serializer = new XmlSerializer(sysInfoData.GetType());

                using (var writer = new StringWriter())
                {

                    // Public fields of Data and of its nested classes become child elements named
                    // after the fields.
                    serializer.Serialize(writer, sysInfoData);
                    data = writer.ToString();
                    // Turns the placeholder text in the Drives field into real tags, so an entry
                    // such as C, NTFS and 465.76 GB reads <C>NTFS:465.76 GB</C>.
                    data = data.Replace(Wildcard.LEFT, "<");
                    data = data.Replace(Wildcard.RIGHT, ">");
                    data = data.Replace(Wildcard.LEFTEND, "</");
                }

            }
            catch
            {
                data = "";
            }
            return data;

        }

    }
    public class Wildcard
    {
        public Wildcard()
        {

        }
        /// <summary>
        /// These markers must not occur in real drive data, or the text replacement in
        /// ReturnSysInfo would turn that data into tags as well.
        /// </summary>
        public static string LEFT = "__LESSTHANBRACKET__";
        public static string RIGHT = "__MORETHHANBRACKET__";
        public static string LEFTEND = "__LESSTHANBRACKETEND__";
    }
    public class Data
    {
        public OperatingSystemClass OperatingSystem;
        public EnvironmentVariablesClass EnvironmentVariables;
        public string Drives;
        public string Description;

        public Data()
        {
            OperatingSystem = new OperatingSystemClass();

            EnvironmentVariables = new EnvironmentVariablesClass();

            Drives = FixedDrives();
            Description = "System info";
        }

        private string FixedDrives()
        {
            var data = "";
            DriveInfo[] allDrives;
            allDrives = DriveInfo.GetDrives();

            // Only Fixed drives are listed; each lookup that throws, as on an unready volume, is
            // shown as "-" instead of failing the whole report.
            for (var i = 0; i < allDrives.Length; i++)
            {
                var format = "";
                var size = "";
                if (allDrives[i].DriveType == DriveType.Fixed)
                {

                    try
                    {
                        format = allDrives[i].DriveFormat;
                    }
                    catch
                    {
                        format = "-";
                    }
                    try
                    {
                        double totalBytes = allDrives[i].TotalSize;
                        // Dividing by 2^30 gives binary gigabytes to two decimals, for example
                        // 500107862016 bytes becomes 465.76 GB.
                        size = (totalBytes / (Math.Pow(2, 30))).ToString("0.00") + " GB";
                    }
                    catch
                    {
                        size = "-";
                    }

                    // "C:\" becomes the tag name C, and the closing tag reuses the same text with
                    // the LEFTEND marker in place of LEFT.
                    var drive = Wildcard.LEFT + allDrives[i].Name.Replace(":\\", "") + Wildcard.RIGHT;

                    data = data + Environment.NewLine + drive + format + ":" + size + drive.Replace(Wildcard.LEFT, Wildcard.LEFTEND);

                }

            }

            data = data + Environment.NewLine;
            return data;
        }
    }
    public class OperatingSystemClass
    {
        public string OsVersion;

        public string RAM;


        public OperatingSystemClass()
        {
            // Integer division by 2^20 truncates bytes to whole megabytes, for example 8589934592
            // bytes gives 8192 MB.
            ulong mem = new ComputerInfo().TotalPhysicalMemory / 1048576;
            RAM = mem + " MB";
            OsVersion = OperSystem();
        }

        private string OperSystem()
        {

            //Check the OS Version
            string OS = Environment.OSVersion + "";

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                OS = OS + " - " + WindowsDetail();
            }
            return OS;

        }

        private string WindowsDetail()
        {

            try
            {
                var currentVersionKey = Registry.LocalMachine.OpenSubKey(Environment.Is64BitOperatingSystem == true ? "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion" : "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");

                // A missing ProductName value gives "-", and a missing key makes GetValue throw,
                // which the catch also turns into "-".
                return currentVersionKey.GetValue("ProductName", "-") + "";
            }
            catch
            {

                return "-";
            }

        }

    }
    public class EnvironmentVariablesClass
    {
        public string NumberOfPocessors;

        public string ProcessorIdentifier;
        public string ProcessorArchitecture;

        public EnvironmentVariablesClass()
        {

            var environmentVar = Environment.GetEnvironmentVariables();

            foreach (System.Collections.DictionaryEntry entry in environmentVar)
            {

                // Names are compared in upper case so matching ignores case; a variable that is
                // not found leaves its field null.
                if (entry.Key.ToString().ToUpper() == "NUMBER_OF_PROCESSORS")
                {
                    NumberOfPocessors = entry.Value + "";
                }
                if (entry.Key.ToString().ToUpper() == "PROCESSOR_IDENTIFIER")
                {
                    ProcessorIdentifier = entry.Value + "";
                }
                if (entry.Key.ToString().ToUpper() == "PROCESSOR_ARCHITECTURE")
                {
                    ProcessorArchitecture = entry.Value + "";
                }

            }

        }
    }
}
