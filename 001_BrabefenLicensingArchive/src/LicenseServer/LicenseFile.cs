using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Brabefen.Licensing.Core;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Storage;

namespace Brabefen.Licensing.LicenseServer
{
    /// <summary>
    /// The stored licence: the licence service's signed response plus the local used-data count at the
    /// time the licence was set. The signature is checked with the service's RSA public key.
    /// </summary>
    public sealed class LicenseFile : AbstractFile
    {
        private readonly string _rsaPublicKeyXml;
        private LicenseInfoResponse _content;

        public LicenseFile(RegistryDataStorage storage, string rsaPublicKeyXml)
            : base(storage)
        {
            if (storage == null) { throw new ArgumentNullException("storage"); }
            _rsaPublicKeyXml = rsaPublicKeyXml;
        }

        /// <summary>
        /// The licence service's response; setting it takes its used data as the local count.
        /// </summary>
        public LicenseInfoResponse Content
        {
            get { return _content; }
            set
            {
                _content = value;
                UsedData = (value != null && value.License != null) ? value.License.UsedData : 0;
            }
        }

        /// <summary>
        /// The licence data of the content.
        /// </summary>
        public LicenseData License
        {
            get { return _content == null ? null : _content.License; }
        }

        /// <summary>
        /// The local used-data count when the licence was set.
        /// </summary>
        public long UsedData { get; private set; }

        /// <summary>
        /// True when the content carries a valid signature of the licence service.
        /// </summary>
        public bool IsSigned
        {
            get { return IsSignedResponse(_content, _rsaPublicKeyXml); }
        }

        /// <summary>
        /// Reads the stored licence; FileNotFoundException when none is stored.
        /// </summary>
        public override void Load()
        {
            if (!StorageHandler.Exists)
            {
                throw new FileNotFoundException("The license is not stored.");
            }
            StorageHandler.Load();
            LicenseInfoResponse content = Deserialize<LicenseInfoResponse>(StorageHandler.GetValue("Content"));
            if (content == null || content.License == null)
            {
                throw new InvalidLicenseException("The stored license data is not readable.");
            }
            _content = content;
            long usedData;
            UsedData = long.TryParse(StorageHandler.GetValue("UsedData"), NumberStyles.Integer, CultureInfo.InvariantCulture, out usedData) ? usedData : 0;
        }

        public override void Save()
        {
            if (_content == null) { throw new InvalidOperationException("No license data to save."); }
            StorageHandler.SetValue("Content", Serialize(_content));
            StorageHandler.SetValue("UsedData", UsedData.ToString(CultureInfo.InvariantCulture));
            StorageHandler.Save();
        }

        /// <summary>
        /// Checks the response's signature (RSA, SHA-1) over its licence data and issue time.
        /// </summary>
        internal static bool IsSignedResponse(LicenseInfoResponse response, string rsaPublicKeyXml)
        {
            if (response == null || response.License == null || string.IsNullOrEmpty(response.Signature)
                || string.IsNullOrEmpty(rsaPublicKeyXml))
            {
                return false;
            }
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String(response.Signature);
            }
            catch (FormatException)
            {
                return false;
            }
            byte[] data = Encoding.UTF8.GetBytes(Serialize(response.License) + "|"
                + response.Updated.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(rsaPublicKeyXml);
                return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature);
            }
        }

        internal static string Serialize<T>(T value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add(string.Empty, string.Empty);
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value, ns);
            }
            return sb.ToString();
        }

        internal static T Deserialize<T>(string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml)) { return null; }
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
