// Stand-in for PAMSERVUTILLib (the interop library of the product's server registry utility, a
// COM server): PamServReg reads, lists and creates the HSM media stores. As the real one, it keeps
// them in the registry: HKLM\SOFTWARE\Brabefen\PAM-HSM\MediaStores\<name>, one key per store.
namespace PAMSERVUTILLib
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    [StructLayout(LayoutKind.Sequential)]
    public struct MediaStore_SimpleEx
    {
        [MarshalAs(UnmanagedType.BStr)]
        public string RootPath;
        public int CacheHigh;
        public int CacheLow;
        [MarshalAs(UnmanagedType.BStr)]
        public string networkUser;
        [MarshalAs(UnmanagedType.BStr)]
        public string networkPass;
        public int ReadOnly;
        public int waitForArchiveFlag;
    }

    public interface IPamServReg
    {
        /// <summary>The names of all media stores (a string array).</summary>
        object ListOfMediaStores { get; }

        MediaStore_SimpleEx MediaStoreSimpleReadEx(string storeName);

        void MediaStoreSimpleCreateEx(string storeName, ref MediaStore_SimpleEx store);
    }

    public interface PamServReg : IPamServReg
    {
    }

    public class PamServRegClass : PamServReg
    {
        internal const string StoresKey = @"SOFTWARE\Brabefen\PAM-HSM\MediaStores";

        public object ListOfMediaStores
        {
            get
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StoresKey))
                {
                    return key == null ? new string[0] : key.GetSubKeyNames();
                }
            }
        }

        public MediaStore_SimpleEx MediaStoreSimpleReadEx(string storeName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(StoresKey + "\\" + storeName))
            {
                if (key == null)
                    throw new COMException("The media store '" + storeName + "' does not exist.", unchecked((int)0x80070002));
                MediaStore_SimpleEx store;
                store.RootPath = (string)key.GetValue("RootPath", string.Empty);
                store.CacheHigh = (int)key.GetValue("CacheHigh", 0);
                store.CacheLow = (int)key.GetValue("CacheLow", 0);
                store.networkUser = (string)key.GetValue("NetworkUser", string.Empty);
                store.networkPass = (string)key.GetValue("NetworkPass", string.Empty);
                store.ReadOnly = (int)key.GetValue("ReadOnly", 0);
                store.waitForArchiveFlag = (int)key.GetValue("WaitForArchive", 0);
                return store;
            }
        }

        /// <summary>Creates the store with the next free store ID.</summary>
        public void MediaStoreSimpleCreateEx(string storeName, ref MediaStore_SimpleEx store)
        {
            if (string.IsNullOrEmpty(storeName) || storeName.IndexOf('\\') >= 0)
                throw new COMException("Invalid media store name.", unchecked((int)0x80070057));
            using (RegistryKey stores = Registry.LocalMachine.CreateSubKey(StoresKey))
            {
                if (Array.Exists(stores.GetSubKeyNames(), n => string.Compare(n, storeName, true) == 0))
                    throw new COMException("The media store '" + storeName + "' already exists.", unchecked((int)0x800700B7));
                int storeId = 1;
                foreach (string name in stores.GetSubKeyNames())
                {
                    using (RegistryKey existing = stores.OpenSubKey(name))
                    {
                        storeId = Math.Max(storeId, (int)existing.GetValue("StoreID", 0) + 1);
                    }
                }
                using (RegistryKey key = stores.CreateSubKey(storeName))
                {
                    key.SetValue("StoreID", storeId, RegistryValueKind.DWord);
                    key.SetValue("RootPath", store.RootPath ?? string.Empty);
                    key.SetValue("CacheHigh", store.CacheHigh, RegistryValueKind.DWord);
                    key.SetValue("CacheLow", store.CacheLow, RegistryValueKind.DWord);
                    key.SetValue("NetworkUser", store.networkUser ?? string.Empty);
                    key.SetValue("NetworkPass", store.networkPass ?? string.Empty);
                    key.SetValue("ReadOnly", store.ReadOnly, RegistryValueKind.DWord);
                    key.SetValue("WaitForArchive", store.waitForArchiveFlag, RegistryValueKind.DWord);
                }
            }
        }
    }
}
