using Brabefen.Licensing.LicenseServer;

namespace Brabefen.Licensing.Archive
{
	/// <summary>
	/// Provides the main methods to trigger automatic recheck and refresh of license data
	/// </summary>
	public interface ILicensingCoreServices
	{
		/// <summary>
		/// The main settings for the core licensing service
		/// </summary>
		ILicensingSettings LicenseSettings { get; }

		/// <summary>
		/// The instance of a converter between the old style licensing and the new one.
		/// </summary>
		ILicensingConverter OldStyleLicensingConverter { get; }

		/// <summary>
		/// Retrieves information about the current state of the license
		/// </summary>
		void Refresh();


		/// <summary>
		/// Calculates or retrieves a cached used data
		/// </summary>
		/// <param name="reload">Force reload the values by doing a recalculation</param>
		/// <returns>How much data (in MB) is used of the license</returns>
		int CalculateUsedData(bool reload);
	}
}
