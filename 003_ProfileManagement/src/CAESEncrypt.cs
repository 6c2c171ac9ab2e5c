using System;
using System.IO;
using System.Text;
using System.Security.Principal;
using System.Security;
using System.Security.Cryptography;
using System.Runtime;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using TSLogAdapter;

namespace ProfileManagement
{
    //This Crypto class will Decrypt an object from a file.
    //The key and IV are passed in by the caller.

    public class CAESEncrypt
    {
        private TSLogNet m_objLogger;

        //constructor for the CAESEncrypt class
        public CAESEncrypt()
        {
            try
            {
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch (Exception)
            {
            }
        }


        //Opens the given file and Unencrypts/Deserializes an object using the given KEY and IV.
        // returns true, if the object is retrived and deserialized successfully.
        public bool DecryptObjectFromFile(string strfilename, string strKey, string strIV, 
            out object objDecrypted)
        {
            // Returns false, with objDecrypted left null, in these cases: the file is missing, the
            // key or IV is null or empty, the file is empty, or any step throws.
            bool bRet = false;
            FileStream fileStream = null;
            CryptoStream cryptStream = null;
            RijndaelManaged decRij = null;
            objDecrypted = null;

            try
            {
                m_objLogger.Trace("Entering CAESEncrypt::DecryptObjectFromFile()");

                if (File.Exists(strfilename) && (strKey != null) && (strKey != "") && strKey.Length > 0 
                    && (strIV != null) && (strIV != "") && strIV.Length > 0)
                {
                    fileStream = new FileStream(strfilename, FileMode.Open, FileAccess.Read);

                    // check for file having a length of zero. if so, flag it ass an error and return false.
                    if (fileStream.Length == 0)
                    {
                        // do not assign any value to objDecrypted. return false.
                        bRet = false;
                    }
                    else
                    {
                        byte[] KeyBytes = System.Text.Encoding.ASCII.GetBytes(strKey);
                        // The key length is taken from a default RijndaelManaged instance, which
                        // is 32 bytes (256 bits).
                        byte[] Key = new byte[(new RijndaelManaged().Key).LongLength];

                        //Adjust Key Length.
                        for (long loop = 0; loop < Key.LongLength; loop++)
                        {
                            // The ASCII bytes of strKey repeat to fill the key. For example, with
                            // a 5-character key, Key[5] = KeyBytes[0] and Key[31] = KeyBytes[31 %
                            // 5] = KeyBytes[1]. Characters past the 32nd are ignored, and
                            // non-ASCII characters become '?'.
                            Key[loop] = KeyBytes[loop % KeyBytes.LongLength];
                        }

                        byte[] IVBytes = System.Text.Encoding.ASCII.GetBytes(strIV);
                        byte[] IV = new byte[(new RijndaelManaged().IV).LongLength];

                        for (long loop = 0; loop < IV.LongLength; loop++)
                        {
                            // The IV is filled the same way, to the default block size of 16
                            // bytes.
                            IV[loop] = IVBytes[loop % IVBytes.LongLength];
                        }

                        //Start Decryption.
                        decRij = new RijndaelManaged();
                        decRij.Key = Key;
                        decRij.IV = IV;

                        // Mode and padding are the RijndaelManaged defaults (CBC, PKCS7). The file
                        // can only be read if it was written with the same derived key, IV, mode
                        // and padding.
                        ICryptoTransform decryptor = decRij.CreateDecryptor(decRij.Key, decRij.IV);
                        cryptStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read);

                        BinaryFormatter binFormatter = new BinaryFormatter();

                        // A single object graph is read. The caller must cast it to the expected
                        // type.
                        objDecrypted = binFormatter.Deserialize(
                            cryptStream);

                        bRet = true;
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace(
                   "Exception Occured in CAESEncrypt::DecryptObjectFromFile():", Ex.Message);
            }
            finally
            {
                // Closing the crypto stream also closes the file stream. The later file stream
                // Close covers the paths where no crypto stream was created, such as an empty file
                // or an early exception.
                if (cryptStream != null)
                {
                    cryptStream.Close();
                    cryptStream = null;
                }

                if (decRij != null)
                {
                    // Clear releases the key material held by the algorithm object.
                    decRij.Clear();
                    decRij = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }

                m_objLogger.Trace(
                    "Exiting CAESEncrypt::DecryptObjectFromFile() With bRet =", bRet.ToString());
            }
            
            return bRet;
        }
    }
}
