// Stand-in for the client of the vendor's licence web service (Brabefen.Licensing.LicenseServer.Server).
// The service cannot be had here: every request is refused with a WebException, nothing is sent.
using System;
using System.Net;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing.LicenseServer
{
    public sealed class Server : IDisposable
    {
        private readonly Uri _url;
        private readonly string _user;
        private readonly ServerProxySettings _proxy;
        private bool _disposed;

        public Server(string url, string user, string pass, ServerProxySettings proxy)
        {
            _url = new Uri(url);
            _user = user;
            _proxy = proxy;
        }

        /// <summary>
        /// Checks that the service answers: always refused.
        /// </summary>
        public void Echo()
        {
            throw Refuse("Echo");
        }

        /// <summary>
        /// Sends the request and returns the signed licence: always refused.
        /// </summary>
        public LicenseInfoResponse UpdateLicense(LicenseInfoRequest request)
        {
            if (request == null) { throw new ArgumentNullException("request"); }
            throw Refuse("UpdateLicense");
        }

        private WebException Refuse(string operation)
        {
            if (_disposed) { throw new ObjectDisposedException(GetType().Name); }
            string via = (_proxy != null && _proxy.Enabled) ? string.Format(" via proxy {0}:{1}", _proxy.Server, _proxy.Port) : string.Empty;
            return new WebException(string.Format("The license service {0}{1} refused the request ({2}, user '{3}').", _url.Host, via, operation, _user),
                                    WebExceptionStatus.ConnectFailure);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
