using System;

using Brabefen.Licensing.Storage;
using Brabefen.Licensing.LicenseServer;

namespace Brabefen.Licensing.Archive.File
{
    /// <summary>
    /// Provides functionality for converting an old v6/v7 beta style license file to a v7+ license key file
    /// </summary>
    public class FileLicenseConverter : ILicensingConverter
    {
        #region Properties

        /// <summary>
        /// Gets the flag determining if there is a valid old v7 Beta registry set for conversion
        /// </summary>
        /// <value>A boolean value indication whether there is a v7 Beta registry set available for conversion</value>
        public bool Exists
        {
            get { return _store.Exists; }
        }

        /// <summary>
        /// Gets the converted license key found in the old v7 license controls registry location
        /// </summary>
        /// <value>The converted license key found in the old v7 license controls registry location</value>
        public LicenseKey Key
        {
            get
            {
                if (!Exists)
                    return null;

                // Returns null when the old registry set is absent, so callers must check for null
                // before using the key.
                return new LicenseKey(GetKeyValue());
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the FileLicenseConverter
        /// </summary>
        /// <param name="keyName">The registry key that the old license key is found in</param>
        /// <param name="valueName">The registry value that the old license key is found in</param>
        public FileLicenseConverter(string keyName, string valueName)
        {
            _store = new RegistryDataStorage(keyName, valueName, false);
            // Reflection is switched off on this store, unlike the Exchange converter that
            // otherwise reads the same way.
            _store._ReflectionDisabled = true;
        }

        #endregion

        /// <summary>
        /// Performs the conversion for a v7 Beta control license that is being upgraded to a v7+ license control
        /// </summary>
        /// <param name="man">The LicenseManager instance to perform the conversion for</param>
        public void Convert(LicenseManager man)
        {

        }

        #region Helper Methods

        /// <summary>
        /// Gets the old v7 Beta license key value 
        /// </summary>
        /// <returns></returns>
        private string GetKeyValue()
        {
            // Load must come before GetValue so the stored key is read from the registry first.
            if (!_store.Exists)
                return null;

            _store.Load();

            return _store.GetValue();
        }
        #endregion

        #region Class Variables

        /// <summary>
        /// The storage containing the valid key/values to be converted
        /// </summary>
        private readonly RegistryDataStorage _store;

        #endregion

    }
}
