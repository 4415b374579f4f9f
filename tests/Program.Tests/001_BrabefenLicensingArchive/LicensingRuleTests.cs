/*
 * Tests the rules under the licence jobs directly on LicenseKey, RegistryDataStorage, LicenseFile
 * and LicenseManager, without a signed licence or dialogs. The class serves as its own
 * ILicensingCoreServices and ILicensingSettings, so each LicenseManager it makes reads and writes
 * a registry key used only by this test, with secure storage and no cyclic checking. The
 * stored-licence theory first asks the manager for an offline request to learn the admin, server
 * and key it expects, builds an unsigned licence matching all of them but one, stores it through
 * LicenseFile, and checks that a second manager reports that binding as the reason. Dispose
 * deletes the whole test key after each test.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Brabefen.Licensing.Archive;
using Brabefen.Licensing.LicenseServer;
using Brabefen.Licensing.LicenseServer.Service;
using Brabefen.Licensing.Storage;
using Microsoft.Win32;
using Xunit;
using ServiceStatus = Brabefen.Licensing.LicenseServer.Service.LicenseStatus;
using ServiceType = Brabefen.Licensing.LicenseServer.Service.LicenseType;

namespace Program.Tests.Part001
{
    /// <summary>
    /// The rules the licence jobs rest on, reachable without a signed licence. Registry data under a key of this test only.
    /// </summary>
    public class LicensingRuleTests : IDisposable, ILicensingCoreServices, ILicensingSettings
    {
        const string TestKeyPath = @"SOFTWARE\Program.Tests.001";
        /// <summary>
        /// RegistryDataStorage and the settings take the full HKEY_LOCAL_MACHINE path, while the
        /// direct Registry.LocalMachine calls use the relative TestKeyPath.
        /// </summary>
        static readonly string TestKey = @"HKEY_LOCAL_MACHINE\" + TestKeyPath;

        public void Dispose()
        {
            // False as the second argument makes this no error when a test wrote nothing.
            Registry.LocalMachine.DeleteSubKeyTree(TestKeyPath, false);
        }

        /// <summary>
        /// Dashes are optional and lower case is accepted (second row); 00465 passes the syntax but
        /// not Product.Files; a short last group, a # or letters in the first group fail both; when
        /// the syntax holds, ValueFormatted is the upper-case form with dashes, e.g.
        /// 00466testatestbtestctestd gives 00466-TESTA-TESTB-TESTC-TESTD.
        /// </summary>
        [Theory]
        [InlineData("00466-TESTA-TESTB-TESTC-TESTD", true, true)]
        [InlineData("00466testatestbtestctestd", true, true)]
        [InlineData("00465-TESTA-TESTB-TESTC-TESTD", true, false)]
        [InlineData("00466-TESTA-TESTB-TESTC-TEST", false, false)]
        [InlineData("00466-TESTA-TESTB-TESTC-TEST#", false, false)]
        [InlineData("ABCDE-TESTA-TESTB-TESTC-TESTD", false, false)]
        public void KeySyntax(string key, bool syntax, bool forFiles)
        {
            var licenseKey = new LicenseKey(key);
            Assert.Equal(syntax, licenseKey.IsValid);
            Assert.Equal(forFiles, licenseKey.Validate(Product.Files));
            if (syntax) Assert.Matches("^[0-9]{5}(-[A-Z0-9]{5}){4}$", licenseKey.ValueFormatted);
        }

        [Fact]
        public void RegistryDataStorage_RoundTripsPlainAndSecureValues()
        {
            var plain = new RegistryDataStorage(TestKey, "Plain", false);
            // Before anything is saved the value does not exist, and Load throws
            // FileNotFoundException instead of giving an empty set.
            Assert.False(plain.Exists);
            Assert.Throws<FileNotFoundException>(() => plain.Load());
            plain.SetValue("UsedData", "12");
            // The = and & characters must survive the round trip unchanged; a name never set reads
            // back as null.
            plain.SetValue("Text", "a=b&c");
            plain.Save();
            var plainRead = new RegistryDataStorage(TestKey, "Plain", false);
            Assert.True(plainRead.Exists);
            plainRead.Load();
            Assert.Equal("12", plainRead.GetValue("UsedData"));
            Assert.Equal("a=b&c", plainRead.GetValue("Text"));
            Assert.Null(plainRead.GetValue("Missing"));

            var secure = new RegistryDataStorage(TestKey, "Secure", true);
            secure.SetValue("Password", "s3cret");
            secure.Save();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(TestKeyPath))
                Assert.DoesNotContain("s3cret", (string)key.GetValue("Secure"));
            var secureRead = new RegistryDataStorage(TestKey, "Secure", true);
            secureRead.Load();
            Assert.Equal("s3cret", secureRead.GetValue("Password"));
            // The whole content read back equals what was written.
            Assert.Equal(secure.GetValue(), secureRead.GetValue());
        }

        /// <summary>
        /// Which binding a case breaks; None breaks none, so only the missing signature is left to
        /// refuse the licence.
        /// </summary>
        public enum Break { Product, Admin, Server, Status, Expired, None }

        /// <summary>
        /// A stored licence that breaks one binding is refused with that reason; one that breaks none
        /// is refused for its missing signature.
        /// </summary>
        [Theory]
        [InlineData(Break.Product, "The license is not valid for this product.")]
        [InlineData(Break.Admin, "The license is registered to another administrator account.")]
        [InlineData(Break.Server, "The license is registered to another server.")]
        [InlineData(Break.Status, "The license is not registered (status: Disabled).")]
        [InlineData(Break.Expired, "The license has expired.")]
        [InlineData(Break.None, "The license data signature is not valid.")]
        public void StoredUnsignedLicense_IsRefusedWithTheBrokenRule(Break broken, string reason)
        {
            LicenseInfoRequest request;
            using (var manager = new LicenseManager(this))
            {
                // The request tells which key, product code, admin and server this manager expects
                // on this machine, so the licence built from it matches on everything but the
                // broken field.
                string data = manager.GetOfflineActivationData("00466-TESTA-TESTB-TESTC-TESTD");
                request = (LicenseInfoRequest)new XmlSerializer(typeof(LicenseInfoRequest)).Deserialize(new MemoryStream(Convert.FromBase64String(data)));
            }
            var license = new LicenseData
            {
                Key = request.Key,
                ProductCode = broken == Break.Product ? 465 : request.ProductCode,
                Admin = broken == Break.Admin ? "OTHER\\admin" : request.Admin,
                Server = broken == Break.Server ? "10.0.0.1" : request.Server,
                Status = broken == Break.Status ? ServiceStatus.Disabled : ServiceStatus.Registered,
                Type = ServiceType.Term,
                LicenseExpiration = DateTime.UtcNow.AddDays(broken == Break.Expired ? -1 : 30),
                MaxAllowedSetupVersion = "99.0.0.0",
                LicensedData = -1,
            };
            // Writes to the same value as LicenseRegKeyValueName with secure storage, so the next
            // manager loads exactly this licence.
            var file = new LicenseFile(new RegistryDataStorage(TestKey, "LicenseKey2", true), null);
            file.Content = new LicenseInfoResponse { License = license, Updated = DateTime.UtcNow, Signature = Convert.ToBase64String(new byte[128]) };
            file.Save();

            // A new manager loads the stored licence; the Product to Expired cases are unsigned
            // too, yet report their own reason, so those binding checks take precedence over the
            // signature check; the key is reported even though the licence is refused.
            using (var manager = new LicenseManager(this))
            {
                LicenseInfomation info = manager.GetLicenseInformation();
                Assert.False(info.IsValid);
                Assert.Equal(reason, info.StatusText);
                Assert.Equal(request.Key, info.Key);
            }
        }

        [Fact]
        public void OfflineActivation_RefusesUnreadableTextAndAnActivationRequest()
        {
            using (var manager = new LicenseManager(this))
            {
                string request = manager.GetOfflineActivationData("00466-TESTA-TESTB-TESTC-TESTD");
                // Text that cannot be read fails with a plain Exception whose Data entry
                // LicenseException is true, while a well-formed request, not a response, fails
                // with ArgumentException.
                var notReadable = Assert.Throws<Exception>(() => manager.ActivateOffline("not activation data"));
                Assert.True((bool)notReadable.Data["LicenseException"]);
                Assert.Throws<ArgumentException>(() => manager.ActivateOffline(request));
            }
            // Neither refusal leaves a licence value behind.
            Assert.False(new RegistryDataStorage(TestKey, "LicenseKey2", true).Exists);
        }

        // The licensing settings of these tests: product 466, own registry key, no cyclic checking.
        public ILicensingSettings LicenseSettings => this;
        /// <summary>
        /// Null: there is no converter for old-style keys in these tests.
        /// </summary>
        public ILicensingConverter OldStyleLicensingConverter => null;
        public void Refresh() { }
        /// <summary>
        /// No used data is counted, so data limits cannot be what refuses a licence here.
        /// </summary>
        public int CalculateUsedData(bool reload) => 0;
        public Product Product => Product.Files;
        public int ProductCode => 466;
        public bool EnableDebug => false;
        public string LicenseUser => "pamuser";
        public string LicensePass => "pw";
        public string LicenseServer => "https://license.vendor.example/license/licenseservice.asmx";
        /// <summary>
        /// Points the manager at the test's own key, which Dispose deletes.
        /// </summary>
        public string LicenseRegKeyName => TestKey;
        public string LicenseRegKeyValueName => "LicenseKey2";
        public string LicenseRegKeyOldValueName => "LicenseKey";
        public string LicenseProxyRegValueName => "ProxySettings";
        /// <summary>
        /// Matches the true passed to RegistryDataStorage in the tests, so the manager and the
        /// tests read the same encoded values.
        /// </summary>
        public bool SecureStorage => true;
        /// <summary>
        /// Without cyclic checking a manager does no background checks that could outlive its using
        /// block.
        /// </summary>
        public bool RunCyclicChecking => false;
        public bool RegistryReflectionDisabled => false;
        public Version ProductVersion => new Version(8, 1, 0, 5);
    }
}
