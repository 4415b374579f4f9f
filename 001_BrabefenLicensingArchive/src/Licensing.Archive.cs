#region

using Brabefen.Licensing.Archive;
using Brabefen.Licensing.Archive.File;

using System;

#endregion

namespace Brabefen.Licensing.Archive
{
	#region SetupLicenseManager

	/// <summary>
	/// Implements the ILicensingCoreServices used for licensing during runtime of the Setup.
	/// </summary>
	public class SetupLicenseManager : ILicensingCoreServices, ILicensingSettings, GUI.ILicensingDialogServiceProvider
	{
		//Constants
		private readonly Int32 _licenseKeyPrefix;
		private readonly string _licenseUser;
		private readonly string _licenseUserPass;
		private readonly string _licenseServerUrl;
		private readonly Boolean _enableDebug;
		private readonly string _offlineActivationUrl;
		private readonly string _dataUnitName;
		private readonly GUI.DialogStyle _style;
		private readonly Version _setupVersion;
		private readonly LicenseManager _licMan;
		private ILicensingConverter _oldStyleLicenseConverter;
		private StorageSettings _storageSettings;

		/// <summary>
		/// Constructor of the SetupLicenseManager class.
		/// </summary>
		/// <param name="licenseKeyPrefix">The license key prefix of the product. If you don't have one yet,
		/// then you've no choice but to use LicenseKeys.PREFIX_TRIAL</param>
		/// <param name="licenseUser">The user name of the LicenseServer account. For "trial" licensing
		/// it's sufficient to use LicenseKeys.DEFAULT_USER</param>
		/// <param name="licenseUserPass">The password for licenseUser using LicenseServer</param>
		/// <param name="licenseServerUrl">The Url of the LicenseServer. Unless you run your own LicenseServer
		/// use the static field LicenseKeys.ACTIVATE_URL_SWITCHER</param>
		/// <param name="enableDebug">If TRUE, the classes of this assembly will print debug messages to the
		/// Console. Use it to trace bugs.
		/// If you use this LicenseManager client-side (WinForms or commandline application), then you better
		/// remove it before release.</param>
		/// <param name="offlineActivationUrl">The URL used for offline license activation</param>
		public SetupLicenseManager(Int32 licenseKeyPrefix, String licenseUser, String licenseUserPass, String licenseServerUrl, Boolean enableDebug, String setupVersion, String offlineActivationUrl, GUI.DialogStyle style, StorageSettings storageSettings, string dataUnitName)
		{
			_licenseKeyPrefix = licenseKeyPrefix;
			_licenseUser = licenseUser;
			_licenseUserPass = licenseUserPass;
			_licenseServerUrl = licenseServerUrl;
			_enableDebug = enableDebug;
			_offlineActivationUrl = offlineActivationUrl;
			_dataUnitName = dataUnitName;
			_style = style;
			// Throws for a null or malformed string such as "1.2.x", so a bad version aborts
			// construction before the logger or license manager is set up.
			_setupVersion = new Version(setupVersion);

			_storageSettings = storageSettings;

			// Trace will be sent to the console window.
			Logging.Logger.SetStrategy(new Logging.TraceLog(Logging.LogTypes.Error),
				EnableDebug ? (Logging.ILogMethods)new Logging.TraceLog(Logging.LogTypes.Communication) : new Logging.EmptyLog(),
				EnableDebug ? (Logging.ILogMethods)new Logging.TraceLog(Logging.LogTypes.Message) : new Logging.EmptyLog());

			// Created last because LicenseManager receives this instance as its settings provider;
			// every field it may read through ILicensingSettings must already be assigned.
			_licMan = new LicenseManager(this);
		}

		/// <summary>
		/// Checks whether the license for the configured version of the setup is valid or not.
		/// </summary>
		/// <param name="runWizard">The License Configuration Wizard is launched, if the license could not be checked and runWizard is set to true.</param>
		/// <param name="parentWindowHandle">Used to set the parent window of the license wizard</param>
		/// <param name="maintenanceExpiration">Returns the maintenance expiration that was retrieved during the check operation</param>
		/// <returns>True if the license is valid for the configured version, otherwise false.</returns>
		public bool CheckLicenseForSetup(bool runWizard, nint parentWindowHandle, out DateTime maintenanceExpiration)
		{
			// Discarded; this overload only exposes the maintenance expiration.
			string message;
			return CheckLicenseForSetup(runWizard, parentWindowHandle, out maintenanceExpiration, out message);
		}

		/// <summary>
		/// Checks whether the license for the configured version of the setup is valid or not.
		/// </summary>
		/// <param name="runWizard">The License Configuration Wizard is launched, if the license could not be checked and runWizard is set to true.</param>
		/// <param name="parentWindowHandle">Used to set the parent window of the license wizard</param>
		/// <param name="maintenanceExpiration">Returns the maintenance expiration that was retrieved during the check operation</param>
		/// <returns>True if the license is valid for the configured version, otherwise false.</returns>
		public bool CheckLicenseForSetup(bool runWizard, nint parentWindowHandle, out DateTime maintenanceExpiration, out string message)
		{
			try
			{
				// The first read uses whatever license data is already stored, so a valid stored
				// license returns without contacting the license server.
				LicenseInfomation info = _licMan.GetLicenseInformation();
				maintenanceExpiration = info.MaintenanceExpirationDate;
				message = info.StatusText;

				if (info.IsValid)
				{
					return true;
				}

				// Only reached when the stored license is not valid. The forced refresh happens
				// before the wizard is offered, so a license renewed on the server passes without
				// user interaction.
				_licMan.Refresh(true);
				info = _licMan.GetLicenseInformation();
				// message is not reassigned here, so after a refresh it still carries the status
				// text of the first read.
				maintenanceExpiration = info.MaintenanceExpirationDate;

				if (info.IsValid)
				{
					return true;
				}

				if (!runWizard)
				{
					return false;
				}

				// The wizard is seeded with the key from the refreshed information, so the user
				// starts from the currently stored key.
				var configurator = GUI.DialogProvider.CreateLicenseWizardDialog(this, info.Key);
				// A zero handle opens the wizard without an owner; otherwise the raw handle is
				// wrapped so Windows Forms can use it as the owner window.
				var res = parentWindowHandle == IntPtr.Zero ? configurator.ShowDialog() : configurator.ShowDialog(new WindowWrapper(parentWindowHandle));
				if (res != System.Windows.Forms.DialogResult.OK)
				{
					return false;
				}

				// Success here means only that the user closed the wizard with OK; the license is
				// not read again after the wizard.
				return true;
			}
			catch (Exception ex)
			{
				// Any failure, including one from the wizard, is logged and reported as an invalid
				// license instead of escaping into the setup.
				Logging.Logger.Error.Write("Failed to check the setup version.", ex);
				// DateTime.MinValue marks that no maintenance date could be read.
				maintenanceExpiration = DateTime.MinValue;
				message = "Unexpected error occurred while checking the license.";
				return false;
			}
		}

		/// <summary>
		/// Displays the LicenseWizard
		/// </summary>
		public void LicenseWizardProvider(nint parentWindowHandle)
		{
			try
			{
				// Errors here are logged and swallowed, so the caller gets no indication that the
				// wizard failed to open.
				LicenseInfomation info = _licMan.GetLicenseInformation();

				var configurator = GUI.DialogProvider.CreateLicenseWizardDialog(this, info.Key);
				if (parentWindowHandle == IntPtr.Zero)
					configurator.ShowDialog();
				else
					configurator.ShowDialog(new WindowWrapper(parentWindowHandle));
			}
			catch (Exception ex)
			{
				Logging.Logger.Error.Write("Failed to check the setup version.", ex);
			}
		}

		/// <summary>
		/// Implements the ILicensingCoreServices.LicenseSettings property.
		/// Used mainly for dialogs when displaying production license options.
		/// </summary>
		public ILicensingSettings LicenseSettings
		{
			// This class serves as its own settings object, so the values passed to the
			// constructor are what LicenseManager sees.
			get { return this; }
		}

		/// <summary>
		/// Implements the ILicensingCoreServices.OldStyleLicensingConverter property.
		/// </summary>
		public ILicensingConverter OldStyleLicensingConverter
		{
			// Created on first access and then reused; the registry key and old value name come
			// from the StorageSettings given at construction.
			get { return _oldStyleLicenseConverter ??= new FileLicenseConverter(LicenseSettings.LicenseRegKeyName, LicenseSettings.LicenseRegKeyOldValueName); }
		}

		/// <summary>
		/// Empty on purpose for the setup; license state is refreshed explicitly in
		/// CheckLicenseForSetup.
		/// </summary>
		public void Refresh()
		{
			// nothing to refresh
		}

		/// <summary>
		/// Always 0 during setup, whatever forceReload is.
		/// </summary>
		public int CalculateUsedData(bool forceReload)
		{
			return 0;
		}

		/// <summary>
		/// Implements the ILicensingSettings.Product property.
		/// The Product and/or ProductCode are used mainly for dialogs when displaying production license
		/// options.
		/// </summary>
		public Brabefen.Licensing.LicenseServer.Product Product
		{
			// The key prefix doubles as the product identifier; the cast assumes the prefix
			// matches a Product value.
			get { return (Brabefen.Licensing.LicenseServer.Product)ProductCode; }
		}

		/// <summary>
		/// Implements the ILicensingSettings.ProductCode property.
		/// The Product and/or ProductCode are used mainly for dialogs when displaying production license
		/// options.
		/// </summary>
		public Int32 ProductCode
		{
			get { return _licenseKeyPrefix; }
		}

		/// <summary>
		/// Implements the ILicensingSettings.EnableDebugging property;
		/// If TRUE, the classes of this assembly will print debug messages to the Console. Use it to trace bugs.
		/// If you use this LicenseManager client-side (WinForms or commandline application), then you better
		/// remove it before release.
		/// </summary>
		public Boolean EnableDebug
		{
			get { return _enableDebug; }
		}

		/// <summary>
		/// Implements the ILicensingSettings.LicenseUser property;
		/// The user name of the LicenseServer account. For "trial" licensing it's sufficient
		/// to use LicenseKeys.DEFAULT_USER.
		/// </summary>
		public String LicenseUser
		{
			get { return _licenseUser; }
		}

		/// <summary>
		/// Implements the ILicensingSettings.LicensePass property
		/// The password for licenseUser using LicenseServer.
		/// </summary>
		public String LicensePass
		{
			get { return _licenseUserPass; }
		}

		/// <summary>
		/// Implements the ILicensingSettings.LicenseServer property
		/// The Url of the LicenseServer. Unless you run your own LicenseServer use the static field
		/// LicenseKeys.ACTIVATE_URL_SWITCHER.
		/// </summary>
		public String LicenseServer
		{
			get { return _licenseServerUrl; }
		}

		/// <summary>
		/// Implements ILicensingSettings.LicenseRegKeyName
		/// </summary>
		public string LicenseRegKeyName
		{
			get { return _storageSettings.LicenseRegKeyName; }
		}

		/// <summary>
		/// Implements ILicensingSettings.LicenseRegKeyValueName
		/// </summary>
		public string LicenseRegKeyValueName
		{
			get { return _storageSettings.LicenseRegKeyValueName; }
		}

		/// <summary>
		/// Implements ILicensingSettings.LicenseRegKeyOldValueName
		/// </summary>
		public string LicenseRegKeyOldValueName
		{
			get { return _storageSettings.LicenseRegKeyOldValueName; }
		}

		/// <summary>
		/// Implements ILicensingSettings.LicenseProxyRegValueName
		/// </summary>
		public string LicenseProxyRegValueName
		{
			get { return _storageSettings.LicenseProxyRegValueName; }
		}

		/// <summary>
		/// Implements ILicensingSettings.SecureStorage
		/// </summary>
		public bool SecureStorage
		{
			get { return _storageSettings.UseSecureDataStorage; }
		}

		/// <summary>
		/// Implements ILicensingSettings.RunCyclicChecking
		/// </summary>
		public bool RunCyclicChecking
		{
			// Always false, so no periodic license checking runs while the setup is active.
			get { return false; }
		}

		/// <summary>
		/// Implements ILicensingSettings.RegistryReflectionDisabled
		/// </summary>
		public bool RegistryReflectionDisabled
		{
			get { return _storageSettings.RegistryReflectionDisabled; }
		}
		
		/// <summary>
		/// Implements ILicensingSettings.ProductVersion
		/// </summary>
		public Version ProductVersion
		{
			get { return _setupVersion; }
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.DataUnitName;
		/// </summary>
		public string DataUnitName
		{
			get { return _dataUnitName; }
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.LicenseOfflineActivationURL
		/// </summary>
		public string LicenseOfflineActivationURL
		{
			get { return _offlineActivationUrl; }
		}


		/// <summary>
		/// Implements ILicensingDialogServiceProvider.DialogTitle
		/// </summary>
		public string DialogTitle
		{
			// Fixed title for every license dialog opened by the setup.
			get { return "Setup"; }
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.AllowSettingProxy
		/// </summary>
		public bool AllowSettingProxy
		{
			// Always true, so the dialogs always offer proxy configuration.
			get { return true; }
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.Style
		/// </summary>
		public GUI.DialogStyle Style
		{
			get { return _style; }
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.ActivateLicenseOffline
		/// </summary>
		/// <param name="activationRequest"></param>
		public void ActivateLicenseOffline(string activationRequest)
		{
			_licMan.ActivateOffline(activationRequest);
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.GetOfflineLicenseActivationData
		/// </summary>
		/// <param name="key">License key</param>
		/// <returns>Activation data that can be used on the offline activation website</returns>
		public string GetOfflineLicenseActivationData(string key)
		{
			return _licMan.GetOfflineActivationData(key);
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.GetLicenseInformation
		/// </summary>
		public LicenseInfomation GetLicenseInformation()
		{
			return _licMan.GetLicenseInformation();
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.UpdateLicenseKey
		/// </summary>
		public bool UpdateLicenseKey(string key)
		{
			return _licMan.UpdateLicenseKey(key);
		}

		/// <summary>
		/// Implements ILicensingDialogServiceProvider.IsKeyLegitimate
		/// </summary>
		/// <param name="keyPrefix">First 5 digits of the license key</param>
		/// <param name="key">License key</param>
		/// <returns>True if the key is legitimate, otherwise false</returns>
		public bool IsKeyLegitimate(string keyPrefix, string key)
		{
			return _licMan.IsKeyLegitimate(keyPrefix, key);
		}

		public LicenseProxy GetLicenseProxy()
		{
			return _licMan.GetLicenseProxy();
		}

		public bool SetLicenseProxy(LicenseProxy proxy)
		{
			return _licMan.SetLicenseProxy(proxy);
		}

		/// <summary>
		/// Adapts a raw native window handle to the IWin32Window expected by Form.ShowDialog.
		/// </summary>
		private class WindowWrapper : System.Windows.Forms.IWin32Window
		{
			private readonly nint _handle;
			public nint Handle
			{
				get { return _handle; }
			}

			public WindowWrapper(nint handle)
			{
				_handle = handle;
			}
		}
	}

	#endregion
}
