using System;
using System.Security.Cryptography;
using System.Text;

namespace Cryptography
{
    /// <summary>
    /// Encrypts the database passwords the installer stores for the product services: Base64 of
    /// TripleDES (ECB, PKCS7) over the UTF-8 text, keyed with the MD5 of the product key.
    /// </summary>
    public static class Crypter
    {
        private const string Key = "Brabefen";

        public static string encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (ICryptoTransform encryptor = CreateAlgorithm().CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (ICryptoTransform decryptor = CreateAlgorithm().CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static TripleDESCryptoServiceProvider CreateAlgorithm()
        {
            TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(Key));
            }
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
