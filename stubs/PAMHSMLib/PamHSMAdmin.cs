// Stand-in for PAMHSMLib (the interop library of the product's HSM administration COM server):
// PamHSMAdmin lists the HSM stores and schemes and adds or changes schemes. ReadValues reads the
// HSM settings from HKLM\SOFTWARE\Brabefen\PAM-HSM (the database the installer configured there);
// the stores are the media stores under its MediaStores key and the schemes are kept under its
// Schemes key, which CreateTables makes (each scheme's name also in a value: the file-backed registry
// lower-cases key names).
namespace PAMHSMLib
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    [StructLayout(LayoutKind.Sequential)]
    public struct HSM_STORE_ENTRY
    {
        public int StoreID;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsStoreName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HSM_SCHEME_ENTRY6
    {
        public int SchemeID;
        [MarshalAs(UnmanagedType.BStr)]
        public string bsSchemeName;
        public int FrontInStore;
        public int EnforceStoreWrite;
    }

    public interface IPamHSMAdmin
    {
        void ReadValues();

        /// <summary>The stores (an HSM_STORE_ENTRY array).</summary>
        object ListStores();

        /// <summary>The schemes (an HSM_SCHEME_ENTRY6 array).</summary>
        object ListSchemes6();

        /// <summary>Adds the scheme (SchemeID 0 or unknown) or changes it; returns its ID.</summary>
        int AddChangeScheme6(ref HSM_SCHEME_ENTRY6 scheme);

        void CreateTables();

        void CreateStoredProcedures();
    }

    public interface PamHSMAdmin : IPamHSMAdmin
    {
    }

    public class PamHSMAdminClass : PamHSMAdmin
    {
        private const string HsmKey = @"SOFTWARE\Brabefen\PAM-HSM";
        private const string StoresKey = HsmKey + @"\MediaStores";
        private const string SchemesKey = HsmKey + @"\Schemes";

        private string _connectionString;

        public void ReadValues()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(HsmKey))
            {
                _connectionString = key == null ? null : key.GetValue("DBConnectionString") as string;
            }
            if (string.IsNullOrEmpty(_connectionString))
                throw new COMException("The HSM database is not configured.", unchecked((int)0x80004005));
        }

        public object ListStores()
        {
            EnsureValues();
            List<HSM_STORE_ENTRY> stores = new List<HSM_STORE_ENTRY>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StoresKey))
            {
                if (key != null)
                {
                    foreach (string name in key.GetSubKeyNames())
                    {
                        using (RegistryKey store = key.OpenSubKey(name))
                        {
                            HSM_STORE_ENTRY entry = new HSM_STORE_ENTRY();
                            entry.bsStoreName = name;
                            entry.StoreID = (int)store.GetValue("StoreID", 0);
                            stores.Add(entry);
                        }
                    }
                }
            }
            return stores.ToArray();
        }

        public object ListSchemes6()
        {
            EnsureValues();
            List<HSM_SCHEME_ENTRY6> schemes = new List<HSM_SCHEME_ENTRY6>();
            using (RegistryKey key = OpenSchemes(false))
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey scheme = key.OpenSubKey(name))
                    {
                        schemes.Add(ReadScheme(name, scheme));
                    }
                }
            }
            return schemes.ToArray();
        }

        public int AddChangeScheme6(ref HSM_SCHEME_ENTRY6 scheme)
        {
            EnsureValues();
            if (string.IsNullOrEmpty(scheme.bsSchemeName) || scheme.bsSchemeName.IndexOf('\\') >= 0)
                throw new COMException("Invalid scheme name.", unchecked((int)0x80070057));
            using (RegistryKey key = OpenSchemes(true))
            {
                int nextId = 1;
                string existingName = null;
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey existing = key.OpenSubKey(name))
                    {
                        HSM_SCHEME_ENTRY6 entry = ReadScheme(name, existing);
                        nextId = Math.Max(nextId, entry.SchemeID + 1);
                        if (scheme.SchemeID > 0 && entry.SchemeID == scheme.SchemeID)
                            existingName = name;
                    }
                }
                if (existingName == null)
                    scheme.SchemeID = nextId;
                else if (existingName != scheme.bsSchemeName)
                    key.DeleteSubKey(existingName);
                using (RegistryKey target = key.CreateSubKey(scheme.bsSchemeName))
                {
                    target.SetValue("Name", scheme.bsSchemeName);
                    target.SetValue("SchemeID", scheme.SchemeID, RegistryValueKind.DWord);
                    target.SetValue("FrontInStore", scheme.FrontInStore, RegistryValueKind.DWord);
                    target.SetValue("EnforceStoreWrite", scheme.EnforceStoreWrite, RegistryValueKind.DWord);
                }
                return scheme.SchemeID;
            }
        }

        public void CreateTables()
        {
            EnsureValues();
            Registry.LocalMachine.CreateSubKey(SchemesKey).Close();
        }

        /// <summary>The stand-in keeps no procedures: it checks that the tables are there.</summary>
        public void CreateStoredProcedures()
        {
            EnsureValues();
            OpenSchemes(false).Close();
        }

        private void EnsureValues()
        {
            if (_connectionString == null)
                throw new COMException("ReadValues has not been called.", unchecked((int)0x8000FFFF));
        }

        private static RegistryKey OpenSchemes(bool writable)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(SchemesKey, writable);
            if (key == null)
                throw new COMException("The HSM tables do not exist.", unchecked((int)0x80040E37));
            return key;
        }

        private static HSM_SCHEME_ENTRY6 ReadScheme(string name, RegistryKey key)
        {
            HSM_SCHEME_ENTRY6 entry = new HSM_SCHEME_ENTRY6();
            entry.bsSchemeName = (string)key.GetValue("Name", name);
            entry.SchemeID = (int)key.GetValue("SchemeID", 0);
            entry.FrontInStore = (int)key.GetValue("FrontInStore", 0);
            entry.EnforceStoreWrite = (int)key.GetValue("EnforceStoreWrite", 0);
            return entry;
        }
    }
}
