/*
 * Holds the settings collected for one installable product and converts passwords through a native
 * encryption library. The database fields are filled by reading provider, server, catalog,
 * integrated-security, account and password entries from a ConnectionString; one variant decrypts
 * the password through Cryptography.Crypter first, the other keeps it as written. The static
 * helpers pass UTF-16 bytes to EncryptData or DecryptData, copy the native output buffer into
 * managed memory, and hand the buffer back with ReleaseCryptData in a finally block. Clone returns
 * a shallow copy.
 */
using System;
using InstallationPackage.Wizard;
using SYBEMEX.Installer;
using System.Diagnostics;

namespace InstallationPackage.Common.Wizard
{
    public class ComponentInformation : ICloneable
    {
        #region Fields

        public wizardProducts wizardProduct;

        #endregion

        #region PInvoke

        /// <summary>
        /// The code treats output as a native buffer whose length comes back in outLen, takes a
        /// return of 0 as success, and always returns the pointer through ReleaseCryptData.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PamUtils.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int EncryptData(byte[] pData, uint dwDataLen, ref IntPtr output, ref uint outLen);
        [System.Runtime.InteropServices.DllImport("PamUtils.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern int DecryptData(byte[] pData, uint dwDataLen, ref IntPtr output, ref uint outLen);
        [System.Runtime.InteropServices.DllImport("PamUtils.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void ReleaseCryptData(ref IntPtr p);

        #endregion

        #region Properties

        public string SetupPath { get; set; }

        public string ProductName { get; set; }
        public string ProductDescription { get; set; }
        public string Version { get; set; }
        public string InstallPath { get; set; }
        public string HSMServerSchemaName { get; set; }
        public string HSMServerName { get; set; }
        public string HSMServerStoreName { get; set; }
        public string DefaultRetentionCategory { get; set; }

        public string DatabaseProvider { get; set; }
        public string DatabaseServer { get; set; }
        public string DatabaseName { get; set; }
        public string DatabaseSchema { get; set; }
        public string DatabaseVersion { get; set; }
        public string DatabaseAccount { get; set; }
        public string DatabasePassword { get; set; }

        public string DatabaseConnectionStringSimple { get; set; }
        public string DatabaseConnectionStringSimpleWithoutProvider { get; set; }

        public string DatabaseConnectionString { get; set; }
        public string DatabaseConnectionStringWithoutProvider { get; set; }
        public string DatabaseIntegratedSecurity { get; set; }

        public string SearchProvider { get; set; }
        public string SearchExchangeIndexCacheFolder { get; set; }
        public string SearchFileIndexCacheFolder { get; set; }
        public string SearchCacheDB { get; set; }
        public string SearchServer { get; set; }


        #endregion

        #region Public Methods

        /// <summary>
        /// Case-insensitive: "True", "SSPI" and "Integrated Windows Authentication" all give true,
        /// matching what ConnectionMSSQL writes; "yes", which ConnectionOracle writes, gives false,
        /// as do null and empty.
        /// </summary>
        public bool IsIntegratedWindowsAuthentication()
        {
            return !(string.IsNullOrEmpty(this.DatabaseIntegratedSecurity))
                && (this.DatabaseIntegratedSecurity.ToLower() == "true"
                    || this.DatabaseIntegratedSecurity.ToLower() == "sspi"
                    || this.DatabaseIntegratedSecurity.ToLower() == "integrated windows authentication");
        }

        /// <summary>
        /// Null or empty is never treated as encrypted; otherwise the fixed prefix is compared
        /// culture-invariantly.
        /// </summary>
        static bool IsEncrypted(string text)
        {
            if(String.IsNullOrEmpty(text))
            {
                return false;
            }
            return text.StartsWith("!=!enc!=!", StringComparison.InvariantCulture);
        }

        /// <summary>
        /// Only a byte[] is decrypted; null or any other type returns empty. The result is read as
        /// UTF-16, the encoding the Set helpers use for their input. A non-zero native code or any
        /// exception gives an empty string, and exceptions are traced together with the input
        /// rather than rethrown.
        /// </summary>
        public static string GetPasswordByServerUtil(object text)
        {
            if (text != null &&  text.GetType() == typeof(byte[]))
            {
                int ret = 0;
                uint bufferSize = 0;
                IntPtr output = new IntPtr();
                try
                {
                    byte[] data = (byte[])text;
                    ret = ComponentInformation.DecryptData(data, (uint)data.Length, ref output, ref bufferSize);
                    if (ret == 0)
                    {
                        // The decrypted bytes, as many as the native call reports, are copied
                        // out and read back as UTF-16.
                        byte[] output_binary = new byte[bufferSize];
                        System.Runtime.InteropServices.Marshal.Copy(output, output_binary, 0, output_binary.Length);

                        string result = System.Text.Encoding.Unicode.GetString(output_binary, 0, (int)bufferSize);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("GetPasswordByServerUtil - {0} - {1}", ex.Message, text));
                }
                finally
                {
                    // Runs on every exit, including the return inside try, so the buffer is
                    // released only after its bytes have been copied.
                    ComponentInformation.ReleaseCryptData(ref output);
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Encrypts the UTF-16 bytes of the text and returns the result as a string whose UTF-16
        /// units hold those bytes unchanged; null input or a native failure code yields an empty
        /// string, and an exception is traced and thrown on.
        /// </summary>
        public static string SetPasswordByServerUtil(string text)
        {
            if (text != null)
            {
                int ret = 0;
                uint bufferSize = 0;
                IntPtr output = new IntPtr();
                try
                {
                    byte[] data = System.Text.Encoding.Unicode.GetBytes(text);
                    ret = ComponentInformation.EncryptData(data, (uint)data.Length, ref output, ref bufferSize);
                    // Allocated before the status check; on a non-zero code it is discarded and
                    // the method falls through to the empty result.
                    byte[] output_binary = new byte[bufferSize];
                    if (ret == 0)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(output, output_binary, 0, output_binary.Length);
                        // Copied unit by unit, not decoded, so no byte is dropped or replaced.
                        char[] result_chars = new char[(output_binary.Length + 1) / 2];
                        // For an odd length such as 7 bytes the array has (7 + 1) / 2 = 4 chars,
                        // and BlockCopy fills 7 of their 8 bytes, leaving the final byte zero.
                        Buffer.BlockCopy(output_binary, 0, result_chars, 0, output_binary.Length);
                        string result = new string(result_chars);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("GetPasswordByServerUtil - {0}", ex.Message));
                    // Unlike the byte-array variant, this one rethrows, so the caller sees the
                    // failure.
                    throw;
                }
                finally
                {
                    ComponentInformation.ReleaseCryptData(ref output);
                }

            }
            return string.Empty;
        }

        /// <summary>
        /// Same native encryption as SetPasswordByServerUtil but returns the raw bytes, the form
        /// GetPasswordByServerUtil accepts.
        /// </summary>
        public static byte[] SetPasswordByServerUtilByteArray(string text)
        {
            if (text != null)
            {
                int ret = 0;
                uint bufferSize = 0;
                IntPtr output = new IntPtr();
                try
                {
                    byte[] data = System.Text.Encoding.Unicode.GetBytes(text);
                    ret = ComponentInformation.EncryptData(data, (uint)data.Length, ref output, ref bufferSize);
                    byte[] output_binary = new byte[bufferSize];
                    if (ret == 0)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(output, output_binary, 0, output_binary.Length);
                        return output_binary;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is traced and swallowed, so the caller only sees the null
                    // below.
                    Trace.WriteLine(string.Format("GetPasswordByServerUtil - {0}", ex.Message));
                }
                finally
                {
                    ComponentInformation.ReleaseCryptData(ref output);
                }

            }
            // Null covers null input, a non-zero native code and a swallowed exception alike.
            return null;
        }


        /// <summary>
        /// Falls back to the input itself when Crypter.decrypt throws, so a password stored in
        /// plain text passes through unchanged; null or empty returns empty.
        /// </summary>
        public string GetPassword(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    return Cryptography.Crypter.decrypt(text);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("GetPassword - {0}", ex.Message));
                }
                return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Turns null into empty so every parsed field holds a string.
        /// </summary>
        private string GetValue(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// First non-empty of two values, else empty; with both "Initial Catalog" and "Database"
        /// present, Initial Catalog wins.
        /// </summary>
        private string GetValue(string text, string secondText)
        {
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (!string.IsNullOrEmpty(secondText))
            {
                return secondText;
            }
            return string.Empty;
        }

        /// <summary>
        /// The connection string is stored unchanged, while DatabasePassword receives the decrypted
        /// value from GetPassword.
        /// </summary>
        public void GetInformationFromDatabaseConnectionString(string connectionString)
        {
            DatabaseConnectionString = connectionString;

            ConnectionString constr = new ConnectionString(connectionString);

            DatabaseServer = GetValue(constr["Data Source"]);
            DatabaseName = GetValue(constr["Initial Catalog"], constr["Database"]);
            DatabaseIntegratedSecurity = GetValue(constr["Integrated Security"]);
            DatabaseAccount = GetValue(constr["User Id"]);
            DatabasePassword = GetPassword(constr["Password"]);
            DatabaseProvider = GetValue(constr["Provider"]);

            DatabaseConnectionStringWithoutProvider = constr.ToString(OptionalConnectionStringFields.UserId | OptionalConnectionStringFields.Password | OptionalConnectionStringFields.Catalog);
        }

        /// <summary>
        /// Differs from GetInformationFromDatabaseConnectionString in two ways: the password is
        /// kept as written, and DatabaseProvider is left as it was.
        /// </summary>
        public void GetInformationFromDatabaseConnectionStringCleanPassword(string connectionString)
        {
            DatabaseConnectionString = connectionString;

            ConnectionString constr = new ConnectionString(connectionString);

            DatabaseServer = GetValue(constr["Data Source"]);
            DatabaseName = GetValue(constr["Initial Catalog"], constr["Database"]);
            DatabaseIntegratedSecurity = GetValue(constr["Integrated Security"]);
            DatabaseAccount = GetValue(constr["User Id"]);
            DatabasePassword = GetValue(constr["Password"]);

            DatabaseConnectionStringWithoutProvider = constr.ToString(OptionalConnectionStringFields.UserId | OptionalConnectionStringFields.Password | OptionalConnectionStringFields.Catalog);
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Every property is a string, so a copy's properties can be reassigned without touching
        /// the original.
        /// </summary>
        protected virtual ComponentInformation CloneClass()
        {
            // Use MemberwiseClone to create the new object
            return (ComponentInformation)this.MemberwiseClone();
        }

        Object ICloneable.Clone()
        {
            return this.CloneClass();
        }

        public ComponentInformation Clone()
        {
            return this.CloneClass();
        }
        #endregion

        #region Constructors

        public ComponentInformation(wizardProducts product)
        {
            wizardProduct = product;
        } 

        #endregion
    }
}
