/*
 * Keeps a product license in sync with a license server. The constructor loads the stored proxy
 * settings and license, picks a delay for the first check, and starts a timer that sends the
 * license key and used-data size to the server and stores the server's answer as the new license.
 * Public calls let a caller refresh or replace the key, change and test proxy settings, and
 * produce or consume offline activation data. _server, _proxy and _license are swapped and read
 * under one lock. A synchronization attempt raises LicenseSynchronized, with null on success or
 * the caught exception on failure, and callers then refresh the core services.
 */
using System;
using System.Timers;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Logging;
using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing.Archive
{
    public sealed class LicenseManager : IDisposable
    {
        // == Constants
        private const int _LICENSE_CHECKING_INTERVAL = 86400000;
        /// <summary>
        /// _LICENSE_CHECKING_INTERVAL above is 24 hours in milliseconds. This one, 3600000 ms, is
        /// one hour. It is used when no license is stored, when the stored license is more than a
        /// day old at start, or when an old-style conversion failed.
        /// </summary>
        private const int _LICENSE_CHECKING_INTERVAL_SHORT = 3600000;

        // == Data
        private readonly ILicensingCoreServices _core;
        /// <summary>
        /// Raises LicenseCheckingTimerElapsed. The handler changes Interval after each run, so the
        /// delay between checks depends on the last outcome.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// Guards the swap and the reads of _server, _proxy and _license between timer-thread
        /// checks and caller threads.
        /// </summary>
        private readonly object _lock = new object();
        private Server _server;
        private ServerProxySettings _proxy;
        private PamLicense _license;
        /// <summary>
        /// Holds an old-style key that still waits for conversion. It is set only when the
        /// constructor found an old license, and it is cleared once a conversion sync succeeds.
        /// </summary>
        private string _oldStyleLicenseKey;

        // == Events
        public delegate void LicenseSynchronizedEventHandler(LicenseManager sender, Exception error);
        public event LicenseSynchronizedEventHandler LicenseSynchronized;

        // == Constructors

        public LicenseManager(ILicensingCoreServices core)
        {
            // Every later step reads its settings and services from core, so a null core is
            // rejected before anything is built.
            if (core == null) { throw new ArgumentNullException("core"); }
            this._core = core;

            Logger.Debug.Write("LicenseManager >> LicenseManager >> Entered");

            // initialize the proxy and the license server member
            try
            {
                // A failure anywhere in this block is only logged. _proxy and _server then stay
                // null, and the license load below still runs.
                RegistryDataStorage proxyStorage = new RegistryDataStorage(this._core.LicenseSettings.LicenseRegKeyName,
                                                                           this._core.LicenseSettings.LicenseProxyRegValueName,
                                                                           this._core.LicenseSettings.SecureStorage);
                proxyStorage._ReflectionDisabled = this._core.LicenseSettings.RegistryReflectionDisabled;
                this._proxy = new ServerProxySettings(proxyStorage);
                // The server client is built around the proxy settings object just read.
                // SetLicenseProxy later replaces both together.
                this._server = new Server(this._core.LicenseSettings.LicenseServer,
                                          this._core.LicenseSettings.LicenseUser,
                                          this._core.LicenseSettings.LicensePass,
                                          this._proxy);
            }
            catch (Exception ex)
            {
                Logger.Error.Write("LicenseManager >> LicenseManager >> Failed to load license.", ex);
            }

            // load the license and set the start checking interval
            int checkInterval;
            try
            {
                // A FileNotFoundException from this constructor means no license is stored, and
                // the catch below handles it apart from other load errors.
                this._license = new PamLicense(this._core.LicenseSettings.Product,
                                               this._core.LicenseSettings.LicenseRegKeyName,
                                               this._core.LicenseSettings.LicenseRegKeyValueName,
                                               this._core.LicenseSettings.SecureStorage,
                                               this._core);
                Logger.Debug.Write("LicenseManager >> LicenseManager >> License successfully loaded");
                // The first check waits a full day if LastUpdate plus one day is still later than
                // the current UTC time, otherwise one hour. For example, an update 10 hours ago
                // gives 86400000 ms and one 30 hours ago gives 3600000 ms. The wait is the whole
                // interval, not the time left until the day is over.
                Logger.Debug.Write(this._license.ToString());

                // after loading the license wait a bit
                checkInterval = (this._license.LastUpdate.AddDays(1) > DateTime.Now.ToUniversalTime()) ?
                                    _LICENSE_CHECKING_INTERVAL : _LICENSE_CHECKING_INTERVAL_SHORT; 
            }
            catch (System.IO.FileNotFoundException)
            {
                Logger.Error.Write("LicenseManager error >> LicenseManager >> License doesn't exists.");

                // try to convert the old-style license if it is available
                if (this._core.OldStyleLicensingConverter != null &&
                    this._core.OldStyleLicensingConverter.Exists)
                {
                    // Convert receives this manager. The converter's key is then kept for the
                    // first timer run.
                    this._core.OldStyleLicensingConverter.Convert(this);
                    Logger.Debug.Write(string.Format("LicenseManager >> LicenseManager >> Old license exists '{0}' trying to convert.",
                                                     this._core.OldStyleLicensingConverter.Key.ValueFormatted));

                    // A one-second first check makes the timer handler try the old key soon after
                    // start. Success switches to daily checks and clears the key, and failure
                    // switches to hourly retries.
                    checkInterval = 1000;
                    this._oldStyleLicenseKey = this._core.OldStyleLicensingConverter.Key.ValueFormatted;
                }
                else
                {
                    // set interval to short due to the missing license
                    checkInterval = _LICENSE_CHECKING_INTERVAL_SHORT;
                }
            }
            catch (Exception ex)
            {
                // Any other load failure leaves _license null with a daily interval. With no
                // old-style key set, the timer handler then returns without doing anything.
                Logger.Error.Write("LicenseManager >> LicenseManager >> Failed to load license.", ex);
                checkInterval = _LICENSE_CHECKING_INTERVAL;
            }

            // set the timer
            Logger.Debug.Write("LicenseManager >> LicenseManager >> Start cyclic checking ...");
            // With the default AutoReset, System.Timers.Timer keeps raising Elapsed on pool
            // threads at whatever Interval currently holds.
            this._timer = new Timer();
            this._timer.Interval = checkInterval;
            this._timer.Elapsed += new ElapsedEventHandler(this.LicenseCheckingTimerElapsed);
            // When RunCyclicChecking is false, the timer stays off and checks happen only through
            // the public calls.
            this._timer.Enabled = this._core.LicenseSettings.RunCyclicChecking; // off in client console
        }

        // == Public Functions
        public void Ping()
        {
            Logger.Debug.Write("LicenseManager >> Ping >> Entered");

            try
            {
                // Locking means the echo uses a _server that SetLicenseProxy cannot replace
                // halfway. It also puts the echo in line with synchronizations that talk to the
                // same server.
                lock (this._lock)
                {
                    this._server.Echo();
                }
                Logger.Debug.Write("LicenseManager >> Ping >> Successfully finished");
            }
            catch (Exception ex)
            {
                // ThrowSpecificException always throws, so any ping failure reaches the caller.
                // License and network errors arrive as a flagged plain Exception.
                LicenseManager.ThrowSpecificException(ex, "LicenseManager >> Ping >> Failed to ping the server.");
            }
        }

        /// <summary>
        /// Copies the current proxy settings into a serializable LicenseProxy and turns the numeric
        /// port into a string. The password is copied as is and is masked only when the object is
        /// turned into a log string.
        /// </summary>
        public LicenseProxy GetLicenseProxy()
        {
            Logger.Debug.Write("LicenseManager >> GetLicenseProxy >> Entered");

            LicenseProxy proxyObj = null;
            try
            {
                lock (this._lock)
                {
                    proxyObj = new LicenseProxy
                    {
                        Enabled = this._proxy.Enabled,
                        Server = this._proxy.Server,
                        User = this._proxy.UserName,
                        Pass = this._proxy.Password,
                        Port = this._proxy.Port.ToString()
                    };
                }
                Logger.Debug.Write("LicenseManager >> GetLicenseProxy >> Finished, settings: " + proxyObj);
            }
            catch (Exception ex)
            {
                // This call always throws, so the method either returns the filled object or
                // throws.
                ThrowSpecificException(ex, "LicenseManager >> GetLicenseProxy >> Failed to return the proxy settings.");
            }

            return proxyObj;
        }

        /// <summary>
        /// Builds new proxy settings and a new server client, proves them with an echo, and only
        /// then saves the settings and swaps them in. Any failure on the way is logged and returns
        /// false, and the current _server and _proxy stay as they were.
        /// </summary>
        public bool SetLicenseProxy(LicenseProxy proxy)
        {
            Logger.Debug.Write("LicenseManager >> SetLicenseProxy >> Entered, settings: " + proxy);

            try
            {
                // set the proxy settings
                RegistryDataStorage proxyStorage = new RegistryDataStorage(this._core.LicenseSettings.LicenseRegKeyName,
                                                                           this._core.LicenseSettings.LicenseProxyRegValueName,
                                                                           this._core.LicenseSettings.SecureStorage);
                proxyStorage._ReflectionDisabled = this._core.LicenseSettings.RegistryReflectionDisabled;
                // Port examples: Enabled false with Port "" gives 0, and Enabled false with Port
                // "8080" gives 8080. Enabled true with a null Port gives 0, because
                // Convert.ToInt32(null) returns 0. Enabled true with Port "" throws
                // FormatException, so the method returns false.
                ServerProxySettings proxySettings = new ServerProxySettings(proxyStorage,
                                                                            proxy.Enabled,
                                                                            proxy.Server,
                                                                            (proxy.Enabled || !string.IsNullOrEmpty(proxy.Port)) ?
                                                                                Convert.ToInt32(proxy.Port) : 0,
                                                                            proxy.User,
                                                                            proxy.Pass);

                // set the license server
                Server newServer = new Server(this._core.LicenseSettings.LicenseServer,
                                              this._core.LicenseSettings.LicenseUser,
                                              this._core.LicenseSettings.LicensePass,
                                              proxySettings);

                // check the settings (proxy) by sending an echo
                Logger.Debug.Write("LicenseManager >> SetLicenseProxy >> Checking proxy settings");
                // A failed echo throws here, before anything is saved or swapped.
                newServer.Echo();
                Logger.Debug.Write("LicenseManager >> SetLicenseProxy >> Connection OK, saving proxy settings");

                // save the settings
                proxySettings.Save();

                // update members
                lock (this._lock)
                {
                    // Both members change inside one lock, so locked readers such as Ping and
                    // GetLicenseProxy never see the new server next to the old proxy settings.
                    this._server = newServer;
                    this._proxy = proxySettings;
                }

                Logger.Debug.Write("LicenseManager >> SetLicenseProxy >> Proxy settings were set successfully.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error.Write("LicenseManager error >> SetLicenseProxy >> Unable to set the proxy settings. ", ex);
                return false;
            }
        }

        /// <summary>
        /// Parses the key string and checks it against the product from the settings. A parse or
        /// validation exception is logged and reported as false.
        /// </summary>
        public bool IsKeyLegitimate(string productCode, string keyString)
        {
            try
            {
                LicenseKey key = new LicenseKey(keyString);
                return key.Validate(this._core.LicenseSettings.Product);
            }
            catch (Exception ex)
            {
                Logger.Error.Write("LicenseManager error >> IsKeyLegitimate >> Unable to validate the license key. ", ex);
                return false;
            }
        }

        /// <summary>
        /// Merges the SysInfoClass.ReturnSysInfo and the legacy (vb) SysInfoW(MSInfo) xml formatted information together.
        /// </summary>
        /// <param name="appInfo">Legacy (vb) SysInfoW(MSInfo) xml formatted information</param>
        /// <returns>SysInfoClass.ReturnSysInfo with MSInfo data added if possible, otherwise only SysInfoClass.ReturnSysInfo</returns>
        private string MergedXMLInfo(string appInfo)
        {
            string result;
            try
            {
                // Any exception from here on returns null instead of throwing, whether it comes
                // from gathering the default info or from parsing either XML string. The request
                // then carries null system info.
                string defInfo = SysInfoClass.ReturnSysInfo();
                if (!string.IsNullOrEmpty(appInfo))
                {
                    System.Xml.XmlDocument xmlDef = new System.Xml.XmlDocument();
                    // A null XmlResolver stops LoadXml from fetching external DTDs or entities
                    // that the input refers to.
                    xmlDef.XmlResolver = null;
                    xmlDef.LoadXml(defInfo);
                    System.Xml.XmlDocument xmlApp = new System.Xml.XmlDocument();
                    xmlApp.XmlResolver = null;
                    xmlApp.LoadXml(appInfo);

                    // The whole application root is imported with its children and appended as the
                    // last child of the default root. For example, "<a><x/></a>" plus "<b/>" gives
                    // "<a><x/><b/></a>".
                    System.Xml.XmlNode node = xmlDef.ImportNode(xmlApp.DocumentElement, true);
                    xmlDef.DocumentElement.AppendChild(node);

                    result = xmlDef.InnerXml;
                }
                else
                {
                    // A null or empty appInfo returns the default system info unchanged.
                    result = defInfo;
                }
            }
            catch
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Refreshes the license
        /// </summary>
        public void Refresh()
        {
            // Passing an empty string makes MergedXMLInfo send only the default system info.
            Refresh(string.Empty);
        }

        public void Refresh(string systemInfo)
        {
            Logger.Debug.Write("LicenseManager >> Refresh >> Entered");
            // With no loaded license there is no key to send. The call returns quietly and does
            // not raise LicenseSynchronized.
            if (this._license == null)
            {
                Logger.Debug.Write("LicenseManager >> Refresh >> Finished: License key not set.");
                return;
            }

            try
            {
                string key;
                lock (this._lock)
                {
                    // Only the key read is locked here. SynchronizeLicense takes the lock again
                    // for the server call and the license swap.
                    key = this._license.LicenseKey;
                }
                string data = MergedXMLInfo(systemInfo);
                // Unlike UpdateLicenseKey, the answer is not validated against the current
                // license. Failures are rethrown, so they reach ThrowSpecificException after
                // LicenseSynchronized has already been raised with the error.
                this.SynchronizeLicense(key, false, true,data);
                // The core services are refreshed only after a synchronization that did not throw.
                this._core.Refresh();
                Logger.Debug.Write("LicenseManager >> Refresh >> Finished: Update successfull.");
            }
            catch (Exception ex)
            {
                ThrowSpecificException(ex, "Failed to synchronize with the license server.");
            }
        }

        public void Refresh(bool runConversionIfRequired)
        {
            // With true, this runs the timer handler directly. That also resets the timer
            // interval, can convert a pending old-style key, and swallows synchronization errors.
            // With false, it runs Refresh(), which lets those errors reach the caller.
            if (runConversionIfRequired)
            {
                this.LicenseCheckingTimerElapsed(this, null);
            }
            else
            {
                this.Refresh();
            }
        }

        public bool UpdateLicenseKey(string key)
        {
            return this.UpdateLicenseKey(key, string.Empty);
        }

        /// <summary>
        /// Sends the given key and replaces the stored license with the server's answer only if the
        /// new license passes Validate against the current one. A rejected or failed update throws
        /// through ThrowSpecificException.
        /// </summary>
        public bool UpdateLicenseKey(string key, string systemInfo)
        {
            // This runs outside the try block, but MergedXMLInfo catches its own errors and yields
            // null instead of throwing.
            string data = MergedXMLInfo(systemInfo);
            Logger.Debug.Write("LicenseManager >> UpdateLicenseKey >> Entered");
            try
            {
                this.SynchronizeLicense(key, true, true,data);
                this._core.Refresh();
                Logger.Debug.Write("LicenseManager >> UpdateLicenseKey >> Finished: Update successfull.");
                return true;
            }
            catch (Exception ex)
            {
                ThrowSpecificException(ex, "LicenseManager error >> UpdateLicenseKey >> Failed to update");
                // return false for backwards compatibility
                return false;
            }
        }

        public string GetOfflineActivationData(string licenseKey)
        {
            return GetOfflineActivationData(licenseKey, string.Empty);
        }

        /// <summary>
        /// Builds the same request that the online sync sends and wraps it in an
        /// OfflineActivatorFile, whose RequestString is returned. Nothing is stored and the current
        /// license is not touched. Unlike SynchronizeLicense, used data is not recalculated with
        /// CalculateUsedData(true) first.
        /// </summary>
        public string GetOfflineActivationData(string licenseKey, string systemInfo)
        {
            try
            {
                string data = MergedXMLInfo(systemInfo);
                Logger.Debug.Write("LicenseManager >> GetOfflineActivationData >> Entered, key=" + licenseKey);

                OfflineActivatorFile file = new OfflineActivatorFile(
                        this.CreateLicenseInfoRequest(new LicenseKey(licenseKey),
                                                      this._core.LicenseSettings, data));

                Logger.Debug.Write("LicenseManager >> GetOfflineActivationData >> Generated: " + file.RequestString);
                return file.RequestString;
            }
            catch (Exception ex)
            {
                ThrowSpecificException(ex, "Failed to generate offline activation data.");
                // only for backwards compatibility, exception is thrown above
                return null;
            }
        }

        public void ActivateOffline(string activationData)
        {
            try
            {
                Logger.Debug.Write("LicenseManager >> ActivateOffline >> Entered, data=" + activationData);

                // The activation data is parsed together with the fixed key string given here. If
                // this step or the license creation below fails, the current license stays in
                // place.
                OfflineActivatorFile file = new OfflineActivatorFile(activationData, "<RSAKeyValue><Modulus>zBQqYBd1a2ck3QAtTRBls4xAaDuhU+QLrJ6wLYlg3KN+tQhLKrTtG6cItOWxQwcRmnFoV7bCuZ5ICMgc+ProYPUW9xEe5SFKsWX7wOai9aAQwpjM3Un1dSCfmLjAADmB32DHnOxZhXB4c6U8XJPK+SANWQtTn3De4aZQ702uxQ8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                PamLicense newLicense = new PamLicense(this._core.LicenseSettings.Product,
                                                       this._core.LicenseSettings.LicenseRegKeyName,
                                                       this._core.LicenseSettings.LicenseRegKeyValueName,
                                                       this._core.LicenseSettings.SecureStorage,
                                                       file, this._core);

                lock (this._lock)
                {
                    // ValidateOffline throws when the new license is not acceptable against the
                    // current one, which may be null. The swap and Save run only after it passes.
                    newLicense.ValidateOffline(this._license);
                    this._license = newLicense;
                    this._license.Save();
                }

                // The core refresh runs after the lock is released, only when activation
                // succeeded.
                this._core.Refresh();
            }
            catch (Exception ex)
            {
                ThrowSpecificException(ex, "Failed to activate the license offline");
            }
        }

        /// <summary>
        /// Gets the license information.
        /// </summary>
        public LicenseInfomation GetLicenseInformation()
        {           
            Logger.Debug.Write("LicenseManager >> GetLicenseInfo >> Entered");
            
            LicenseInfomation info;
            if (this._license != null)
            {
                lock (this._lock)
                {
                    info = this._license.GetLicenseInfo();
                }
                Logger.Debug.Write("LicenseManager >> GetLicenseInfo >> Finished: " + info);
            }
            // return default values when the license is missing
            else
            {
                Logger.Debug.Write("LicenseManager >> GetLicenseInfo >> Finished: License key not set, returning default (empty) info.");
                // Message choice: with no old key (null or empty) the text is "License key not
                // set.". A pending old key means the conversion has not yet succeeded, so the key
                // is returned with the revalidation message.
                info = new LicenseInfomation(this._oldStyleLicenseKey,
                                             string.IsNullOrEmpty(this._oldStyleLicenseKey) ? "License key not set." : "Failed to convert old style license key, revalidation needed.");
            }
            return info;
        }

        // == Private Functions
        private bool SynchronizeLicense(string licenseKey, bool validateAgainstCurrentLicense, bool throwException,string systemInfo)
        {
            // Parses the key, recalculates used data, sends an update request and stores the
            // server's answer as the new license. Success and failure both raise
            // LicenseSynchronized. throwException chooses between rethrowing and returning false.
            Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> Entered");
            Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> systemInfo: " + systemInfo);

            try
            {
                // check syntax of the license key
                LicenseKey key = new LicenseKey(licenseKey);
                // A malformed key fails before any server contact. It is reported like any other
                // failure, through the event and the throwException choice.
                if (!key.IsValid)
                {
                    throw new InvalidLicenseException("Incorrect license key syntax.");
                }


                // refresh used data, before sending to get updated value
                Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> Refreshing Used data.");
                // The request built below reads the used-data size through
                // CalculateUsedData(false), so this call with true has to run before it.
                _core.CalculateUsedData(true);

                Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> License key is valid");

                // send update license request and store data to license object
                lock (this._lock)
                {
                    // The request, the server round trip and the license swap all run under the
                    // lock. Ping, GetLicenseProxy, GetLicenseInformation and proxy swaps wait
                    // until the server answers.
                    LicenseInfoResponse response = this._server.UpdateLicense(CreateLicenseInfoRequest(key, _core.LicenseSettings,systemInfo));
                    Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> Communication finished");

                    PamLicense newLicense = new PamLicense(this._core.LicenseSettings.Product,
                                                           this._core.LicenseSettings.LicenseRegKeyName,
                                                           this._core.LicenseSettings.LicenseRegKeyValueName,
                                                           this._core.LicenseSettings.SecureStorage,
                                                           response, this._core);
                    // If Validate throws, the assignment below is skipped and _license keeps the
                    // current license.
                    if (validateAgainstCurrentLicense)
                    {
                        // throws InvalidLicenseException when there is something wrong
                        newLicense.Validate(this._license);
                    }

                    this._license = newLicense;
                    // Save runs on a license built with the same registry key and value names that
                    // the constructor loads from.
                    this._license.Save();
                    Logger.Debug.Write("LicenseManager >> SynchronizeLicense >> Updated license data saved: " + this._license);
                }

                // Fire the event with null
                FireLicenseSynchronized(null);
                return true;
            }
            catch (Exception ex)
            {
                // The event is raised before the error is rethrown or turned into false, so
                // subscribers see the failure even when the caller swallows it.
                Logger.Error.Write("LicenseManager error >> SynchronizeLicense >> Unable to synchronize license data with the server. ", ex);
                // Fire the event with an exception
                FireLicenseSynchronized(ex);

                // A bare throw keeps the original stack trace. Timer runs pass false, so a
                // synchronization failure does not escape from the timer thread.
                if (throwException) { throw; }
                return false;
            }
        }

        /// <summary>
        /// Fills the request from the parsed key's value and product code, the current used-data
        /// size, the admin and server identifiers exposed by PamLicense, and the product version.
        /// ServerCount is fixed at 1, and SystemInfo may be null or empty.
        /// </summary>
        private LicenseInfoRequest CreateLicenseInfoRequest(LicenseKey licenseKey, ILicensingSettings settings, string systemInfo)
        {
            LicenseInfoRequest request = new LicenseInfoRequest();
             request.Key  = licenseKey.Value;
            request.UsedData = GetArchivedDataSize();
            request.Admin = PamLicense.AdminAccount;
            request.Server = PamLicense.ServerID;
            request.ProductCode = licenseKey.ProductCode;
            request.ProductVersion = settings.ProductVersion.ToString();
            request.ServerCount = 1;
            request.SystemInfo = systemInfo;
            return request;
        }

        /// <summary>
        /// Runs on every timer tick and from Refresh(true). A stored license is synchronized and
        /// the next check is set a day ahead. Otherwise a pending old-style key is tried until one
        /// attempt succeeds.
        /// </summary>
        private void LicenseCheckingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Debug.Write("LicenseManager >> LicenseChecking >> Entered: Timer elapsed");
            // With neither a license nor a pending old key there is nothing to send. The interval
            // is left as it was.
            if (this._license == null && this._oldStyleLicenseKey == null)
            {
                Logger.Debug.Write("LicenseManager >> LicenseChecking >> Finished: License key not set.");
                return;
            }

            bool result;
            
            // in case of an existing license do the normal refreshing
            if (this._license != null)
            {
                // The interval is set before the attempt, so a failed sync with an existing
                // license is retried after a day, not after an hour.
                this._timer.Interval = _LICENSE_CHECKING_INTERVAL;
                result = this.SynchronizeLicense(this._license.LicenseKey, false, false,string.Empty);
            }
            // try to convert the old style license otherwise
            // the conversion has to be successful on the first run
            else
            {
                Logger.Debug.Write("LicenseManager >> LicenseChecking >> Old style license conversion started");
                // This is the first run, one second after start. A successful sync has already set
                // _license, so clearing the key hands later runs to the normal branch. A failure
                // keeps the key and retries every hour.
                result = this.SynchronizeLicense(this._oldStyleLicenseKey, false, false, string.Empty);
                if (result)
                {
                    this._timer.Interval = _LICENSE_CHECKING_INTERVAL;
                    this._oldStyleLicenseKey = null;
                }
                else
                {
                    this._timer.Interval = _LICENSE_CHECKING_INTERVAL_SHORT;
                }
            }

            // The core services are refreshed after both successful and failed checks.
            this._core.Refresh();
            Logger.Debug.Write("LicenseManager >> LicenseChecking >> Finished: " + (result ? "Successfull" : "Failed"));
        }

        private int GetArchivedDataSize()
        {
            return this._core.CalculateUsedData(false);
        }

        // Fire the event
        private void FireLicenseSynchronized(Exception ex)
        {
            // With no subscribers nothing is raised. Handlers run on the calling thread, which is
            // a timer thread for automatic checks.
            if (this.LicenseSynchronized != null)
            {
                this.LicenseSynchronized(this, ex);
            }
        }

        /// <summary>
        /// Logs the error, then always throws. InvalidLicenseException, InvalidSignatureException
        /// and WebException become a plain Exception that keeps only the message and has
        /// Data["LicenseException"] set to true, without the original attached. Anything else is
        /// thrown again as the same object.
        /// </summary>
        private static void ThrowSpecificException(Exception ex, string message)
        {
            Logger.Error.Write(message, ex);
            Exception retEx;
            if (ex is InvalidLicenseException
                || ex is InvalidSignatureException
                || ex is System.Net.WebException)
            {
                retEx = new Exception(ex.Message);
                retEx.Data.Add("LicenseException", true);
            }
            else
            {
                retEx = ex;
            }
            throw retEx;
        }

        /// <summary>
        /// Releases the server client, timer, license and proxy settings. Each is checked for null,
        /// because a failed constructor step can leave the server, proxy or license unset.
        /// </summary>
        public void Dispose()
        {
            if (this._server != null)
            {
                this._server.Dispose();
            }

            if (this._timer != null)
            {
                this._timer.Dispose();
            }

            if (this._license != null)
            {
                this._license.Dispose();
            }

            if (this._proxy != null)
            {
                this._proxy.Dispose();
            }
        }

    }
}
