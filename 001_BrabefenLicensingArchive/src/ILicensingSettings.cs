using Brabefen.Licensing.LicenseServer;
using System;

namespace Brabefen.Licensing.Archive
{
	/// <summary>
	/// Provides the settings used by the licensing core services
	/// </summary>
	public interface ILicensingSettings
	{
		/// <summary>
		/// The product we'll check in this run.
		/// </summary>
		/// <see cref="ProductCode"/>
		Product Product { get; }

		/// <summary>
		/// The prefix of the licensing-key that apply to <see cref="Product"/>. If you don't know your prefix,
		/// then LicenseKeys.PREFIX_TRIAL_EXCHANGE and LicenseKeys.PREFIX_TRIAL_STORAGE are your only choice (at least
		/// until you make a "real" purchase).
		/// </summary>
		int ProductCode { get; }

		/// <summary>
		/// If true, LicenseManager will trace Debug-Messages to the Console. Helps a lot with finding bugs.
		/// </summary>
		bool EnableDebug { get; }

		/// <summary>
		/// The user-name of your account in LicenseServer. Use the admin-console on your personal
		/// licensing-site or just LicenseKeys.DEFAULT_USER if you want to use LicenseManager "anonymously".
		/// </summary>
		string LicenseUser { get; }

		/// <summary>
		/// The password for LicenseUser.
		/// </summary>
		string LicensePass { get; }

		/// <summary>
		/// The url of a LicenseServer. You may use your LICENSE_URL as defined in web.config or use
		/// LicenseKeys.ACTIVATE_URL_SWITCHER for real licenses (automatic redirect to a server appropriate
		/// for localization).
		/// </summary>
		string LicenseServer { get; }

		/// <summary>
		/// Gets the registry key where the license information will be stored.
		/// </summary>
		string LicenseRegKeyName { get; }

		/// <summary>
		/// Gets the registry value name of the key for the license information.
		/// </summary>
		string LicenseRegKeyValueName { get; }

		/// <summary>
		/// Gets the registry value name of the key for the old style license information.
		/// </summary>
		string LicenseRegKeyOldValueName { get; }

		/// <summary>
		/// Gets the registry value name of the key for the proxy configurations.
		/// </summary>
		string LicenseProxyRegValueName { get; }

		/// <summary>
		/// Indicates whether to use secure storage method
		/// </summary>
		bool SecureStorage { get; }


		/// <summary>
		/// Indicates whether the class should run periodic/cyclic checking for invalid license,
		/// by default true
		/// </summary>
		bool RunCyclicChecking { get; }

		/// <summary>
		/// If enabled, prevents setting and getting registry values in
		/// the HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node registry key.
		/// Otherwise, by default, registry writing and reading in the HKEY_LOCAL_MACHINE\SOFTWARE registry key 
		/// for 32-bit application running in a Windows x64 environment is redirected to the WOW6432Node 
		/// in HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node.
		/// </summary>
		bool RegistryReflectionDisabled { get; }

		/// <summary>
		/// Used when validating the maintenance to match versions accordingly
		/// </summary>
		System.Version ProductVersion { get; }

	}
}
