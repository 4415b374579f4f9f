/*
 * Keeps one registry string value in memory as _data. Load fills it from the registry and Save
 * writes it back, decrypting and encrypting it when the storage is secure. Named values live
 * inside that string as &-joined, URI-escaped name=value pairs. GetValue(name) and SetValue
 * reparse the whole string on every call, and SetValue rebuilds it. Nothing reaches the registry
 * until Save. SetValue without a prior Load starts from an empty string, so a later Save replaces
 * any named values already stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Brabefen.Licensing.Storage
{
    /// <summary>
    /// One registry string value ("HKEY_LOCAL_MACHINE\..." key plus value name) holding either a plain
    /// string (GetValue()) or a set of named values (GetValue(name) / SetValue(name, value)).
    /// A secure storage keeps the value AES-encrypted (Base64); the key is derived from the value's location.
    /// SetValue only changes the data in memory; Save writes it.
    /// </summary>
    public class RegistryDataStorage
    {
        /// <summary>
        /// The salt is fixed, so the same location always yields the same AES key and IV.
        /// </summary>
        private static readonly byte[] _salt = Encoding.UTF8.GetBytes("Brabefen.Licensing.Storage");

        private readonly RegistryHive _hive;
        private readonly string _subKey;
        private readonly string _valueName;
        private readonly bool _isSecure;
        /// <summary>
        /// _data starts empty, so GetValue() before Load returns an empty string and GetValue(name)
        /// returns null.
        /// </summary>
        private string _data = string.Empty;

        /// <summary>
        /// If true the 64-bit registry view is used (no redirection to Wow6432Node).
        /// </summary>
        public bool _ReflectionDisabled;

        public RegistryDataStorage(string fullKeyName, string valueName, bool isSecure)
        {
            if (string.IsNullOrEmpty(fullKeyName)) { throw new ArgumentNullException("fullKeyName"); }
            // Splits at the first backslash: "HKLM\Software\X" gives hive "HKLM" and subkey
            // "Software\X". A bare hive name leaves the subkey empty.
            int pos = fullKeyName.IndexOf('\\');
            string hive = pos < 0 ? fullKeyName : fullKeyName.Substring(0, pos);
            _subKey = pos < 0 ? string.Empty : fullKeyName.Substring(pos + 1);
            // Hive names match regardless of case. Any name other than these six spellings throws
            // ArgumentException.
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE": case "HKLM": _hive = RegistryHive.LocalMachine; break;
                case "HKEY_CURRENT_USER": case "HKCU": _hive = RegistryHive.CurrentUser; break;
                case "HKEY_CLASSES_ROOT": _hive = RegistryHive.ClassesRoot; break;
                case "HKEY_USERS": _hive = RegistryHive.Users; break;
                default: throw new ArgumentException("Unknown registry hive: " + hive, "fullKeyName");
            }
            _valueName = valueName;
            _isSecure = isSecure;
        }

        /// <summary>
        /// True when the registry value exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                using (RegistryKey key = OpenKey(false))
                {
                    // Both the key and the value must exist. An empty string value still counts as
                    // present.
                    return key != null && key.GetValue(_valueName) != null;
                }
            }
        }

        /// <summary>
        /// Reads the stored value (decrypted for a secure storage).
        /// </summary>
        public void Load()
        {
            using (RegistryKey key = OpenKey(false))
            {
                object value = key == null ? null : key.GetValue(_valueName);
                if (value == null)
                {
                    throw new FileNotFoundException(string.Format("Registry value '{0}' not found in '{1}'.", _valueName, _subKey));
                }
                // For a secure storage, stored text that is not Base64 throws FormatException from
                // Decrypt. Any exception leaves _data unchanged.
                _data = _isSecure ? Decrypt(value.ToString()) : value.ToString();
            }
        }

        /// <summary>
        /// Writes the data (encrypted for a secure storage), creating the key when needed.
        /// </summary>
        public void Save()
        {
            // CreateSubKey opens the key for writing, creating it and any missing parent keys.
            using (RegistryKey key = OpenKey(true))
            {
                key.SetValue(_valueName, _isSecure ? Encrypt(_data) : _data, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// The whole loaded value.
        /// </summary>
        public string GetValue()
        {
            return _data;
        }

        /// <summary>
        /// A named value, null when it is not set.
        /// </summary>
        public string GetValue(string name)
        {
            string value;
            return Parse().TryGetValue(name, out value) ? value : null;
        }

        public void SetValue(string name, string value)
        {
            // Replaces an existing name or adds a new one, then re-escapes every pair, so "a=1"
            // with SetValue("b", "x y") holds the pairs a=1 and b=x%20y. Escaping stops '&' and
            // '=' inside names and values from splitting the pairs.
            Dictionary<string, string> values = Parse();
            values[name] = value ?? string.Empty;
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in values)
            {
                if (sb.Length > 0) { sb.Append('&'); }
                sb.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
            }
            _data = sb.ToString();
        }

        private Dictionary<string, string> Parse()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Pieces without '=' or with an empty name are dropped, and a repeated name keeps its
            // last value.
            foreach (string pair in (_data ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = pair.IndexOf('=');
                if (pos > 0)
                {
                    values[Uri.UnescapeDataString(pair.Substring(0, pos))] = Uri.UnescapeDataString(pair.Substring(pos + 1));
                }
            }
            return values;
        }

        private RegistryKey OpenKey(bool writable)
        {
            // With _ReflectionDisabled set, the 64-bit view is opened. Otherwise the default view
            // is used, which a 32-bit process sees redirected under Wow6432Node.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(_hive, _ReflectionDisabled ? RegistryView.Registry64 : RegistryView.Default))
            {
                // Opening for reading returns null when the subkey is missing.
                return writable ? baseKey.CreateSubKey(_subKey) : baseKey.OpenSubKey(_subKey, false);
            }
        }

        private SymmetricAlgorithm CreateCipher()
        {
            Aes aes = Aes.Create();
            // Derives bytes with PBKDF2 from the upper-cased subkey, "|" and the value name, using
            // 1000 iterations. The first 32 bytes become the AES-256 key and the next 16 the IV.
            // Data moved to another subkey or value name no longer decrypts. Subkey case makes no
            // difference, but value-name case does.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(_subKey.ToUpperInvariant() + "|" + _valueName, _salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        private string Encrypt(string plain)
        {
            byte[] data = Encoding.UTF8.GetBytes(plain ?? string.Empty);
            using (SymmetricAlgorithm cipher = CreateCipher())
            using (ICryptoTransform transform = cipher.CreateEncryptor())
            {
                // The Aes defaults apply (CBC with PKCS7 padding), so even empty input yields one
                // 16-byte block, which is 24 Base64 characters.
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private string Decrypt(string stored)
        {
            byte[] data = Convert.FromBase64String(stored);
            using (SymmetricAlgorithm cipher = CreateCipher())
            using (ICryptoTransform transform = cipher.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
