using System.Linq;
using System.Windows.Forms;
using Brabefen.Licensing.Archive.File;
using Brabefen.Licensing.Logging;

namespace Brabefen.Licensing.Archive.GUI
{
	/// <summary>
	/// Defines various styles of the license dialog
	/// </summary>
	public enum DialogStyle
	{
		/// <summary>
		/// default and file style is the same, no differences as of yet
		/// </summary>
		File,

		/// <summary>
		/// exchange style
		/// </summary>
		Exchange,

		/// <summary>
		/// offers offline activation in the license wizard
		/// </summary>
		OfflineActivation
	}

	/// <summary>
	/// Interface for handling communication the values from the calling client
	/// </summary>
	public interface ILicensingDialogServiceProvider
	{

		/// <summary>
		/// Indicates the URL to use for offline license activation
		/// </summary>
		string LicenseOfflineActivationURL { get; }

		/// <summary>
		/// Indicates the dialog title to use for application
		/// </summary>
		string DialogTitle { get; }

		/// <summary>
		/// Indicates whether the client allows setting a proxy or not
		/// </summary>
		bool AllowSettingProxy { get; }

		/// <summary>
		/// Indicates the style of the license dialog
		/// </summary>
		DialogStyle Style { get; }

		/// <summary>
		/// Activates a license offline
		/// </summary>
		/// <param name="activationRequest">The response given by the offline activation form on the website after you 
		/// have uploaded your Activation Data file.</param>
		void ActivateLicenseOffline(string activationRequest);

		/// <summary>
		/// Returns the offline license activation data
		/// </summary>
		/// <param name="key">License key</param>
		/// <returns>Activation data that can be used on the offline activation website</returns>
		string GetOfflineLicenseActivationData(string key);

		/// <summary>
		/// Retrieves the license information
		/// </summary>
		/// <returns>The LicenseInfomation object</returns>
		LicenseInfomation GetLicenseInformation();

		/// <summary>
		/// Updates the current license key
		/// </summary>
		/// <param name="key">The new license key</param>
		/// <returns>True if update was successful, otherwise false</returns>
		bool UpdateLicenseKey(string key);

		/// <summary>
		/// Verifies the product license key against the license server
		/// </summary>
		/// <param name="keyPrefix">The product code prefix that holds the license (applies to a modular product)</param>
		/// <param name="key">The license key to be verified</param>
		/// <returns>True if the license is verified</returns>
		bool IsKeyLegitimate(string keyPrefix, string key);
		
		/// <summary>
		/// The name of the data unit shown in the license dialogs
		/// </summary>
		string DataUnitName { get; }

		/// <summary>
		/// Retrieves the license proxy data from the storage
		/// </summary>
		/// <returns>Gets a LicenseProxy</returns>
		LicenseProxy GetLicenseProxy();

		/// <summary>
		/// Stores a license proxy to the storage medium
		/// </summary>
		/// <param name="proxy">LicenseProxy to be saved</param>
		/// <returns>Status of Setting the proxy</returns>
		/// <example>bool Success = Lib.SetLicenseProxy(proxy);</example>
		bool SetLicenseProxy(LicenseProxy proxy);
	}
}
