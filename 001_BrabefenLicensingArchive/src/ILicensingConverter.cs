using Brabefen.Licensing.LicenseServer;
using System;

namespace Brabefen.Licensing.Archive
{
	/// <summary>
	/// Converts old style license information to the current licensing format
	/// </summary>
	public interface ILicensingConverter
	{
		/// <summary>
		/// The license key found in the old style license information
		/// </summary>
		LicenseKey Key { get; }

		/// <summary>
		/// Indicates whether old style license information exists
		/// </summary>
		bool Exists { get; }

		/// <summary>
		/// Converts the old style license information using the given license manager
		/// </summary>
		/// <param name="man">The license manager receiving the converted license</param>
		void Convert(LicenseManager man);
	}
}
