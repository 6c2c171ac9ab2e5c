using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using TrueSuite.Properties;

namespace TrueSuite.Util
{
    /// <summary>
    /// Encrypts the data that the program hands to the web redirect service in a query string:
    /// AES (Rijndael, 256-bit key, CBC) with a key derived from the redirect pass phrase and salt,
    /// given as URL-encoded Base64. The key material is application settings, so it can follow the
    /// service without a new build.
    /// </summary>
    public class RijndaelSimple
    {
        private const int PasswordIterations = 2;
        private const int KeySize = 256;

        public static string Encrypt(string plainText)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(Settings.Default.RedirectInitVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(Settings.Default.RedirectSaltValue);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(Settings.Default.RedirectPassPhrase, saltValueBytes, "SHA1", PasswordIterations);
            byte[] keyBytes = password.GetBytes(KeySize / 8);

            using (RijndaelManaged symmetricKey = new RijndaelManaged())
            {
                symmetricKey.Mode = CipherMode.CBC;
                using (ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes))
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                    return HttpUtility.UrlEncode(Convert.ToBase64String(memoryStream.ToArray()));
                }
            }
        }
    }
}
