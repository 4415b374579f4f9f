/*
 * Holds a LicenseFile that a subclass creates in Initialize. Validate checks the file's licence
 * data and throws at the first check that fails. Load, Save and LicenseKey use _License without a
 * null check, so it must be set first, and LicenseKey also needs loaded data. Dispose only drops
 * the reference.
 */
using System;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing.LicenseServer
{
    /// <summary>
    /// A licence kept in a LicenseFile.
    /// </summary>
    public abstract class AbstractLicense : IDisposable
    {
        protected LicenseFile _License;

        /// <summary>
        /// Creates _License.
        /// </summary>
        protected abstract void Initialize();

        public abstract void Validate();

        /// <summary>
        /// Throws InvalidLicenseException unless the licence is for the product, the administrator
        /// account and the server id, registered and not expired; InvalidSignatureException unless it
        /// carries the licence service's signature.
        /// </summary>
        public void Validate(Product product, string admin, string serverId)
        {
            // A missing file and content that has not been loaded both end here as "License data
            // missing" rather than as a NullReferenceException.
            LicenseData license = _License == null ? null : _License.License;
            if (license == null)
            {
                throw new InvalidLicenseException("License data missing.");
            }
            if (license.ProductCode != (int)product)
            {
                throw new InvalidLicenseException("The license is not valid for this product.");
            }
            // This comparison is ordinal and ignores case, and two nulls count as equal.
            if (!string.Equals(license.Admin, admin, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidLicenseException("The license is registered to another administrator account.");
            }
            if (!string.Equals(license.Server, serverId, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidLicenseException("The license is registered to another server.");
            }
            if (license.Status != LicenseStatus.Registered)
            {
                throw new InvalidLicenseException("The license is not registered (status: " + license.Status + ").");
            }
            // Perpetual licences skip the date check. Any other type fails once LicenseExpiration
            // is before the current UTC time.
            if (license.Type != LicenseType.Perpetual && license.LicenseExpiration < DateTime.UtcNow)
            {
                throw new InvalidLicenseException("The license has expired.");
            }
            // The signature check runs last, so a data mismatch is reported before a signature
            // failure. IsSigned recomputes the RSA check on every call.
            if (!_License.IsSigned)
            {
                throw new InvalidSignatureException();
            }
        }

        /// <summary>
        /// The licence key.
        /// </summary>
        public string LicenseKey
        {
            get { return _License.License.Key; }
        }

        public void Load()
        {
            _License.Load();
        }

        public void Save()
        {
            _License.Save();
        }

        public void Dispose()
        {
            // Nothing else is released. Afterwards Load, Save and LicenseKey throw
            // NullReferenceException, and Validate reports missing data.
            _License = null;
        }
    }
}
