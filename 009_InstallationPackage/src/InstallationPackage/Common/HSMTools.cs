/*
 * Wraps the COM registration and administration objects of the storage service for the installer.
 * It lists, checks and creates media stores, looks up and creates schemes, restarts the Windows
 * service, probes remote servers and creates database objects. Each method creates its own COM
 * object, uses it for one sequence of calls and releases it in a finally block, so no COM
 * reference outlives a call. The creation methods build on the lookups: CreateNewStore calls
 * GetStoreID before and after registering, with RestartHSM in between, and CreateNewSchema calls
 * GetStoreID to tie the scheme to its store. Most failures are traced and turned into null, -1 or
 * false; only GetStores and StoreExists rethrow.
 */
namespace InstallationPackage.Common
{
    using PAMHSMLib;
    using PAMHSMTSVLib;
    using PAMSERVUTILLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.ServiceProcess;
    using System.Threading;
    using System.Windows.Forms;

    public class HSMTools
    {
        /// <summary>
        /// Caches the probe results of TryConnection per server name. Because it is static, every
        /// HSMTools instance in the process shares it. Only entries set to true short-circuit later
        /// calls.
        /// </summary>
        private static IDictionary<string, bool> hsmServersConnected = new Dictionary<string, bool>();

        /// <summary>
        /// Returns the root path registered for the named media store. If the registry call throws,
        /// it returns null and only traces the exception.
        /// </summary>
        public string GetStorePath(string storeName)
        {
            PamServReg pamServReg = null;
            try
            {
                pamServReg = new PamServRegClass();
                return pamServReg.MediaStoreSimpleReadEx(storeName).RootPath;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("GetStorePath >> " + exc.ToString());
                return null;
            }
            finally
            {
                // The release sits in finally so the COM reference is dropped on both the success
                // path and the exception path. The IsComObject check keeps ReleaseComObject from
                // being handed a managed object.
                if (pamServReg != null && Marshal.IsComObject(pamServReg))
                {
                    Marshal.ReleaseComObject(pamServReg);
                    pamServReg = null;
                }
            }
        }

        /// <summary>
        /// Lists the registered media store names with every entry named HSMCACHE removed. Unlike
        /// the lookup methods, it rethrows failures wrapped in a new exception.
        /// </summary>
        public List<string> GetStores()
        {
            PamServReg pamServReg = null;
            try
            {
                pamServReg = new PamServRegClass();
                // If the COM property is not an IEnumerable<string>, the cast yields null and the
                // List constructor throws; that exception reaches the wrapping catch below.
                List<string> list = new List<string>(pamServReg.ListOfMediaStores as IEnumerable<string>);
                // The loop walks backwards so RemoveAt does not shift entries that still need
                // checking. The comparison ignores case, so every case variant of HSMCACHE is
                // removed, not just the first.
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (string.Compare(list[i], "HSMCACHE", true) == 0)
                    {
                        list.RemoveAt(i);
                    }
                }
                return list;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("GetStores >> " + exc.ToString());
                throw new Exception("Failed to list stores.", exc);
            }
            finally
            {
                if (pamServReg != null && Marshal.IsComObject(pamServReg))
                {
                    Marshal.ReleaseComObject(pamServReg);
                    pamServReg = null;
                }
            }
        }

        /// <summary>
        /// Tests, ignoring case, whether the name is among the registered stores and stops at the
        /// first match. Failures are rethrown wrapped, so a false return means the list was read
        /// and held no match.
        /// </summary>
        public bool StoreExists(string storeName)
        {
            PamServReg pamServReg = null;
            try
            {
                pamServReg = new PamServRegClass();
                foreach (string str in pamServReg.ListOfMediaStores as IEnumerable<string>)
                {
                    if (string.Compare(str, storeName, true) == 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("StoreExists >> " + exc.ToString());
                throw new Exception("Failed to check the store existance.", exc);
            }
            finally
            {
                if (pamServReg != null && Marshal.IsComObject(pamServReg))
                {
                    Marshal.ReleaseComObject(pamServReg);
                    pamServReg = null;
                }
            }
        }

        /// <summary>
        /// Resolves a store name to its numeric ID through the admin object's store list, comparing
        /// names case-insensitively with the invariant culture. It returns -1 both when no store
        /// matches and when any call fails, so callers cannot tell the two cases apart.
        /// </summary>
        public int GetStoreID(string storeName)
        {
            PamHSMAdmin pamHSMAdmin = null;
            int storeID = -1;
            try
            {
                if (pamHSMAdmin == null)
                {
                    pamHSMAdmin = new PAMHSMLib.PamHSMAdminClass();
                }
                // Every method here that uses the admin object calls ReadValues first, before it
                // lists or changes anything.
                pamHSMAdmin.ReadValues();
                HSM_STORE_ENTRY[] list = pamHSMAdmin.ListStores() as HSM_STORE_ENTRY[];
                // A null list (a failed cast) and an empty array both leave storeID at -1.
                if ((list != null) && (list.Length > 0))
                {
                    for (int i = 0; i < list.Length; i++)
                    {
                        if (string.Compare(list[i].bsStoreName, storeName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            storeID = list[i].StoreID;
                            break;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("GetStoreID >> " + exc.ToString());
                storeID = -1;
            }
            finally
            {
                if (pamHSMAdmin != null && Marshal.IsComObject(pamHSMAdmin))
                {
                    Marshal.ReleaseComObject(pamHSMAdmin);
                    pamHSMAdmin = null;
                }
            }
            return storeID;
        }

        /// <summary>
        /// Returns the ID of the named store, creating the store first when GetStoreID finds none.
        /// Creation makes the root directory if it is missing, registers the store, restarts the
        /// service and then looks the ID up again. The result of RestartHSM is not checked, so the
        /// second lookup alone decides whether -1 comes back. An existing store is returned as it
        /// is, even if its root path differs from rootPath.
        /// </summary>
        public int CreateNewStore(string name, string rootPath)
        {
            PamServReg pamServReg = null;
            int storeID = -1;
            try
            {
                storeID = this.GetStoreID(name);
                if (storeID < 0)
                {
                    Trace.WriteLine($"CreateNewStore >> name: {name}; path: {rootPath}");
                    if (!Directory.Exists(rootPath))
                    {
                        Directory.CreateDirectory(rootPath);
                    }
                    pamServReg = new PamServRegClass();
                    // Every field of this uninitialised local struct is assigned before it is
                    // passed by ref, as C# definite assignment requires. The cache, read-only and
                    // wait fields are set to zero, and the network credentials are set to empty
                    // strings.
                    MediaStore_SimpleEx structure;
                    structure.CacheHigh = 0;
                    structure.CacheLow = 0;
                    structure.networkPass = string.Empty;
                    structure.networkUser = string.Empty;
                    structure.ReadOnly = 0;
                    structure.RootPath = rootPath;
                    structure.waitForArchiveFlag = 0;

                    pamServReg.MediaStoreSimpleCreateEx(name, ref structure);
                    RestartHSM();
                    storeID = this.GetStoreID(name);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine("CreateNewStore >> " + exc.ToString());
                return -1;
            }
            finally
            {
                if (pamServReg != null && Marshal.IsComObject(pamServReg))
                {
                    Marshal.ReleaseComObject(pamServReg);
                    pamServReg = null;
                }
            }
            return storeID;
        }

        /// <summary>
        /// Returns schemes, optionally limited to one store and one name. An empty storeName allows
        /// every store. An unknown storeName, or a null or empty store or scheme list, returns
        /// null. With no filter, it returns all remaining schemes, possibly as an empty array. With
        /// a filter, it returns a one-element array holding the first scheme whose name matches
        /// exactly and whose front store fits, or null if there is none.
        /// </summary>
        public HSM_SCHEME_ENTRY6[] GetSchemes(string storeName, string filter)
        {
            PamHSMAdmin pamHSMAdmin = null;
            try
            {
                if (pamHSMAdmin == null)
                {
                    pamHSMAdmin = new PAMHSMLib.PamHSMAdminClass();
                }
                pamHSMAdmin.ReadValues();
                HSM_SCHEME_ENTRY6[] list = pamHSMAdmin.ListSchemes6() as HSM_SCHEME_ENTRY6[];
                HSM_STORE_ENTRY[] stores = pamHSMAdmin.ListStores() as HSM_STORE_ENTRY[];
                // A StoreID of -1 marks that no store was chosen. The later steps filter by store
                // only when a match has replaced this placeholder.
                HSM_STORE_ENTRY entry = new HSM_STORE_ENTRY();
                entry.StoreID = -1;
                if (((stores == null) || (stores.Length == 0)) || ((list == null) || (list.Length == 0)))
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(storeName))
                {
                    // Store names match case-insensitively. The check after the comparison returns
                    // null once the last store has been compared without a match; a match at the
                    // last index breaks out first and never reaches that check. Example: with
                    // stores A and B, storeName "b" matches at j=1 and breaks, while "c" fails at
                    // j=1, where j equals Length-1, and returns null.
                    for (int j = 0; j < stores.Length; j++)
                    {
                        HSM_STORE_ENTRY store = stores[j];
                        if (string.Compare(store.bsStoreName, storeName, true) == 0)
                        {
                            entry = store;
                            break;
                        }
                        if ((entry.StoreID == -1) && (j == stores.Length - 1))
                        {
                            return null;
                        }
                    }
                }
                if (string.IsNullOrEmpty(filter))
                {
                    List<HSM_SCHEME_ENTRY6> storeSchemes = new List<HSM_SCHEME_ENTRY6>(list);
                    if (entry.StoreID != -1)
                    {
                        // Removes from the copy by index while walking backwards, so positions in
                        // storeSchemes stay aligned with list. A scheme stays only when its
                        // FrontInStore equals the chosen store ID.
                        for (int k = list.Length - 1; k >= 0; k--)
                        {
                            HSM_SCHEME_ENTRY6 scheme = list[k];
                            if (scheme.FrontInStore != entry.StoreID)
                            {
                                storeSchemes.RemoveAt(k);
                            }
                        }
                    }
                    return storeSchemes.ToArray();
                }
                foreach (HSM_SCHEME_ENTRY6 scheme in list)
                {
                    Trace.WriteLine("GetSchemes >> ListSchemes6 >> " + scheme.bsSchemeName);
                    // This name comparison is case-sensitive, unlike the store comparison above,
                    // so "Mail" does not match "mail".
                    if (string.Compare(scheme.bsSchemeName, filter) == 0)
                    {
                        // A name match that belongs to another store is skipped rather than
                        // returned, so the search goes on in case the same name exists in the
                        // chosen store.
                        if ((entry.StoreID != -1) && (scheme.FrontInStore != entry.StoreID))
                        {
                            continue;
                        }
                        return new HSM_SCHEME_ENTRY6[] { scheme };
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("GetSchemaNames >> " + exc.ToString());
                return null;
            }
            finally
            {
                if (pamHSMAdmin != null && Marshal.IsComObject(pamHSMAdmin))
                {
                    Marshal.ReleaseComObject(pamHSMAdmin);
                    pamHSMAdmin = null;
                }
            }
        }

        /// <summary>
        /// Store-independent variant. With no filter, it returns the whole scheme list as read,
        /// which is null if the cast fails. Otherwise it returns the first exact, case-sensitive
        /// name match in a one-element array, or null. With a filter, a null list makes foreach
        /// throw, and the catch turns that into null.
        /// </summary>
        public HSM_SCHEME_ENTRY6[] GetSchemes(string filter)
        {
            PamHSMAdmin pamHSMAdmin = null;
            try
            {
                if (pamHSMAdmin == null)
                {
                    pamHSMAdmin = new PAMHSMLib.PamHSMAdminClass();
                }
                pamHSMAdmin.ReadValues();
                HSM_SCHEME_ENTRY6[] list = pamHSMAdmin.ListSchemes6() as HSM_SCHEME_ENTRY6[];
                if (string.IsNullOrEmpty(filter))
                {
                    return list;
                }
                foreach (HSM_SCHEME_ENTRY6 scheme in list)
                {
                    Trace.WriteLine("GetSchemes >> ListSchemes6 >> " + scheme.bsSchemeName);
                    if (string.Compare(scheme.bsSchemeName, filter) == 0)
                    {
                        return new HSM_SCHEME_ENTRY6[] { scheme };
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("GetSchemaNames >> " + exc.ToString());
                return null;
            }
            finally
            {
                if (pamHSMAdmin != null && Marshal.IsComObject(pamHSMAdmin))
                {
                    Marshal.ReleaseComObject(pamHSMAdmin);
                    pamHSMAdmin = null;
                }
            }
        }

        /// <summary>
        /// Returns the ID of the scheme with the given name, creating it in the named store if no
        /// scheme has that name. The existence check ignores case and does not look at which store
        /// the existing scheme belongs to. It returns -1 when the store is unknown or any call
        /// throws; otherwise the ID comes from AddChangeScheme6.
        /// </summary>
        public int CreateNewSchema(string storeName, string schemaName)
        {
            int returnValue;
            PamHSMAdmin pamHSMAdmin = null;
            try
            {
                Trace.WriteLine($"CreateNewSchema >> store: {storeName}; schema: {schemaName}");
                returnValue = -1;
                int newSchemaID = -1;
                Trace.WriteLine("CreateNewSchema >> step 1");
                if (pamHSMAdmin == null)
                {
                    pamHSMAdmin = new PAMHSMLib.PamHSMAdminClass();
                }
                Trace.WriteLine("CreateNewSchema >> step 2");
                pamHSMAdmin.ReadValues();
                Trace.WriteLine("CreateNewSchema >> step 3");
                HSM_SCHEME_ENTRY6[] entryArray = pamHSMAdmin.ListSchemes6() as HSM_SCHEME_ENTRY6[];
                foreach (HSM_SCHEME_ENTRY6 scheme in entryArray)
                {
                    Trace.WriteLine("CreateNewSchema >> ListSchemes6 >> " + scheme.bsSchemeName);
                    if (string.Compare(scheme.bsSchemeName, schemaName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                    {
                        Trace.WriteLine("CreateNewSchema >> ListSchemes6 >> schema already exists, ID: " + scheme.SchemeID);
                        returnValue = scheme.SchemeID;
                        return returnValue;
                    }
                }
                Trace.WriteLine("CreateNewSchema >> step 4");
                int storeId = this.GetStoreID(storeName);
                if (storeId != -1)
                {
                    HSM_SCHEME_ENTRY6 structure = new HSM_SCHEME_ENTRY6();
                    structure.bsSchemeName = schemaName;
                    structure.FrontInStore = storeId;
                    // FrontInStore ties the new scheme to its store; it is the same field
                    // GetSchemes filters on. Apart from EnforceStoreWrite, every other field keeps
                    // its default value.
                    structure.EnforceStoreWrite = 1;
                    newSchemaID = pamHSMAdmin.AddChangeScheme6(ref structure);
                }
                Trace.WriteLine("CreateNewSchema >> step 6");
                returnValue = newSchemaID;
            }
            catch (Exception exc)
            {
                Trace.WriteLine("CreateNewSchema >> " + exc.ToString());
                return -1;
            }
            finally
            {
                if (pamHSMAdmin != null && Marshal.IsComObject(pamHSMAdmin))
                {
                    Marshal.ReleaseComObject(pamHSMAdmin);
                    pamHSMAdmin = null;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Stops the named service if it is running, then starts it and polls its status. Each wait
        /// polls every 500 ms for at most 120 rounds, about 60 seconds. A timeout while stopping
        /// still goes on to Start. Any exception is traced and returns false; otherwise the result
        /// is whether the status is Running after the start wait.
        /// </summary>
        public bool RestartHSM()
        {
            try
            {
                using (ServiceController hsmController = new ServiceController("PamHSMTSv"))
                {
                    if (hsmController != null)
                    {
                        int timeoutCounter = 0;
                        hsmController.Refresh();
                        if (hsmController.Status == ServiceControllerStatus.Running)
                        {
                            hsmController.Stop();
                            while ((hsmController.Status != ServiceControllerStatus.Stopped) && (timeoutCounter < 120))
                            {
                                timeoutCounter++;
                                Thread.Sleep(500);
                                // ServiceController caches Status, so each poll refreshes it;
                                // without the refresh the loop would keep seeing the old value
                                // until the counter ran out.
                                hsmController.Refresh();
                                Trace.WriteLine("HSM Service status = " + hsmController.Status);
                            }
                        }
                        hsmController.Refresh();
                        hsmController.Start();
                        timeoutCounter = 0;
                        while ((hsmController.Status != ServiceControllerStatus.Running) && (timeoutCounter < 120))
                        {
                            timeoutCounter++;
                            Thread.Sleep(500);
                            hsmController.Refresh();
                            Trace.WriteLine("HSM Service status = " + hsmController.Status);
                        }
                    }
                    // Success means the service reached Running within the wait.
                    return hsmController.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
                return false;
            }
        }

        /// <summary>
        /// Probes whether the service's COM class can be created on the given remote server. A
        /// cached success returns true at once. A failure is recorded as false but does not
        /// short-circuit, so the next call tries again.
        /// </summary>
        public bool TryConnection(string hsmServer)
        {
            bool result = false;
            if (hsmServersConnected.ContainsKey(hsmServer) && hsmServersConnected[hsmServer])
            {
                return true;
            }

            PamHSMTSvClass pamHSMTSvClass = null;
            try
            {
                var guid = typeof(PamHSMTSvClass).GUID;
                // The CLSID comes from the interop class, and throwOnError is true. A failure here
                // or in CreateInstance is caught below and recorded as false for this server.
                Type t = Type.GetTypeFromCLSID(guid, hsmServer, true);
                var comObject = Activator.CreateInstance(t);
                pamHSMTSvClass = (PamHSMTSvClass)Marshal.CreateWrapperOfType(comObject, typeof(PamHSMTSvClass));
                hsmServersConnected[hsmServer] = true;
                result = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Could not connect to HSM server " + hsmServer + " ,error: " + ex);
                hsmServersConnected[hsmServer] = false;
                result = false;
            }
            finally
            {
                if (pamHSMTSvClass != null)
                {
                    // Loops until the reference count reaches zero, so every reference held on the
                    // wrapper is released, not just one.
                    while (Marshal.ReleaseComObject(pamHSMTSvClass) != 0) { }
                    pamHSMTSvClass = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Runs ReadValues, CreateTables and CreateStoredProcedures in that order on one admin
        /// object. If an earlier step throws, the later steps are skipped. Failures are only
        /// traced, so callers get no signal that the objects were not created.
        /// </summary>
        public void EnsureDatabaseObjects()
        {
            PAMHSMLib.IPamHSMAdmin pamHSMAdmin = null;
            try
            {
                if (pamHSMAdmin == null)
                {
                    pamHSMAdmin = new PAMHSMLib.PamHSMAdminClass();
                }
                pamHSMAdmin.ReadValues();
                pamHSMAdmin.CreateTables();
                pamHSMAdmin.CreateStoredProcedures();
            }
            catch (Exception exc)
            {
                Trace.WriteLine("EnsureDatabaseObjects >> " + exc.ToString());
            }
            finally
            {
                if (pamHSMAdmin != null && Marshal.IsComObject(pamHSMAdmin))
                {
                    Marshal.ReleaseComObject(pamHSMAdmin);
                    pamHSMAdmin = null;
                }
            }
        }
    }
}
