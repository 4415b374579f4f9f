using System;

namespace Brabefen.Licensing.Archive
{
    /// <summary>
    /// Proxy settings
    /// </summary>
    [Serializable]
    public class LicenseProxy
    {
        /// <summary>
        /// Members
        /// </summary>
        protected bool _enabled = false;
        /// <summary>
        /// Fields start as empty strings, not null, so ToString and an unset port give "" rather
        /// than null.
        /// </summary>
        protected string _server = "";
        protected string _port = "";
        protected string _user = "";
        protected string _pass = "";

        /// <summary>
        /// Bool proxy enabled or not.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Proxy server 
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Proxy server port
        /// </summary>
        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// Proxy server username
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// User password
        /// </summary>
        public string Pass
        {
            get { return _pass; }
            set { _pass = value; }
        }

        /// <summary>
        /// The password is masked as "****" so it never reaches log lines that print this object.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Enabled: {0}, Server: {1}, Port: {2}, User: {3}, Pass: {4}", 
                                 this._enabled, this._server, this._port, this._user,
                                 string.IsNullOrEmpty(this._pass) ? string.Empty : "****");
        }
    }
}
