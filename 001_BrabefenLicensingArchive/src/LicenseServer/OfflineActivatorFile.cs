using System;
using System.Text;
using System.Xml;
using Brabefen.Licensing.LicenseServer.Service;

namespace Brabefen.Licensing.LicenseServer
{
    /// <summary>
    /// The text exchanged with the vendor's offline activation page: an activation request made here
    /// (Base64 of the request XML), or the page's signed response (Base64 of the response XML).
    /// </summary>
    public sealed class OfflineActivatorFile
    {
        /// <summary>
        /// An activation request for the given request data.
        /// </summary>
        public OfflineActivatorFile(LicenseInfoRequest request)
        {
            if (request == null) { throw new ArgumentNullException("request"); }
            IsActivationRequest = true;
            RequestString = Convert.ToBase64String(Encoding.UTF8.GetBytes(LicenseFile.Serialize(request)),
                                                   Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// Reads pasted activation text. A response must carry a valid signature for the given
        /// RSA public key (InvalidSignatureException otherwise); unreadable text gives InvalidLicenseException.
        /// </summary>
        public OfflineActivatorFile(string data, string rsaPublicKeyXml)
        {
            string xml;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                StringBuilder base64 = new StringBuilder();
                foreach (char c in data ?? string.Empty)
                {
                    if (!char.IsWhiteSpace(c)) { base64.Append(c); }
                }
                xml = Encoding.UTF8.GetString(Convert.FromBase64String(base64.ToString()));
                doc.LoadXml(xml);
            }
            catch (Exception ex)
            {
                if (ex is FormatException || ex is XmlException || ex is ArgumentException)
                {
                    throw new InvalidLicenseException("The offline activation data is not readable.");
                }
                throw;
            }

            RequestString = data;
            switch (doc.DocumentElement.Name)
            {
                case "LicenseInfoRequest":
                    IsActivationRequest = true;
                    break;
                case "LicenseInfoResponse":
                    LicenseInfoResponse response = LicenseFile.Deserialize<LicenseInfoResponse>(xml);
                    if (!LicenseFile.IsSignedResponse(response, rsaPublicKeyXml))
                    {
                        throw new InvalidSignatureException("The offline activation response is not signed by the license service.");
                    }
                    ResponseContent = response;
                    break;
                default:
                    throw new InvalidLicenseException("The offline activation data is neither an activation request nor a response.");
            }
        }

        /// <summary>
        /// The text to give to the offline activation page (or the text read).
        /// </summary>
        public string RequestString { get; private set; }

        /// <summary>
        /// True for an activation request, false for a response.
        /// </summary>
        public bool IsActivationRequest { get; private set; }

        /// <summary>
        /// The signed response, null for a request.
        /// </summary>
        public LicenseInfoResponse ResponseContent { get; private set; }
    }
}
