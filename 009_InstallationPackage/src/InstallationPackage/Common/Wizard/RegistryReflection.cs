/*
 * Opens, creates and copies registry keys in a chosen 32-bit or 64-bit view by calling advapi32
 * directly on the raw handles behind managed RegistryKey objects. _getRegistryKeyHandle pulls the
 * native handle out of a RegistryKey by reflection. The native functions work on that handle.
 * _pointerToRegistryKey then wraps any native handle they return back into a RegistryKey through
 * non-public constructors. _createSubKey depends on _openSubKey to hand back the usable key, while
 * GetRegistry and ReadRegistryKeyValue stay on the managed API and try several views in turn.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using Microsoft.Win32;

namespace InstallationPackage.Common.Wizard
{
	/// <summary>
	/// Holds no instance state; every member is static, and the only shared data are the path
	/// strings below.
	/// </summary>
	public class RegistryReflection
	{
		#region Import from advapi32.dll
		/// <summary>
		/// Returns 0 on success and gives the opened key back as an int handle; _openSubKey passes
		/// the access mask with a view flag ORed in through samDesired.
		/// </summary>
		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public static extern int RegOpenKeyEx(IntPtr hKey, string subKey, int ulOptions, int samDesired, out int phkResult);


        /// <summary>
        /// The disposition tells whether the key was new or already existed. _createSubKey ignores
        /// both it and the return code and judges success only by the handle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
		private static extern int RegCreateKeyEx(
		int hKey,
		string lpSubKey,
		int Reserved,
		string lpClass,
        RegOption dwOptions,
		RegSAM samDesired,
		SECURITY_ATTRIBUTES lpSecurityAttributes,
		out int phkResult,
		out RegResult lpdwDisposition);

        // Copy registry key from source parent to destination parent handle.

		[DllImport("advapi32.dll", CharSet = CharSet.Auto)]
		public static extern int RegCopyTree(int hKeySrc, string lpSubKey, int hKeyDest);


        #region enums and structs

        /// <summary>
        /// A class rather than a struct, so the marshaller passes it as a pointer to the sequential
        /// fields. _createSubKey sends a fresh instance: zero length, null descriptor and no
        /// inheritance.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            public uint nLength;
            public IntPtr lpSecurityDescriptor;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bInheritHandle;
        }

        /// <summary>
        /// Values for the dwOptions argument of RegCreateKeyEx; only NonVolatile is used here, so
        /// created keys persist across restarts.
        /// </summary>
        [Flags]
        private enum RegOption
        {
            NonVolatile = 0,
            Volatile = 1,
            CreateLink = 2,
            BackupRestore = 4,
            OpenLink = 8,
        }

        /// <summary>
        /// Access-mask bits. The WOW64 bits select the registry view rather than granting rights,
        /// and Read and Execute share the same composite value.
        /// </summary>
        [Flags]
        private enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f,
        }

        /// <summary>
        /// Disposition codes that RegCreateKeyEx writes back.
        /// </summary>
        private enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        /// <summary>
        /// Public view flags that callers pass to _openSubKey, where they are ORed into the access
        /// mask; None leaves the view to the process's default.
        /// </summary>
        public enum RegWow64Options
        {
            None = 0,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200,
        }

        /// <summary>
        /// Lets _openSubKey choose between the read and write composite masks with one int cast,
        /// based on its writable flag.
        /// </summary>
        public enum RegistryRights
        {
            /*  QueryValue | EnumerateSubKeys | Notify          KEY_READ                131097  */ ReadKey = (int)RegSAM.Read,          // (131097)
            /*  SetValue |CreateSubKey|EnumerateSubKeys|Notify KEY_WRITE               131078  */ WriteKey = (int)RegSAM.Write,
        }

        #endregion Wow64 enums

		#endregion

        #region ############################### Get KeyPath ################################

        /// <summary>
        /// Base registry paths for each product area, each given under two different roots below
        /// SOFTWARE. They are public static fields and not readonly, so any code can reassign them.
        /// </summary>
        public static string PAM4filesRegistryBase = "SOFTWARE\\Galmetor & Zenvano\\fsaPAM";
        public static string SYBEMEX4filesRegistryBase = "SOFTWARE\\Brabefen\\fsaPAM";

        public static string PAM4exchangeRegistryDatabase   = "SOFTWARE\\Galmetor & Zenvano\\exchangePAM\\Database";
        public static string BrabefenExchangeRegistryDatabase   = "SOFTWARE\\Brabefen\\exchangePAM\\Database";

        public static string PAM4exchangeRegistryBase       = "SOFTWARE\\Galmetor & Zenvano\\exchangePAM";
        public static string BrabefenExchangeRegistryBase       = "SOFTWARE\\Brabefen\\exchangePAM";

        public static string PAM4exchangeRegistryHSM        = "SOFTWARE\\Galmetor & Zenvano\\exchangePAM\\OfflineStorage";
        public static string BrabefenExchangeRegistryHSM        = "SOFTWARE\\Brabefen\\exchangePAM\\OfflineStorage";


        public static string PAMHSMRegistryBase             = "SOFTWARE\\Galmetor & Zenvano\\PAM-HSM";
        public static string BrabefenHSMRegistryBase             = "SOFTWARE\\Brabefen\\PAM-HSM";

        #endregion

		/// <summary>
		/// Returns null when the parent is null, its handle is zero or the key cannot be created.
		/// The key is created with the 64-bit view flag.
		/// </summary>
		public static RegistryKey _createSubKey(RegistryKey parentKey, string subKeyName)
		{
			if (parentKey == null) {
				return null;
			}

			// The handle is only borrowed from parentKey's SafeHandle, so parentKey must stay open
			// until the native call has returned.
			IntPtr hKey = _getRegistryKeyHandle(parentKey);
			if (hKey == IntPtr.Zero) {
				return null;
			}

			// Starts at zero so that the check after the call can tell whether a handle came back.
			int subKeyHandle = 0;
			RegResult hResult = RegResult.CreatedNewKey; //REG_CREATED_NEW_KEY         
			SECURITY_ATTRIBUTES sec_Attrib = new SECURITY_ATTRIBUTES();
			// samDesired carries only the 64-bit view bit, with no access bits, because the handle
			// is closed again at once and _openSubKey opens the key with real rights.
			RegCreateKeyEx((int)hKey, subKeyName, 0, null, RegOption.NonVolatile, RegSAM.WOW64_64Key, sec_Attrib, out subKeyHandle, out hResult);

			RegistryKey subKey = null;
			if (subKeyHandle != 0) {
				// When RegCreateKeyEx hands back a handle, the key is reopened writable in the
				// 64-bit view through _openSubKey; the created handle is wrapped owning it, so
				// disposing the wrapper closes it. No handle means failure, and null is returned.
				using (_pointerToRegistryKey((IntPtr)subKeyHandle, false, true)) {
					subKey = _openSubKey(parentKey, subKeyName, true, RegWow64Options.KEY_WOW64_64KEY);
				}
			}

			return subKey;
		}
		/// <summary>
		/// Copies every value and subkey of the source key into the destination key. Returns false
		/// when either handle is zero, and true only when RegCopyTree reports 0.
		/// </summary>
		public static bool CopyRegistry(RegistryKey parentKeySource, RegistryKey parentKeyDestination)
		{
			IntPtr parentHkeySource = _getRegistryKeyHandle(parentKeySource);
			if (parentHkeySource == IntPtr.Zero) {
				return false;
			}

			IntPtr parentHkeyDestination = _getRegistryKeyHandle(parentKeyDestination);
			if (parentHkeyDestination == IntPtr.Zero) {
				return false;
			}
			// A null subkey name makes RegCopyTree copy the contents of the source key itself
			// rather than one of its children.
			return RegCopyTree((int)parentHkeySource, null, (int)parentHkeyDestination) == 0;
		}
		/// <summary>
		/// Opens subKeyName relative to parentKey with the read or write mask plus the view flag.
		/// For example, writable true with KEY_WOW64_64KEY asks for 0x00020006 | 0x0100 =
		/// 0x00020106.
		/// </summary>
		public static RegistryKey _openSubKey(RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options)
		{
			if (parentKey == null) {
				return null;
			}

			IntPtr hKey = _getRegistryKeyHandle(parentKey);
			if (hKey == IntPtr.Zero) {
				return null;
			}
			/*
				KEY_READ		//((STANDARD_RIGHTS_READ KEY_QUERY_VALUE KEY_ENUMERATE_SUB_KEYS KEY_NOTIFY) & (~SYNCHRONIZE))

				KEY_READ		// STANDARD_RIGHTS_READ| KEY_QUERY_VALUE| KEY_ENUMERATE_SUB_KEYS| KEY_NOTIFY & (~SYNCHRONIZE)	
				KEY_WRITE		// STANDARD_RIGHTS_WRITE| KEY_SET_VALUE| KEY_CREATE_SUB_KEY & (~SYNCHRONIZE)	
				KEY_EXECUTE		// KEY_READ& (~SYNCHRONIZE)	
				KEY_ALL_ACCESS	// STANDARD_RIGHTS_ALL| KEY_QUERY_VALUE| KEY_SET_VALUE| KEY_CREATE_SUB_KEY| KEY_ENUMERATE_SUB_KEYS| KEY_NOTIFY| KEY_CREATE_LINK &(~SYNCHRONIZE)
			*/
			int rights = (int)RegistryRights.ReadKey;
			// The write mask replaces the read mask rather than adding to it.
			if (writable) {
				rights = (int)RegistryRights.WriteKey;
			}

			int subKeyHandle;
			if (RegOpenKeyEx(hKey, subKeyName, 0, rights | (int)options, out subKeyHandle) == 0) {
				// The wrapper is built with ownsHandle true, so disposing it closes the native
				// handle.
				return _pointerToRegistryKey((IntPtr)subKeyHandle, writable, true);
			}
			return null;
		}

		/// <summary>
		/// Reads RegistryKey's non-public instance field "hkey" as a SafeHandle. If the runtime's
		/// RegistryKey has no such field, handleFieldInfo is null and the next line throws.
		/// DangerousGetHandle adds no reference, so the pointer stays valid only while the key is
		/// open.
		/// </summary>
		private static IntPtr _getRegistryKeyHandle(RegistryKey registryKey)
		{
			Type objType = typeof(RegistryKey);

			FieldInfo handleFieldInfo = objType.GetField("hkey", BindingFlags.Instance | BindingFlags.NonPublic);
			System.Runtime.InteropServices.SafeHandle safeHandle = (System.Runtime.InteropServices.SafeHandle)handleFieldInfo.GetValue(registryKey);
			return safeHandle.DangerousGetHandle();
		}

		/// <summary>
		/// Finds SafeRegistryHandle in the assembly that holds SafeHandleZeroOrMinusOneIsInvalid
		/// and builds it from the raw handle. Its ownsHandle decides whether disposing the result
		/// closes the native key. That handle then goes to RegistryKey's non-public
		/// (SafeRegistryHandle, bool) constructor. Any reflection failure is traced and gives null.
		/// </summary>
		private static RegistryKey _pointerToRegistryKey(IntPtr hKey, bool writable, bool ownsHandle)
		{
			try {
				BindingFlags privateConstructors = BindingFlags.Instance | BindingFlags.NonPublic;
				Type safeRegistryHandleType = typeof(Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid).Assembly.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
				Type[] argTypes = new Type[] { typeof(IntPtr), typeof(bool) };
				ConstructorInfo safeRegistryHandleConstructor = safeRegistryHandleType.GetConstructor(privateConstructors, null, argTypes, null);
				object safeHandle1 = safeRegistryHandleConstructor.Invoke(new object[] { hKey, ownsHandle });

				Type objType = typeof(RegistryKey);
				Type[] argTypes2 = new Type[] { safeRegistryHandleType, typeof(bool) };
				ConstructorInfo registryKeyConstructor = objType.GetConstructor(privateConstructors, null, argTypes2, null);
				return (RegistryKey)registryKeyConstructor.Invoke(new object[] { safeHandle1, writable });
			}
			catch (Exception ex) {
				Trace.WriteLine(ex);
			}
			return null;
		}

		/// <summary>
		/// Searches the hive, first in the 64-bit view and then in the 32-bit view, opening the key
		/// writable as asked. Returns null when an exception is traced.
		/// </summary>
		public static RegistryKey GetRegistry(RegistryHive hive, string registryKeyName, bool writable) //RegSAM accessRights
		{
			try {
				// The 64-bit view is tried first, so a key present in both views comes from the
				// 64-bit one.
				RegistryKey key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(registryKeyName, writable);
				if(key == null)
					key = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32).OpenSubKey(registryKeyName, writable);
				if(key == null)
					key = _createSubKey(key, registryKeyName);

				return key;
			}
			catch (Exception ex) {
				Trace.WriteLine(string.Format("RegistryReflection.SetRegistry >> {0}", ex));
			}
			return null;
		}
		/// <summary>
		/// Tries the 32-bit view, then the 64-bit view, then the default view, always asking for
		/// write access, and returns the first key found or null.
		/// </summary>
		public static RegistryKey ReadRegistryKeyValue(RegistryHive hive, string RegistryBase)
		{
			// This first lookup sits outside the try, so its exceptions (for example a security
			// exception when write access is refused) reach the caller. Exceptions from the later
			// lookups are only traced.
			RegistryKey rk = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32).OpenSubKey(RegistryBase, true);

			try {
				if (rk == null) {
                    rk = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(RegistryBase, true);
					if (rk == null) {
                        rk = RegistryKey.OpenBaseKey(hive, RegistryView.Default).OpenSubKey(RegistryBase, true);
					}				
				}
			}
			catch (Exception ex) {
                Trace.WriteLine(ex);
            }
			return rk;
		}
        /// <summary>
        /// Looks only in the 64-bit view, opens writable, and returns null when the key is missing.
        /// </summary>
        public static RegistryKey ReadRegistryKeyValue64(RegistryHive hive, string RegistryBase)
        {
            return RegistryKey.OpenBaseKey(hive, RegistryView.Registry64).OpenSubKey(RegistryBase, true);
        }
	}
}
