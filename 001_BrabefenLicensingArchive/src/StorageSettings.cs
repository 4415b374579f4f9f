using System;

namespace Brabefen.Licensing.Archive
{
	/// <summary>
	/// Represents the settings used for storage configuration
	/// </summary>
	public class StorageSettings
	{
		//________________________________ 64 bit registry view in Windows 7________________________________
		private const string _EXLICENSE_KEYx32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brabefen\exchangePAM\License";
		/// <summary>
		/// Used when the process is 64-bit, because the key is addressed directly under the
		/// Wow6432Node branch.
		/// </summary>
		private const string _EXLICENSE_KEYx64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Brabefen\exchangePAM\License";
		private const string _FSALICENSE_KEYx32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brabefen\fsaPAM\License";
		private const string _FSALICENSE_KEYx64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Brabefen\fsaPAM\License";

		/// <summary>
		/// Same path as the 32-bit FSA key; it is paired with RegistryReflectionDisabled so the
		/// 64-bit registry view is used.
		/// </summary>
		private const string _FSALICENSE_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Brabefen\fsaPAM\License";
		/// <summary>
		/// Only the FSA settings store a used-data cache; the Exchange settings leave this null.
		/// </summary>
		private const string _USED_DATA_CACHE_VAL = "UDataCache";
		/// <summary>
		/// Current license value; LicenseKey holds the old style license that is read for
		/// conversion.
		/// </summary>
		private const string _LICENSE_VAL = "LicenseKey2";
		private const string _LICENSE_VAL_OLD = "LicenseKey";
		private const string _LICENSE_PROXY_VAL = "ProxySettings";

		private const bool _SECURE_STORED_DATA = true;

		/// <summary>
		/// The registry key name where the licensing data should be stored
		/// </summary>
		public string LicenseRegKeyName
		{
			get;
			private set;
		}

		/// <summary>
		/// The registry value name 
		/// </summary>
		public string LicenseRegKeyValueName
		{
			get;
			private set;
		}

		/// <summary>
		/// The registry key name for old style licensing used for conversion/migration
		/// </summary>
		public string LicenseRegKeyOldValueName
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The registry value name for proxy configurations used for licensing purposes
		/// </summary>
		public string LicenseProxyRegValueName 
		{
			get;
			private set;
		}

		/// <summary>
		/// Indicates whether the stored license data should be encrypted or not
		/// </summary>
		public bool UseSecureDataStorage
		{
			get;
			private set;
		}
		
		/// <summary>
		/// The used data registry key inside the main license key
		/// </summary>
		public string UsedDataCacheRegValName
		{
			get;
			private set;
		}

		/// <summary>
		/// Indicates whether setting and getting values redirects to the WOW6432Node or not
		/// By default, registry writing and reading in the HKEY_LOCAL_MACHINE\SOFTWARE registry key 
		/// for 32-bit application running in a Windows x64 environment is redirected to the WOW6432Node 
		/// in HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node.
		/// </summary>
		public bool RegistryReflectionDisabled
		{
			get;
			private set;
		}

		/// <summary>
		/// A sample set of storage settings for exchange with default license keys
		/// </summary>
		public static StorageSettings Exchange
		{
			get
			{
				var settings = new StorageSettings();
				// IntPtr.Size is 8 only in a 64-bit process, so the key path depends on the
				// bitness of the running process, not of the operating system.
				settings.LicenseRegKeyName = (IntPtr.Size == 8) ? _EXLICENSE_KEYx64 : _EXLICENSE_KEYx32;
				settings.LicenseRegKeyValueName = _LICENSE_VAL;
				settings.LicenseRegKeyOldValueName = _LICENSE_VAL_OLD;
				settings.LicenseProxyRegValueName = _LICENSE_PROXY_VAL;
				settings.UseSecureDataStorage = _SECURE_STORED_DATA;
				settings.UsedDataCacheRegValName = null;
				settings.RegistryReflectionDisabled = false;
				return settings;
			}
		}

		/// <summary>
		/// A sample set of storage settings for FSA with default license keys
		/// </summary>
		public static StorageSettings File
		{
			get
			{
				var settings = new StorageSettings();
				settings.LicenseRegKeyName = (IntPtr.Size == 8) ? _FSALICENSE_KEYx64 : _FSALICENSE_KEYx32;
				settings.LicenseRegKeyValueName = _LICENSE_VAL;
				settings.LicenseRegKeyOldValueName = _LICENSE_VAL_OLD;
				settings.LicenseProxyRegValueName = _LICENSE_PROXY_VAL;
				settings.UseSecureDataStorage = _SECURE_STORED_DATA;
				// Unlike Exchange, FSA keeps a used-data cache value beside the license key.
				settings.UsedDataCacheRegValName = _USED_DATA_CACHE_VAL;
				settings.RegistryReflectionDisabled = false;
				return settings;
			}
		}
		
		/// <summary>
		/// A sample set of storage settings for FSA with default license keys
		/// The key is always stored in 64-bit registry
		/// </summary>
		public static StorageSettings File64Bit
		{
			get
			{
				var settings = new StorageSettings();
				settings.LicenseRegKeyName = _FSALICENSE_KEY;
				settings.LicenseRegKeyValueName = _LICENSE_VAL;
				settings.LicenseRegKeyOldValueName = _LICENSE_VAL_OLD;
				settings.LicenseProxyRegValueName = _LICENSE_PROXY_VAL;
				settings.UseSecureDataStorage = _SECURE_STORED_DATA;
				settings.UsedDataCacheRegValName = _USED_DATA_CACHE_VAL;
				// The only preset that disables registry reflection; it pairs with the
				// unredirected key path above.
				settings.RegistryReflectionDisabled = true;
				return settings;
			}
		}
		
		/// <summary>
		/// Private, so instances come only from the Exchange, File and File64Bit presets.
		/// </summary>
		private StorageSettings()
		{
		}
	}
}  
