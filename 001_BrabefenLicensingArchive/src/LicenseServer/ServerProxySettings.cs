using System;
using System.Globalization;
using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing.LicenseServer
{
    /// <summary>
    /// The proxy used to reach the licence service, kept in a registry storage.
    /// </summary>
    public sealed class ServerProxySettings : IDisposable
    {
        private readonly RegistryDataStorage _storage;

        /// <summary>
        /// The stored settings; no proxy when nothing is stored.
        /// </summary>
        public ServerProxySettings(RegistryDataStorage storage)
        {
            if (storage == null) { throw new ArgumentNullException("storage"); }
            _storage = storage;
            Server = string.Empty;
            UserName = string.Empty;
            Password = string.Empty;
            if (_storage.Exists)
            {
                _storage.Load();
                Enabled = string.Equals(_storage.GetValue("Enabled"), bool.TrueString, StringComparison.OrdinalIgnoreCase);
                Server = _storage.GetValue("Server") ?? string.Empty;
                int port;
                Port = int.TryParse(_storage.GetValue("Port"), NumberStyles.Integer, CultureInfo.InvariantCulture, out port) ? port : 0;
                UserName = _storage.GetValue("UserName") ?? string.Empty;
                Password = _storage.GetValue("Password") ?? string.Empty;
            }
        }

        /// <summary>
        /// New settings, stored by Save.
        /// </summary>
        public ServerProxySettings(RegistryDataStorage storage, bool enabled, string server, int port, string user, string pass)
        {
            if (storage == null) { throw new ArgumentNullException("storage"); }
            _storage = storage;
            Enabled = enabled;
            Server = server ?? string.Empty;
            Port = port;
            UserName = user ?? string.Empty;
            Password = pass ?? string.Empty;
        }

        public bool Enabled { get; private set; }
        public string Server { get; private set; }
        public int Port { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public void Save()
        {
            _storage.SetValue("Enabled", Enabled.ToString());
            _storage.SetValue("Server", Server);
            _storage.SetValue("Port", Port.ToString(CultureInfo.InvariantCulture));
            _storage.SetValue("UserName", UserName);
            _storage.SetValue("Password", Password);
            _storage.Save();
        }

        public void Dispose()
        {
        }
    }
}
