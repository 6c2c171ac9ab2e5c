using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace TrueSuite.Util
{
    /// <summary>
    /// Encrypts the data that the program hands to the web redirect service in a query string:
    /// AES (Rijndael, 256-bit key, CBC) with a key derived from the redirect pass phrase and salt,
    /// given as URL-encoded Base64. The key material below is a placeholder: the redirect service's
    /// own values go here.
    /// </summary>
    public class RijndaelSimple
    {
        private const string PassPhrase = "TrueSuite redirect";
        private const string SaltValue = "TrueSuite salt";
        private const string InitVector = "TrueSuiteRedirIV";
        private const int PasswordIterations = 2;
        private const int KeySize = 256;

        public static string Encrypt(string plainText)
        {
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(InitVector);
            byte[] saltValueBytes = Encoding.ASCII.GetBytes(SaltValue);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            PasswordDeriveBytes password = new PasswordDeriveBytes(PassPhrase, saltValueBytes, "SHA1", PasswordIterations);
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
