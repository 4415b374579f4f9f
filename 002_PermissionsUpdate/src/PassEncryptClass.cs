using System;
using System.Security.Cryptography;
using System.Text;

namespace PermissionsUpdate
{
	/// <summary>
	/// Reads the database password stored by the installer (Cryptography.Crypter.encrypt):
	/// Base64 of TripleDES (ECB, PKCS7) over the UTF-8 text, keyed with the MD5 of the product key.
	/// </summary>
	internal static class PassEncryptClass
	{
		private const string Key = "Brabefen";

		public static string Decrypt(string encrypted)
		{
			byte[] data = Convert.FromBase64String(encrypted);

			using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
			using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
			{
				des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(Key));
				des.Mode = CipherMode.ECB;
				des.Padding = PaddingMode.PKCS7;

				using (ICryptoTransform decryptor = des.CreateDecryptor())
				{
					return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
				}
			}
		}
	}
}
