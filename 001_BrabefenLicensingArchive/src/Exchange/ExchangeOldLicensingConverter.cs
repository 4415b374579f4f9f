using System;
using System.Linq;

using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.Storage;
using Brabefen.Licensing.Logging;

namespace Brabefen.Licensing.Archive.Exchange
{
    /// <summary>
    /// Provides functionality for converting an old v6/v7 beta style license file to a v7+ license key file
    /// </summary>
    /// <remarks>Credits are not converted because the credit storage format and algorithm differ geatly from those used in the old v7 license controls</remarks>
    public class ExchangeOldLicensingConverter : ILicensingConverter 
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

                // Exists is checked first so a missing registry set yields null instead of a
                // LicenseKey built from a null value.
                return new LicenseKey(GetKeyValue());
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of the ExchangeOldLicensingConverter
        /// </summary>
        /// <param name="regKeyName">The registry key that the old license key is found in</param>
        /// <param name="regValueName">The registry value that the old license key is found in</param>
        /// <param name="proxyValue">The proxy value found in the old registry location</param>
        public ExchangeOldLicensingConverter(string regKeyName, string regValueName, string proxyValue)
        {
            // The old value is opened with isSecure false, so it is read as stored rather than
            // through the secure storage path.
            _store = new RegistryDataStorage(regKeyName, regValueName, false);

            _proxyValue = proxyValue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs the conversion for a v7 Beta control license that is being upgraded to a v7+ license control
        /// </summary>
        /// <param name="man">The LicenseManager instance to perform the conversion for</param>
        public void Convert(LicenseManager man)
        {
            // Only the proxy is converted; a null or empty old proxy value means there is nothing
            // to carry over, and the key is read separately through Key.
            if (!String.IsNullOrEmpty(_proxyValue))
                ConvertProxy(man);
        }

        /// <summary>
        /// Performs the checks and calls the converson methods responsible for converting proxies from a v7 Beta control license that is being upgraded to a v7+ license control
        /// </summary>
        /// <param name="man">The LicenseManager instance to perform the proxy conversion for</param>
        private void ConvertProxy(LicenseManager man)
        {
            try
            {
                Logger.Debug.Write("ExchangeOldLicensingConverter >> ConvertProxy: Converting old proxy value");
                //Begin Conversion of the old proxy value structure to the v7 proxy value structure                
                string[] parsedValues = _proxyValue.Split('|');
                // The old value is expected as at least five '|'-separated fields in the order
                // enabled, server, port, user, password; fewer fields or an enabled field that is
                // not "True"/"False" throws here and is caught below.
                LicenseProxy convertedProxy = new LicenseProxy()
                {
                    Enabled = System.Convert.ToBoolean(parsedValues[0]),
                    Server = parsedValues[1],
                    Port = parsedValues[2],
                    User = parsedValues[3],
                    Pass = parsedValues[4],
                };
                Logger.Debug.WriteFormat("ExchangeOldLicensingConverter >> ConvertProxy: Old proxy value successfully parsed '{0}'", convertedProxy);

                //store the proxy value to the new registry value for storage
                man.SetLicenseProxy(convertedProxy);
                // This message has no placeholder, so the proxy argument is not written to the
                // log.
                Logger.Debug.WriteFormat("ExchangeOldLicensingConverter >> ConvertProxy: Old proxy value successfully converted", convertedProxy);
            }
            catch (Exception ex)
            {
                // Any parse or store failure is only logged, so a bad old proxy value leaves the
                // existing proxy setting unchanged and never stops the rest of the conversion.
                Logger.Error.Write("ExchangeOldLicensingConverter >> ConvertProxy: Failed to convert old proxy valud", ex);
            }

        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Gets the old v7 Beta license key value 
        /// </summary>
        /// <returns></returns>
        private string GetKeyValue()
        {
            // Repeated here because GetKeyValue can be called without going through Key.
            if (!_store.Exists)
                return null;

            // Load must run before GetValue, otherwise the registry contents have not been read
            // into the store.
            _store.Load();

            return _store.GetValue();
        }
        #endregion

        #region Class Variables

        /// <summary>
        /// The storage containing the valid key/values to be converted
        /// </summary>
        private readonly RegistryDataStorage _store;
        /// <summary>
        /// The serialized proxy value to be converted
        /// </summary>
        private readonly string _proxyValue;

        #endregion

    }
}
