/*
 * Reads and writes the encrypted user-profile file through one shared instance obtained from
 * GetInstance. Save serializes a UserProfileCollection with BinaryFormatter and encrypts it with
 * Rijndael, using a key derived from a fixed GUID string plus the user password. It then wraps the
 * ciphertext in a little-endian header and appends a CRC-32. Load checks the keyword and the CRC.
 * It hands headed files to LoadProfileVersion3, which decrypts them and runs DataBaseUpgrade to
 * bring 3.1–3.5 profiles to 3.6. Files without the keyword go to LoadProfileVersion2, which
 * decrypts a legacy stream, reads its objects by reflection from installed assemblies and converts
 * them through ProfileUpgrade and InternalQLDataUpgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Reflection;
using TSLogAdapter;
using BioLayerAdapter;

namespace ProfileManagement
{
    /// <summary>
    /// Keeps no per-call state beyond the logger and the fixed GUID string. Each method opens and
    /// closes its own streams, so calls do not depend on one another's order, although every caller
    /// of GetInstance shares the same instance.
    /// </summary>
    public class CPMPersistentManager
    {
        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// The constructor is protected, so outside derived classes this is the only way to get an
        /// instance.
        /// </summary>
        public static CPMPersistentManager GetInstance()
        {
            if (CPMPersistentManager.m_objPMPersistentManager == null)
            {
                m_objPMPersistentManager = new CPMPersistentManager();
            }
            return CPMPersistentManager.m_objPMPersistentManager;
        }

        /// <summary>
        /// Entry point for reading a profile file: it picks the format from the first four bytes
        /// and delegates to one of the version loaders. It returns Error when the password is null
        /// or empty, the file does not exist, the file is empty, or any exception is thrown. The
        /// out collection stays null unless the chosen loader sets it.
        /// </summary>
        public UserProfileStatus Load(string strPassword,
                                      string strfilename,
                                      out UserProfileCollection objUserProfileCollection_out)
        {
            UserProfileStatus ret = UserProfileStatus.Error;
            // The language requires the out value to be assigned on every path; setting it here
            // makes null the result of every failure that does not go through a delegate.
            objUserProfileCollection_out = null;
            FileStream fs = null;
            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::Load()");

                // The password is checked before the file is opened because both loaders need it:
                // LoadProfileVersion3 derives the decryption key from it and LoadProfileVersion2
                // compares it with the password stored in the file.
                if ((null != strPassword) &&
                    ("" != strPassword) &&
                    (File.Exists(strfilename)))
                {
                    //Read Profile File Stream
                    fs = new FileStream(strfilename, FileMode.Open, FileAccess.Read);

                    // A zero-length file skips all parsing and leaves ret at Error, since neither
                    // format can be empty.
                    if (0 != fs.Length)
                    {
                        m_objLogger.Trace("Stream created");

                        // lPosition holds the next byte offset to read. Each loop below seeks to
                        // it before ReadByte and then advances it by one, so the header fields are
                        // consumed back to back from offset 0 in the order Save wrote them.
                        long lPosition = 0;
                        // The first four bytes are the format keyword. Under the default unchecked
                        // context a read past the end returns -1, which the byte cast turns into
                        // 0xFF, so a file shorter than four bytes fails the comparison below and
                        // takes the legacy path.
                        byte[] keyTrueSuiteByteArray = new byte[4];
                        for (long i = 0; i < keyTrueSuiteByteArray.LongLength; ++i)
                        {
                            fs.Position = lPosition;
                            keyTrueSuiteByteArray[i] = (byte)fs.ReadByte();
                            ++lPosition;
                        }

                        // Bytes are assembled little-endian, so the lowest offset is least
                        // significant. Save writes 0F 0F 08 00, which yields 0x0F | 0x0F<<8 |
                        // 0x08<<16 | 0x00<<24 = 0x00080F0F here.
                        int keyTrueSuiteValue = (((int)keyTrueSuiteByteArray[3]) << 24) |
                                                (((int)keyTrueSuiteByteArray[2]) << 16) |
                                                (((int)keyTrueSuiteByteArray[1]) << 8) |
                                                ((int)keyTrueSuiteByteArray[0]);

                        // A mismatch is not treated as an error. Files without the keyword are
                        // taken to be the older headerless format and are handed to
                        // LoadProfileVersion2 in the else branch.
                        if (0x00080F0F == keyTrueSuiteValue)
                        {
                            m_objLogger.Trace("Verify Renvinia Keyword Successfully");

                            // Offsets 4..11 hold the head-size field as a 64-bit little-endian
                            // value. Save always writes 44 there, as the bytes 2C 00 00 00 00 00
                            // 00 00.
                            byte[] headSizeByteArray = new byte[8];
                            for (long i = 0; i < headSizeByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                headSizeByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            // Each byte is cast to long before shifting because C# masks int shift
                            // counts to five bits. Shifting an int by 32, 40, 48 or 56 would
                            // therefore wrap around instead of reaching the high bytes.
                            long headSizeValue = (((long)headSizeByteArray[7]) << 56) |
                                                 (((long)headSizeByteArray[6]) << 48) |
                                                 (((long)headSizeByteArray[5]) << 40) |
                                                 (((long)headSizeByteArray[4]) << 32) |
                                                 (((long)headSizeByteArray[3]) << 24) |
                                                 (((long)headSizeByteArray[2]) << 16) |
                                                 (((long)headSizeByteArray[1]) << 8) |
                                                 ((long)headSizeByteArray[0]);
                            m_objLogger.Trace("Head Size = ", headSizeValue.ToString());

                            byte[] majorVersionByteArray = new byte[4];
                            for (long i = 0; i < majorVersionByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                majorVersionByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            // Assembled as uint so that a top byte of 0x80 or more stays a large
                            // positive number in the version comparisons below, instead of turning
                            // negative.
                            uint majorVersionValue = (((uint)majorVersionByteArray[3]) << 24) |
                                                     (((uint)majorVersionByteArray[2]) << 16) |
                                                     (((uint)majorVersionByteArray[1]) << 8) |
                                                     ((uint)majorVersionByteArray[0]);
                            m_objLogger.Trace("MajorVersion = ", majorVersionValue.ToString());

                            // Offsets 16..19 hold the minor version. The five collection fields
                            // and the payload length that follow, up to offset 47, play no part in
                            // routing and are not read here.
                            byte[] minorVersionByteArray = new byte[4];
                            for (long i = 0; i < minorVersionByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                minorVersionByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            uint minorVersionValue = (((uint)minorVersionByteArray[3]) << 24) |
                                                     (((uint)minorVersionByteArray[2]) << 16) |
                                                     (((uint)minorVersionByteArray[1]) << 8) |
                                                     ((uint)minorVersionByteArray[0]);
                            m_objLogger.Trace("MinorVersion = ", minorVersionValue.ToString());

                            // The CRC is in the last four bytes of the file, after the payload, so
                            // the read jumps to Length - 4 instead of continuing from the header.
                            // Example: a 1052-byte file, which is 48 header bytes plus a 1000-byte
                            // payload plus 4, keeps its CRC at offsets 1048..1051.
                            lPosition = fs.Length - 4;
                            byte[] crc32ByteArray = new byte[4];
                            for (long i = 0; i < crc32ByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                crc32ByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            // Uses the same little-endian order as the header, matching how Save
                            // splits the computed CRC into bytes.
                            uint crc32Value = (((uint)crc32ByteArray[3]) << 24) |
                                              (((uint)crc32ByteArray[2]) << 16) |
                                              (((uint)crc32ByteArray[1]) << 8) |
                                              ((uint)crc32ByteArray[0]);
                            m_objLogger.Trace("CRC32 = ", crc32Value.ToString());

                            // Everything before the CRC, header and ciphertext alike, is read from
                            // offset 0 into one buffer for checksumming. For the 1052-byte example
                            // that is 1048 bytes.
                            FileStreamUtilities fsUtilities = new FileStreamUtilities();
                            byte[] headByteArray = new byte[fs.Length - 4];
                            fsUtilities.ReadFromFileStream(fs,
                                                           0,
                                                           headByteArray,
                                                           fs.Length - 4);

                            // Must equal the value Save computed over the same span. Any changed
                            // byte, including one inside the ciphertext, produces
                            // ImportCRCCheckError before decryption is attempted.
                            uint crc32Caluc = CRC32.GetCRC32(headByteArray);
                            m_objLogger.Trace("CaclCRC32 = ", crc32Caluc.ToString());

                            if (crc32Caluc != crc32Value)
                            {
                                // A damaged file never reaches the password stage, so the caller
                                // can tell corruption apart from a wrong password.
                                ret = UserProfileStatus.ImportCRCCheckError;
                            }
                            else
                            {
                                // Only a head size of exactly 44 is accepted, and the versions are
                                // tested field by field: major at least 3 and minor at least 1. A
                                // header with 3 and 6 passes, while one with 4 and 0 is rejected
                                // as an unknown version even though 4.0 is later than 3.1.
                                if ((44 == headSizeValue) &&
                                    (3 <= majorVersionValue) &&
                                    (1 <= minorVersionValue))
                                {
                                    m_objLogger.Trace("Try To Load Profile Version3");
                                    // The stream is closed before delegating because
                                    // LoadProfileVersion3 reopens the same path with its own
                                    // FileStream. Setting fs to null also stops the finally block
                                    // from closing it a second time.
                                    if (null != fs)
                                    {
                                        fs.Close();
                                        fs = null;
                                    }
                                    ret = LoadProfileVersion3(strPassword, strfilename, out objUserProfileCollection_out);
                                }
                                else
                                {
                                    m_objLogger.Trace("Unknown Profile Version");
                                    // A headed file that fails the size or version test is refused
                                    // outright; there is no fallback to the legacy loader for it.
                                    ret = UserProfileStatus.ImportUnknownProfileVersionError;
                                }
                            }
                        }
                        else
                        {
                            m_objLogger.Trace("Verify Renvinia Keyword Failed");
                            // Closed for the same reason as above: the legacy loader opens the
                            // file again itself.
                            if (null != fs)
                            {
                                fs.Close();
                                fs = null;
                            }
                            // LoadProfileVersion2 gets the original path and password and repeats
                            // its own input checks.
                            ret = LoadProfileVersion2(strPassword, strfilename, out objUserProfileCollection_out);
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions are only logged, not rethrown. ret keeps whatever value it had when
                // the exception was thrown, normally Error.
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::Load():", e.Message);
            }
            finally
            {
                // Runs on every path, so a stream opened above is released even when an exception
                // interrupts parsing halfway through the header.
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
                m_objLogger.Trace("Exiting CPMPersistentManager::Load() With eRet = ", ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Writes the collection to strfilename in three passes over the same file. First it
        /// encrypts the serialized object straight into the file, then reads that ciphertext back
        /// into memory, then truncates the file and rewrites it as header + ciphertext + CRC. It
        /// returns Success only after the last pass completes. A null or empty password or file
        /// name returns Error without touching the disk.
        /// </summary>
        public UserProfileStatus Save(UserProfileCollection objUserProfileCollection,
                                      string strPassword,
                                      string strfilename)
        {
            // ret starts at Error and changes only at the very end of the successful path.
            UserProfileStatus ret = UserProfileStatus.Error;
            FileStream fs = null;
            // Declared outside the try so the finally block can close the crypto stream if
            // serialization throws before the explicit close below.
            CryptoStream cs = null;
            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::Save()");

                // The collection argument is not checked here. A null collection makes the
                // serialization or header code throw inside the try, which ends in Error.
                if ((null != strPassword) &&
                    ("" != strPassword) &&
                    (null != strfilename) &&
                    ("" != strfilename))
                {
                    // The suffix test is case-sensitive, so a name ending in .TSD gets a second
                    // extension, and the file written is then the one with .tsd appended.
                    if (!strfilename.EndsWith(".tsd"))
                    {
                        strfilename += ".tsd";
                    }

                    //Create Profile File Stream
                    fs = new FileStream(strfilename, FileMode.Create, FileAccess.Write);

                    //Serialize the UserProfileCollection object
                    SymmetricAlgorithm sa = new RijndaelManaged();
                    // The secret given to PasswordDeriveBytes is the fixed GUID string followed by
                    // the user password, and the salt is that GUID's 16 bytes. LoadProfileVersion3
                    // repeats exactly this derivation, so both inputs and their order must stay in
                    // step with it, or files written here stop decrypting.
                    PasswordDeriveBytes pdb = new PasswordDeriveBytes(m_strencdecguid + strPassword,
                                                                      new Guid(m_strencdecguid).ToByteArray());
                    // PasswordDeriveBytes hands out successive bytes from one derived stream. The
                    // first 16 become the 128-bit key and the next BlockSize/8 become the IV,
                    // which is 16 with RijndaelManaged's default 128-bit block. Swapping the two
                    // calls would swap key and IV and break every existing file.
                    byte[] key = pdb.GetBytes(16);
                    byte[] iv = pdb.GetBytes(sa.BlockSize / 8);
                    ICryptoTransform Encryptor = sa.CreateEncryptor(key, iv);
                    // The CryptoStream writes ciphertext directly into the newly created file, so
                    // this first pass leaves only encrypted bytes on disk.
                    cs = new CryptoStream(fs, Encryptor, CryptoStreamMode.Write);
                    // BinaryFormatter records the type names of the whole object graph. These are
                    // the names the loaders' serialization binders must later resolve.
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Serialize(cs, objUserProfileCollection);
                    // Closing the CryptoStream flushes the final padded block and also closes the
                    // underlying file stream. It has to happen before the read-back below, or the
                    // last block would be missing from the captured bytes. The following close of
                    // fs then acts on a stream that is already closed.
                    if (null != cs)
                    {
                        cs.Close();
                        cs = null;
                    }
                    if (null != fs)
                    {
                        fs.Close();
                        fs = null;
                    }

                    //Read Serialized Data from the File
                    fs = new FileStream(strfilename, FileMode.Open, FileAccess.Read);
                    FileStreamUtilities fsUtilities = new FileStreamUtilities();
                    // At this point the whole file is ciphertext, so its full length becomes the
                    // payload size stored in the header.
                    byte[] metaDataByteArray = new byte[fs.Length];
                    fsUtilities.ReadFromFileStream(fs,
                                                   0,
                                                   metaDataByteArray,
                                                   fs.Length);
                    // Released so that the next open can use FileMode.Truncate on the same path.
                    if (null != fs)
                    {
                        fs.Close();
                        fs = null;
                    }


                    //Write New Profile File
                    fs = new FileStream(strfilename, FileMode.Truncate, FileAccess.ReadWrite);

                    //Renvinia Keyword
                    long length = 0;
                    // Truncate reopened the file empty. From here length is both the next write
                    // offset and the running file size. The keyword bytes 0F 0F 08 00 are what
                    // Load reassembles little-endian into 0x00080F0F.
                    byte[] keyTrueSuiteByteArray = new byte[4];
                    keyTrueSuiteByteArray[0] = 0x0F;
                    keyTrueSuiteByteArray[1] = 0x0F;
                    keyTrueSuiteByteArray[2] = 0x08;
                    keyTrueSuiteByteArray[3] = 0x00;
                    for (long i = 0; i < keyTrueSuiteByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(keyTrueSuiteByteArray[i]);
                        ++length;
                    }

                    byte[] headSizeByteArray = new byte[8];
                    // The head size is a fixed 44 that Load tests for. It is written as eight
                    // little-endian bytes: 2C followed by seven zero bytes.
                    long headSizeValue = 44;
                    // In each line the shift happens before the mask because >> binds tighter than
                    // &. So byte 7 takes bits 56..63 and byte 0 takes bits 0..7.
                    headSizeByteArray[7] = (byte)(headSizeValue >> 56 & 0xFF);
                    headSizeByteArray[6] = (byte)(headSizeValue >> 48 & 0xFF);
                    headSizeByteArray[5] = (byte)(headSizeValue >> 40 & 0xFF);
                    headSizeByteArray[4] = (byte)(headSizeValue >> 32 & 0xFF);
                    headSizeByteArray[3] = (byte)(headSizeValue >> 24 & 0xFF);
                    headSizeByteArray[2] = (byte)(headSizeValue >> 16 & 0xFF);
                    headSizeByteArray[1] = (byte)(headSizeValue >> 8 & 0xFF);
                    headSizeByteArray[0] = (byte)(headSizeValue & 0xFF);
                    for (long i = 0; i < headSizeByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(headSizeByteArray[i]);
                        ++length;
                    }

                    // Offsets 12..15 hold the collection's major version. For a value of 3 the
                    // bytes are 03 00 00 00.
                    byte[] majorVersionByteArray = new byte[4];
                    majorVersionByteArray[3] = (byte)(objUserProfileCollection.MajorVersion >> 24 & 0xFF);
                    majorVersionByteArray[2] = (byte)(objUserProfileCollection.MajorVersion >> 16 & 0xFF);
                    majorVersionByteArray[1] = (byte)(objUserProfileCollection.MajorVersion >> 8 & 0xFF);
                    majorVersionByteArray[0] = (byte)(objUserProfileCollection.MajorVersion & 0xFF);
                    for (long i = 0; i < majorVersionByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(majorVersionByteArray[i]);
                        ++length;
                    }

                    // Offsets 16..19 hold the minor version. Load accepts the file only if this is
                    // at least 1 while the major version is at least 3.
                    byte[] minorVersionByteArray = new byte[4];
                    minorVersionByteArray[3] = (byte)(objUserProfileCollection.MinorVersion >> 24 & 0xFF);
                    minorVersionByteArray[2] = (byte)(objUserProfileCollection.MinorVersion >> 16 & 0xFF);
                    minorVersionByteArray[1] = (byte)(objUserProfileCollection.MinorVersion >> 8 & 0xFF);
                    minorVersionByteArray[0] = (byte)(objUserProfileCollection.MinorVersion & 0xFF);
                    for (long i = 0; i < minorVersionByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(minorVersionByteArray[i]);
                        ++length;
                    }

                    // Offsets 20..39 hold five four-byte little-endian fields in this order:
                    // runtime type, BioSDK ID, Interanl, custom ID and product code.
                    // LoadProfileVersion3 reads them back in the same order.
                    byte[] runtimeTypeByteArray = new byte[4];
                    runtimeTypeByteArray[3] = (byte)(objUserProfileCollection.RuntimeType >> 24 & 0xFF);
                    runtimeTypeByteArray[2] = (byte)(objUserProfileCollection.RuntimeType >> 16 & 0xFF);
                    runtimeTypeByteArray[1] = (byte)(objUserProfileCollection.RuntimeType >> 8 & 0xFF);
                    runtimeTypeByteArray[0] = (byte)(objUserProfileCollection.RuntimeType & 0xFF);
                    for (long i = 0; i < runtimeTypeByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(runtimeTypeByteArray[i]);
                        ++length;
                    }

                    // Offsets 24..27.
                    byte[] biosdkIDByteArray = new byte[4];
                    biosdkIDByteArray[3] = (byte)(objUserProfileCollection.BioSDKID >> 24 & 0xFF);
                    biosdkIDByteArray[2] = (byte)(objUserProfileCollection.BioSDKID >> 16 & 0xFF);
                    biosdkIDByteArray[1] = (byte)(objUserProfileCollection.BioSDKID >> 8 & 0xFF);
                    biosdkIDByteArray[0] = (byte)(objUserProfileCollection.BioSDKID & 0xFF);
                    for (long i = 0; i < biosdkIDByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(biosdkIDByteArray[i]);
                        ++length;
                    }

                    // Offsets 28..31.
                    byte[] internalByteArray = new byte[4];
                    internalByteArray[3] = (byte)(objUserProfileCollection.Interanl >> 24 & 0xFF);
                    internalByteArray[2] = (byte)(objUserProfileCollection.Interanl >> 16 & 0xFF);
                    internalByteArray[1] = (byte)(objUserProfileCollection.Interanl >> 8 & 0xFF);
                    internalByteArray[0] = (byte)(objUserProfileCollection.Interanl & 0xFF);
                    for (long i = 0; i < internalByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(internalByteArray[i]);
                        ++length;
                    }


                    // Offsets 32..35.
                    byte[] customIDByteArray = new byte[4];
                    customIDByteArray[3] = (byte)(objUserProfileCollection.CustomID >> 24 & 0xFF);
                    customIDByteArray[2] = (byte)(objUserProfileCollection.CustomID >> 16 & 0xFF);
                    customIDByteArray[1] = (byte)(objUserProfileCollection.CustomID >> 8 & 0xFF);
                    customIDByteArray[0] = (byte)(objUserProfileCollection.CustomID & 0xFF);
                    for (long i = 0; i < customIDByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(customIDByteArray[i]);
                        ++length;
                    }

                    // Offsets 36..39, the last of the fixed-width header fields.
                    byte[] productCodeByteArray = new byte[4];
                    productCodeByteArray[3] = (byte)(objUserProfileCollection.ProductCode >> 24 & 0xFF);
                    productCodeByteArray[2] = (byte)(objUserProfileCollection.ProductCode >> 16 & 0xFF);
                    productCodeByteArray[1] = (byte)(objUserProfileCollection.ProductCode >> 8 & 0xFF);
                    productCodeByteArray[0] = (byte)(objUserProfileCollection.ProductCode & 0xFF);
                    for (long i = 0; i < productCodeByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(productCodeByteArray[i]);
                        ++length;
                    }

                    // Offsets 40..47 hold the payload length as a 64-bit little-endian count, so
                    // the ciphertext always starts at offset 48. Example: a 1000-byte payload is
                    // 0x3E8, written as E8 03 followed by six zero bytes. LoadProfileVersion3
                    // reads this count to know how many bytes to decrypt.
                    byte[] bufferSizeByteArray = new byte[8];
                    long bufferSizeValue = metaDataByteArray.LongLength;
                    bufferSizeByteArray[7] = (byte)(bufferSizeValue >> 56 & 0xFF);
                    bufferSizeByteArray[6] = (byte)(bufferSizeValue >> 48 & 0xFF);
                    bufferSizeByteArray[5] = (byte)(bufferSizeValue >> 40 & 0xFF);
                    bufferSizeByteArray[4] = (byte)(bufferSizeValue >> 32 & 0xFF);
                    bufferSizeByteArray[3] = (byte)(bufferSizeValue >> 24 & 0xFF);
                    bufferSizeByteArray[2] = (byte)(bufferSizeValue >> 16 & 0xFF);
                    bufferSizeByteArray[1] = (byte)(bufferSizeValue >> 8 & 0xFF);
                    bufferSizeByteArray[0] = (byte)(bufferSizeValue & 0xFF);
                    for (long i = 0; i < bufferSizeByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(bufferSizeByteArray[i]);
                        ++length;
                    }

                    // The ciphertext from the first pass is copied unchanged after the header; it
                    // is not encrypted a second time.
                    fsUtilities.WriteToFileStream(fs,
                                                  length,
                                                  metaDataByteArray);
                    // length now equals 48 plus the payload size, for example 1048 for a 1000-byte
                    // payload. That is exactly the span the CRC covers.
                    length += metaDataByteArray.LongLength;

                    // The stream was opened ReadWrite so the bytes just written can be read back
                    // from offset 0. The CRC therefore covers the keyword, every header field, the
                    // size field and the ciphertext.
                    byte[] headByteArray = new byte[length];
                    fsUtilities.ReadFromFileStream(fs,
                                                   0,
                                                   headByteArray,
                                                   length);

                    // The 32-bit CRC is appended little-endian as the last four bytes, making the
                    // file length + 4 bytes long. Load recomputes it over every byte before these
                    // four.
                    uint crc32Value = CRC32.GetCRC32(headByteArray);
                    byte[] crc32ByteArray = new byte[4];
                    crc32ByteArray[3] = (byte)(crc32Value >> 24 & 0xFF);
                    crc32ByteArray[2] = (byte)(crc32Value >> 16 & 0xFF);
                    crc32ByteArray[1] = (byte)(crc32Value >> 8 & 0xFF);
                    crc32ByteArray[0] = (byte)(crc32Value & 0xFF);
                    for (long i = 0; i < crc32ByteArray.LongLength; ++i)
                    {
                        fs.Position = length;
                        fs.WriteByte(crc32ByteArray[i]);
                        ++length;
                    }

                    // Closing flushes any bytes still buffered, so the CRC is only certain to be
                    // in the file after this call.
                    if (null != fs)
                    {
                        fs.Close();
                        fs = null;
                    }
                    // Set only after every write has finished and the stream is closed. An
                    // exception at any earlier step leaves Error.
                    ret = UserProfileStatus.Success;
                }
            }
            catch (System.Exception e)
            {
                // Failures are logged and turned into the Error status instead of being rethrown
                // to the caller.
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::Save():", e.Message);
            }
            finally
            {
                // cs is normally already null at this point. This only releases it when
                // serialization or encryption threw before the explicit close.
                if (null != cs)
                {
                    cs.Close();
                    cs = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
                m_objLogger.Trace("Exiting CPMPersistentManager::Save() With eRet = ", ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Reads a file that Load has already checked for keyword and CRC. It walks the header
        /// field by field, copies the payload whose length is stored at offset 40, decrypts it with
        /// the same key derivation Save uses and deserializes a UserProfileCollection. Any
        /// exception from decryption or deserialization is reported as ImportPasswordError. On
        /// success the collection goes through DataBaseUpgrade. Being private, it is called only
        /// from Load, which closes its own stream first.
        /// </summary>
        private UserProfileStatus LoadProfileVersion3(string strPassword,
                                                      string strfilename,
                                                      out UserProfileCollection objUserProfileCollection_out)
        {
            UserProfileStatus ret = UserProfileStatus.Error;
            objUserProfileCollection_out = null;
            FileStream fs = null;
            CryptoStream cs = null;
            // Creation order is fs, then ms, then cs, and the finally block releases them in the
            // reverse order.
            MemoryStream ms = null;

            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::LoadProfileVersion3()");

                // Repeats Load's guard because this method reopens the file itself instead of
                // receiving Load's stream.
                if ((null != strPassword) &&
                    ("" != strPassword) &&
                    (File.Exists(strfilename)))
                {
                    //Read Profile File Stream
                    fs = new FileStream(strfilename, FileMode.Open, FileAccess.Read);

                    // A zero-length file leaves ret at Error.
                    if (0 != fs.Length)
                    {
                        m_objLogger.Trace("Stream created");

                        // Header parsing mirrors Save's write order exactly. Each field is read at
                        // lPosition, which advances by the field's width, so lPosition reaches 48
                        // just before the payload.
                        long lPosition = 0;
                        byte[] keyTrueSuiteByteArray = new byte[4];
                        for (long i = 0; i < keyTrueSuiteByteArray.LongLength; ++i)
                        {
                            fs.Position = lPosition;
                            keyTrueSuiteByteArray[i] = (byte)fs.ReadByte();
                            ++lPosition;
                        }

                        int keyTrueSuiteValue = (((int)keyTrueSuiteByteArray[3]) << 24) |
                                                (((int)keyTrueSuiteByteArray[2]) << 16) |
                                                (((int)keyTrueSuiteByteArray[1]) << 8) |
                                                ((int)keyTrueSuiteByteArray[0]);

                        // Load has already matched this keyword. If it fails here anyway, nothing
                        // is decoded and ret stays Error.
                        if (0x00080F0F == keyTrueSuiteValue)
                        {
                            m_objLogger.Trace("Verify Renvinia Keyword Successfully");

                            // Offsets 4..11: head size, assembled with the same long shifts as in
                            // Load.
                            byte[] headSizeByteArray = new byte[8];
                            for (long i = 0; i < headSizeByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                headSizeByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }
                            long headSizeValue = (((long)headSizeByteArray[7]) << 56) |
                                                 (((long)headSizeByteArray[6]) << 48) |
                                                 (((long)headSizeByteArray[5]) << 40) |
                                                 (((long)headSizeByteArray[4]) << 32) |
                                                 (((long)headSizeByteArray[3]) << 24) |
                                                 (((long)headSizeByteArray[2]) << 16) |
                                                 (((long)headSizeByteArray[1]) << 8) |
                                                 ((long)headSizeByteArray[0]);
                            m_objLogger.Trace("Head Size = ", headSizeValue.ToString());

                            // Offsets 12..15: major version.
                            byte[] majorVersionByteArray = new byte[4];
                            for (long i = 0; i < majorVersionByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                majorVersionByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            uint majorVersionValue = (((uint)majorVersionByteArray[3]) << 24) |
                                                     (((uint)majorVersionByteArray[2]) << 16) |
                                                     (((uint)majorVersionByteArray[1]) << 8) |
                                                     ((uint)majorVersionByteArray[0]);
                            m_objLogger.Trace("MajorVersion = ", majorVersionValue.ToString());

                            // Offsets 16..19: minor version.
                            byte[] minorVersionByteArray = new byte[4];
                            for (long i = 0; i < minorVersionByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                minorVersionByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            uint minorVersionValue = (((uint)minorVersionByteArray[3]) << 24) |
                                                     (((uint)minorVersionByteArray[2]) << 16) |
                                                     (((uint)minorVersionByteArray[1]) << 8) |
                                                     ((uint)minorVersionByteArray[0]);
                            m_objLogger.Trace("MinorVersion = ", minorVersionValue.ToString());

                            // Offsets 20..23: runtime type, assembled as a signed int.
                            byte[] runtimeTypeByteArray = new byte[4];
                            for (long i = 0; i < runtimeTypeByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                runtimeTypeByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            int runtimeTypeValue = (((int)runtimeTypeByteArray[3]) << 24) |
                                                   (((int)runtimeTypeByteArray[2]) << 16) |
                                                   (((int)runtimeTypeByteArray[1]) << 8) |
                                                   ((int)runtimeTypeByteArray[0]);
                            m_objLogger.Trace("RuntimeType = ", runtimeTypeValue.ToString());

                            // Offsets 24..27: BioSDK ID.
                            byte[] biosdkIDByteArray = new byte[4];
                            for (long i = 0; i < biosdkIDByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                biosdkIDByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            int biosdkIDValue = (((int)biosdkIDByteArray[3]) << 24) |
                                                (((int)biosdkIDByteArray[2]) << 16) |
                                                (((int)biosdkIDByteArray[1]) << 8) |
                                                ((int)biosdkIDByteArray[0]);
                            m_objLogger.Trace("BioSDKID = ", biosdkIDValue.ToString());

                            // Offsets 28..31.
                            byte[] internalByteArray = new byte[4];
                            for (long i = 0; i < internalByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                internalByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            uint internalValue = (((uint)internalByteArray[3]) << 24) |
                                                 (((uint)internalByteArray[2]) << 16) |
                                                 (((uint)internalByteArray[1]) << 8) |
                                                 ((uint)internalByteArray[0]);
                            m_objLogger.Trace("Interanl = ", internalValue.ToString());

                            // Offsets 32..35: custom ID.
                            byte[] customIDByteArray = new byte[4];
                            for (long i = 0; i < customIDByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                customIDByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            int customIDValue = (((int)customIDByteArray[3]) << 24) |
                                                (((int)customIDByteArray[2]) << 16) |
                                                (((int)customIDByteArray[1]) << 8) |
                                                ((int)customIDByteArray[0]);
                            m_objLogger.Trace("CustomID = ", customIDValue.ToString());

                            // Offsets 36..39: product code.
                            byte[] productCodeByteArray = new byte[4];
                            for (long i = 0; i < productCodeByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                productCodeByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }

                            int productCodeValue = (((int)productCodeByteArray[3]) << 24) |
                                                   (((int)productCodeByteArray[2]) << 16) |
                                                   (((int)productCodeByteArray[1]) << 8) |
                                                   ((int)productCodeByteArray[0]);
                            m_objLogger.Trace("ProductCode = ", productCodeValue.ToString());


                            // Offsets 40..47: payload length in bytes, which Save set to the
                            // ciphertext size.
                            byte[] bufferSizeByteArray = new byte[8];
                            for (long i = 0; i < bufferSizeByteArray.LongLength; ++i)
                            {
                                fs.Position = lPosition;
                                bufferSizeByteArray[i] = (byte)fs.ReadByte();
                                ++lPosition;
                            }
                            long bufferSizeValue = (((long)bufferSizeByteArray[7]) << 56) |
                                                   (((long)bufferSizeByteArray[6]) << 48) |
                                                   (((long)bufferSizeByteArray[5]) << 40) |
                                                   (((long)bufferSizeByteArray[4]) << 32) |
                                                   (((long)bufferSizeByteArray[3]) << 24) |
                                                   (((long)bufferSizeByteArray[2]) << 16) |
                                                   (((long)bufferSizeByteArray[1]) << 8) |
                                                   ((long)bufferSizeByteArray[0]);
                            m_objLogger.Trace("MetaData Size = ", bufferSizeValue.ToString());

                            FileStreamUtilities fsUtilities = new FileStreamUtilities();
                            // The buffer is sized from the stored length instead of the file
                            // length. Load's CRC check has already covered these header bytes
                            // before this method runs.
                            byte[] metaDataByteArray = new byte[bufferSizeValue];
                            fsUtilities.ReadFromFileStream(fs,
                                                           lPosition,
                                                           metaDataByteArray,
                                                           bufferSizeValue);

                            // lPosition now points at the CRC, at 48 plus the payload length.
                            lPosition += bufferSizeValue;

                            // Decryption reads from this in-memory copy instead of the file, so
                            // the trailing CRC bytes never enter the CryptoStream.
                            ms = new MemoryStream(metaDataByteArray);
                            ms.Position = 0;


                            // Must reproduce Save's derivation byte for byte: the GUID string plus
                            // the password as the secret, the GUID bytes as salt, the first 16
                            // derived bytes as key and the next 16 as IV.
                            SymmetricAlgorithm sa = new RijndaelManaged();
                            PasswordDeriveBytes pdb = new PasswordDeriveBytes(m_strencdecguid + strPassword,
                                                                              new Guid(m_strencdecguid).ToByteArray());
                            byte[] key = pdb.GetBytes(16);
                            byte[] iv = pdb.GetBytes(sa.BlockSize / 8);
                            ICryptoTransform Encryptor = sa.CreateDecryptor(key, iv);
                            cs = new CryptoStream(ms, Encryptor, CryptoStreamMode.Read);

                            BinaryFormatter bf = new BinaryFormatter();
                            // The binder is built with the assembly that defines
                            // UserProfileCollection. BinaryFormatter consults it to map each
                            // serialized type name to a type.
                            bf.Binder = new CProfileSerializationBinder(typeof(UserProfileCollection).Assembly);
                            UserProfileCollection userprofilecollection = null;
                            // The inner try separates decryption and deserialization failures,
                            // reported as ImportPasswordError, from other failures, which reach
                            // the outer catch and stay Error.
                            try
                            {
                                // With a wrong password the derived key is different, so the
                                // padding check or deserialization normally throws here. A wrong
                                // type throws at the cast.
                                userprofilecollection = (UserProfileCollection)bf.Deserialize(cs);
                            }
                            catch (System.Exception e)
                            {
                                m_objLogger.Trace("Exception Occured in Deserialize:", e.Message);
                                userprofilecollection = null;
                                // cs is dropped without being closed, so the finally block skips
                                // it; ms and fs are still closed there.
                                cs = null;
                                ret = UserProfileStatus.ImportPasswordError;
                            }

                            // If Deserialize returned null without throwing, ret is still Error.
                            // If it threw, ret was already set to ImportPasswordError in the
                            // catch.
                            if (null != userprofilecollection)
                            {
                                UserProfileCollection userprofilecollectionupgrade = null;
                                // DataBaseUpgrade returns false both when nothing needs upgrading
                                // and when it fails. In either case the collection as deserialized
                                // is returned.
                                if (true == DataBaseUpgrade(userprofilecollection, out userprofilecollectionupgrade))
                                {
                                    m_objLogger.Trace("Upgrade successfully");
                                }
                                else
                                {
                                    m_objLogger.Trace("Don't Need Upgrade");
                                    userprofilecollectionupgrade = userprofilecollection;
                                }

                                // The upgraded collection exists only in memory; this method does
                                // not write it back to the file.
                                objUserProfileCollection_out = userprofilecollectionupgrade;
                                ret = UserProfileStatus.Success;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::LoadProfileVersion3():", e.Message);
            }
            finally
            {
                // Each stream is null-checked because, depending on the path taken, any of them
                // may not have been created.
                if (null != cs)
                {
                    cs.Close();
                    cs = null;
                }
                if (null != ms)
                {
                    ms.Close();
                    ms = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
                m_objLogger.Trace("Exiting CPMPersistentManager::LoadProfileVersion3() With eRet = ", ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Brings a deserialized collection of version-3 profiles up to 3.6. It returns true with a
        /// new collection when at least one profile was converted. Each profile is edited in place
        /// and that same object is added to upgradeUserCollection, so the input collection's
        /// profiles change too. Profiles at 3.1 through 3.5 get version-specific changes. The first
        /// 3.6 profile met stops the loop and makes the result false. Profiles at any other version
        /// are not added.
        /// </summary>
        private bool DataBaseUpgrade(UserProfileCollection preUserCollection,
                                     out UserProfileCollection upgradeUserCollection)
        {
            bool ret = false;
            upgradeUserCollection = null;
            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::DataBaseUpgrade()");

                // A null or empty collection needs no work and returns false, so the caller keeps
                // the original.
                if ((null != preUserCollection) && (0 < preUserCollection.UserProfiles.Count))
                {
                    m_objLogger.Trace("Start to Get All Users");
                    // One BioLayer and one result string serve every website below. website is
                    // overwritten by each successful GetTLDFromHostName call and read only in that
                    // case.
                    BioLayer mBioLayer = new BioLayer();
                    string website = "";

                    upgradeUserCollection = new UserProfileCollection();
                    // The foreach casts every element to UserProfileVersion3. An element of
                    // another type throws, and the method returns whatever ret held at that
                    // moment.
                    foreach (UserProfileVersion3 preUser in preUserCollection.UserProfiles)
                    {
                        // 3.1 branch. It has the widest set of changes, and the later branches
                        // drop steps one by one, so the profile's version alone decides which
                        // fields are reset.
                        if ((3 == preUser.MajorVersion) && (1 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.1");

                            //Version 3.1 upgrade to Version 3.6
                            preUser.MajorVersion = 3;
                            preUser.MinorVersion = 6;

                            // Websites are rebuilt only when the profile has a WDS part with at
                            // least one website. That WDS part is marked 3.4 in every branch that
                            // rebuilds.
                            if ((null != preUser.WDSUser) && (0 < preUser.WDSUser.WebsitesCount))
                            {
                                preUser.WDSUser.MajorVersion = 3;
                                preUser.WDSUser.MinorVersion = 4;

                                ArrayList websitesPreList = null;
                                ArrayList profilesPreList = null;
                                WDSWebsiteVersion3 websiteTemp = null;
                                WDSProfileVersion3 profileTemp = null;
                                // GetAllWebsites and GetAllProfiles report success with 1. Any
                                // other return value skips the rebuild for that user or that site.
                                if (1 == preUser.WDSUser.GetAllWebsites(out websitesPreList))
                                {
                                    foreach (WDSWebsiteVersion3 website31 in websitesPreList)
                                    {
                                        // Each site is copied into a fresh WDSWebsiteVersion3. For
                                        // domains not ending in .exe, compared in lower case, the
                                        // domain is replaced by the string GetTLDFromHostName
                                        // returns when that call succeeds. Otherwise the stored
                                        // domain is kept.
                                        websiteTemp = new WDSWebsiteVersion3();
                                        websiteTemp.Domain = website31.Domain;
                                        if ((!website31.Domain.ToLower().EndsWith(".exe")) &&
                                            (mBioLayer.GetTLDFromHostName(website31.Domain, ref website)))
                                        {
                                            websiteTemp.Domain = website;
                                        }
                                        websiteTemp.SOAccount = website31.SOAccount;

                                        if (1 == website31.GetAllProfiles(out profilesPreList))
                                        {
                                            foreach (WDSProfileVersion3 profile31 in profilesPreList)
                                            {
                                                // Profiles are copied field by field into new
                                                // objects, and SyncGuid starts empty in every
                                                // branch.
                                                profileTemp = new WDSProfileVersion3();
                                                profileTemp.Account = profile31.Account;
                                                profileTemp.Password = profile31.Password;
                                                profileTemp.FormId = profile31.FormId;
                                                profileTemp.FullAddr = profile31.FullAddr;
                                                // unchecked((uint)-1) is 0xFFFFFFFF, that is
                                                // 4294967295. This is the same value ProfileUpgrade
                                                // gives converted version-2 profiles; the 3.2 to 3.5
                                                // branches keep the stored OTPBound instead.
                                                profileTemp.OTPBound = unchecked((uint)-1);
                                                profileTemp.SyncGuid = "";
                                                websiteTemp.AddProfile(profileTemp);
                                            }
                                        }
                                        // The old entry is removed by its original domain. The
                                        // rebuilt one is added only if that removal returned 1, so
                                        // a site whose removal fails keeps its old entry
                                        // unconverted.
                                        if (1 == preUser.WDSUser.DeleteWebsite(website31.Domain))
                                        {
                                            preUser.WDSUser.AddWebsite(websiteTemp);
                                        }
                                    }
                                }
                            }

                            // The EDS part is marked 3.4 and the listed settings are reset to
                            // fixed values. The 3.1 and 3.2 branches also clear the avatar image,
                            // which the 3.3 and 3.4 branches leave alone.
                            if (null != preUser.EDSUser)
                            {
                                preUser.EDSUser.MajorVersion = 3;
                                preUser.EDSUser.MinorVersion = 4;
                                preUser.EDSUser.IsAvatarImageExist = false;
                                preUser.EDSUser.AvatarImageData = null;
                                preUser.EDSUser.Country = "";
                                preUser.EDSUser.ZIP = "";
                                preUser.EDSUser.IsLaunchSiteEnabled = 1;
                                preUser.EDSUser.IsAlwaysRememberPWDEnabled = 0;
                                preUser.EDSUser.SyncIDAccount = "";
                                preUser.EDSUser.SyncIDPassword = "";
                                preUser.EDSUser.SyncIDIsSecured = 0;
                                preUser.EDSUser.SyncIDIsLogoned = 0;
                                preUser.EDSUser.SyncIDIsActive = 0;
                            }

                            // Shortcuts are rebuilt into a new SDSUserVersion3 only when
                            // GetAllWebShortcuts returns a positive count. With none, the existing
                            // SDS part is kept unchanged.
                            if (null != preUser.SDSUser)
                            {
                                ArrayList webshortcutPreList = new ArrayList();
                                if (0 < preUser.SDSUser.GetAllWebShortcuts(out webshortcutPreList))
                                {
                                    SDSUserVersion3 sdsUserVersion3 = new SDSUserVersion3();
                                    SDSWebShortcutVersion3 webshortcutTemp = null;
                                    foreach (SDSWebShortcutVersion3 webshortcutPre in webshortcutPreList)
                                    {
                                        // In the 3.1 and 3.2 branches, entries whose IsPreloaded
                                        // is 1 are dropped. The remaining ones are copied with
                                        // IsLocalize forced to 1 and Ratio set to 1.
                                        if (1 != webshortcutPre.IsPreloaded)
                                        {
                                            webshortcutTemp = new SDSWebShortcutVersion3();
                                            webshortcutTemp.Url = webshortcutPre.Url;
                                            webshortcutTemp.FullAddr = webshortcutPre.FullAddr;
                                            webshortcutTemp.IconRef = webshortcutPre.IconRef;
                                            webshortcutTemp.Tip = webshortcutPre.Tip;
                                            webshortcutTemp.Guid = webshortcutPre.Guid;
                                            webshortcutTemp.IsShowed = webshortcutPre.IsShowed;
                                            webshortcutTemp.IsPreloaded = webshortcutPre.IsPreloaded;
                                            webshortcutTemp.IsLocalize = 1;
                                            webshortcutTemp.CategoryType = webshortcutPre.CategoryType;
                                            webshortcutTemp.Ratio = 1;

                                            sdsUserVersion3.AddWebShortcut(webshortcutTemp);
                                        }
                                    }

                                    // The identity fields are carried over before the new object
                                    // replaces the old SDS part. From then on the dropped
                                    // preloaded shortcuts are no longer reachable from the
                                    // profile.
                                    sdsUserVersion3.SID = preUser.SDSUser.SID;
                                    sdsUserVersion3.Name = preUser.SDSUser.Name;
                                    sdsUserVersion3.Domain = preUser.SDSUser.Domain;
                                    preUser.SDSUser = sdsUserVersion3;
                                }
                            }

                            // Set for each converted profile. Only a later 3.6 profile clears it
                            // again.
                            ret = true;

                            upgradeUserCollection.UserProfiles.Add(preUser);
                        }
                        else if ((3 == preUser.MajorVersion) && (2 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.2");

                            //Version 3.2 upgrade to Version 3.6
                            preUser.MajorVersion = 3;
                            preUser.MinorVersion = 6;

                            if ((null != preUser.WDSUser) && (0 < preUser.WDSUser.WebsitesCount))
                            {
                                preUser.WDSUser.MajorVersion = 3;
                                preUser.WDSUser.MinorVersion = 4;

                                ArrayList websitesPreList = null;
                                ArrayList profilesPreList = null;
                                WDSWebsiteVersion3 websiteTemp = null;
                                WDSProfileVersion3 profileTemp = null;
                                if (1 == preUser.WDSUser.GetAllWebsites(out websitesPreList))
                                {
                                    foreach (WDSWebsiteVersion3 website31 in websitesPreList)
                                    {
                                        websiteTemp = new WDSWebsiteVersion3();
                                        websiteTemp.Domain = website31.Domain;
                                        if ((!website31.Domain.ToLower().EndsWith(".exe")) &&
                                            (mBioLayer.GetTLDFromHostName(website31.Domain, ref website)))
                                        {
                                            websiteTemp.Domain = website;
                                        }
                                        websiteTemp.SOAccount = website31.SOAccount;

                                        if (1 == website31.GetAllProfiles(out profilesPreList))
                                        {
                                            foreach (WDSProfileVersion3 profile31 in profilesPreList)
                                            {
                                                profileTemp = new WDSProfileVersion3();
                                                profileTemp.Account = profile31.Account;
                                                profileTemp.Password = profile31.Password;
                                                profileTemp.FormId = profile31.FormId;
                                                profileTemp.FullAddr = profile31.FullAddr;
                                                // Unlike the 3.1 branch, the stored OTPBound is
                                                // copied instead of being reset.
                                                profileTemp.OTPBound = profile31.OTPBound;
                                                profileTemp.SyncGuid = "";
                                                websiteTemp.AddProfile(profileTemp);
                                            }
                                        }
                                        if (1 == preUser.WDSUser.DeleteWebsite(website31.Domain))
                                        {
                                            preUser.WDSUser.AddWebsite(websiteTemp);
                                        }
                                    }
                                }
                            }

                            // The same EDS reset as in 3.1, including the avatar.
                            if (null != preUser.EDSUser)
                            {
                                preUser.EDSUser.MajorVersion = 3;
                                preUser.EDSUser.MinorVersion = 4;
                                preUser.EDSUser.IsAvatarImageExist = false;
                                preUser.EDSUser.AvatarImageData = null;
                                preUser.EDSUser.Country = "";
                                preUser.EDSUser.ZIP = "";
                                preUser.EDSUser.IsLaunchSiteEnabled = 1;
                                preUser.EDSUser.IsAlwaysRememberPWDEnabled = 0;
                                preUser.EDSUser.SyncIDAccount = "";
                                preUser.EDSUser.SyncIDPassword = "";
                                preUser.EDSUser.SyncIDIsSecured = 0;
                                preUser.EDSUser.SyncIDIsLogoned = 0;
                                preUser.EDSUser.SyncIDIsActive = 0;
                            }

                            if (null != preUser.SDSUser)
                            {
                                ArrayList webshortcutPreList = new ArrayList();
                                if (0 < preUser.SDSUser.GetAllWebShortcuts(out webshortcutPreList))
                                {
                                    SDSUserVersion3 sdsUserVersion3 = new SDSUserVersion3();
                                    SDSWebShortcutVersion3 webshortcutTemp = null;
                                    foreach (SDSWebShortcutVersion3 webshortcutPre in webshortcutPreList)
                                    {
                                        // The same preloaded filter and IsLocalize override as in
                                        // the 3.1 branch.
                                        if (1 != webshortcutPre.IsPreloaded)
                                        {
                                            webshortcutTemp = new SDSWebShortcutVersion3();
                                            webshortcutTemp.Url = webshortcutPre.Url;
                                            webshortcutTemp.FullAddr = webshortcutPre.FullAddr;
                                            webshortcutTemp.IconRef = webshortcutPre.IconRef;
                                            webshortcutTemp.Tip = webshortcutPre.Tip;
                                            webshortcutTemp.Guid = webshortcutPre.Guid;
                                            webshortcutTemp.IsShowed = webshortcutPre.IsShowed;
                                            webshortcutTemp.IsPreloaded = webshortcutPre.IsPreloaded;
                                            webshortcutTemp.IsLocalize = 1;
                                            webshortcutTemp.CategoryType = webshortcutPre.CategoryType;
                                            webshortcutTemp.Ratio = 1;

                                            sdsUserVersion3.AddWebShortcut(webshortcutTemp);
                                        }
                                    }

                                    sdsUserVersion3.SID = preUser.SDSUser.SID;
                                    sdsUserVersion3.Name = preUser.SDSUser.Name;
                                    sdsUserVersion3.Domain = preUser.SDSUser.Domain;
                                    preUser.SDSUser = sdsUserVersion3;
                                }
                            }

                            ret = true;
                            upgradeUserCollection.UserProfiles.Add(preUser);
                        }
                        else if ((3 == preUser.MajorVersion) && (3 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.3");

                            //Version 3.3 upgrade to Version 3.6
                            preUser.MajorVersion = 3;
                            preUser.MinorVersion = 6;

                            if ((null != preUser.WDSUser) && (0 < preUser.WDSUser.WebsitesCount))
                            {
                                preUser.WDSUser.MajorVersion = 3;
                                preUser.WDSUser.MinorVersion = 4;

                                ArrayList websitesPreList = null;
                                ArrayList profilesPreList = null;
                                WDSWebsiteVersion3 websiteTemp = null;
                                WDSProfileVersion3 profileTemp = null;
                                if (1 == preUser.WDSUser.GetAllWebsites(out websitesPreList))
                                {
                                    foreach (WDSWebsiteVersion3 website31 in websitesPreList)
                                    {
                                        websiteTemp = new WDSWebsiteVersion3();
                                        websiteTemp.Domain = website31.Domain;
                                        // The website handling is the same as in 3.1 and 3.2,
                                        // including the domain rewrite for non-.exe names.
                                        if ((!website31.Domain.ToLower().EndsWith(".exe")) &&
                                            (mBioLayer.GetTLDFromHostName(website31.Domain, ref website)))
                                        {
                                            websiteTemp.Domain = website;
                                        }
                                        websiteTemp.SOAccount = website31.SOAccount;

                                        if (1 == website31.GetAllProfiles(out profilesPreList))
                                        {
                                            foreach (WDSProfileVersion3 profile31 in profilesPreList)
                                            {
                                                profileTemp = new WDSProfileVersion3();
                                                profileTemp.Account = profile31.Account;
                                                profileTemp.Password = profile31.Password;
                                                profileTemp.FormId = profile31.FormId;
                                                profileTemp.FullAddr = profile31.FullAddr;
                                                profileTemp.OTPBound = profile31.OTPBound;
                                                profileTemp.SyncGuid = "";
                                                websiteTemp.AddProfile(profileTemp);
                                            }
                                        }
                                        if (1 == preUser.WDSUser.DeleteWebsite(website31.Domain))
                                        {
                                            preUser.WDSUser.AddWebsite(websiteTemp);
                                        }
                                    }
                                }
                            }

                            if (null != preUser.EDSUser)
                            {
                                preUser.EDSUser.MajorVersion = 3;
                                preUser.EDSUser.MinorVersion = 4;
                                // From 3.3 on the avatar is kept, while Country and ZIP are still
                                // cleared.
                                preUser.EDSUser.Country = "";
                                preUser.EDSUser.ZIP = "";
                                preUser.EDSUser.IsLaunchSiteEnabled = 1;
                                preUser.EDSUser.IsAlwaysRememberPWDEnabled = 0;
                                preUser.EDSUser.SyncIDAccount = "";
                                preUser.EDSUser.SyncIDPassword = "";
                                preUser.EDSUser.SyncIDIsSecured = 0;
                                preUser.EDSUser.SyncIDIsLogoned = 0;
                                preUser.EDSUser.SyncIDIsActive = 0;
                            }

                            if (null != preUser.SDSUser)
                            {
                                ArrayList webshortcutPreList = new ArrayList();
                                if (0 < preUser.SDSUser.GetAllWebShortcuts(out webshortcutPreList))
                                {
                                    SDSUserVersion3 sdsUserVersion3 = new SDSUserVersion3();
                                    SDSWebShortcutVersion3 webshortcutTemp = null;
                                    foreach (SDSWebShortcutVersion3 webshortcutPre in webshortcutPreList)
                                    {
                                        // No preloaded filter here: every shortcut is copied, and
                                        // IsLocalize keeps its stored value instead of being
                                        // forced to 1.
                                        webshortcutTemp = new SDSWebShortcutVersion3();
                                        webshortcutTemp.Url = webshortcutPre.Url;
                                        webshortcutTemp.FullAddr = webshortcutPre.FullAddr;
                                        webshortcutTemp.IconRef = webshortcutPre.IconRef;
                                        webshortcutTemp.Tip = webshortcutPre.Tip;
                                        webshortcutTemp.Guid = webshortcutPre.Guid;
                                        webshortcutTemp.IsShowed = webshortcutPre.IsShowed;
                                        webshortcutTemp.IsPreloaded = webshortcutPre.IsPreloaded;
                                        webshortcutTemp.IsLocalize = webshortcutPre.IsLocalize;
                                        webshortcutTemp.CategoryType = webshortcutPre.CategoryType;
                                        webshortcutTemp.Ratio = 1;
                                        sdsUserVersion3.AddWebShortcut(webshortcutTemp);
                                    }

                                    sdsUserVersion3.SID = preUser.SDSUser.SID;
                                    sdsUserVersion3.Name = preUser.SDSUser.Name;
                                    sdsUserVersion3.Domain = preUser.SDSUser.Domain;
                                    preUser.SDSUser = sdsUserVersion3;
                                }
                            }

                            ret = true;
                            upgradeUserCollection.UserProfiles.Add(preUser);
                        }
                        else if ((3 == preUser.MajorVersion) && (4 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.4");

                            //Version 3.4 upgrade to Version 3.6
                            preUser.MajorVersion = 3;
                            preUser.MinorVersion = 6;

                            if ((null != preUser.WDSUser) && (0 < preUser.WDSUser.WebsitesCount))
                            {
                                preUser.WDSUser.MajorVersion = 3;
                                preUser.WDSUser.MinorVersion = 4;

                                ArrayList websitesPreList = null;
                                ArrayList profilesPreList = null;
                                WDSWebsiteVersion3 websiteTemp = null;
                                WDSProfileVersion3 profileTemp = null;
                                if (1 == preUser.WDSUser.GetAllWebsites(out websitesPreList))
                                {
                                    foreach (WDSWebsiteVersion3 website31 in websitesPreList)
                                    {
                                        websiteTemp = new WDSWebsiteVersion3();
                                        websiteTemp.Domain = website31.Domain;
                                        if ((!website31.Domain.ToLower().EndsWith(".exe")) &&
                                            (mBioLayer.GetTLDFromHostName(website31.Domain, ref website)))
                                        {
                                            websiteTemp.Domain = website;
                                        }
                                        websiteTemp.SOAccount = website31.SOAccount;

                                        if (1 == website31.GetAllProfiles(out profilesPreList))
                                        {
                                            foreach (WDSProfileVersion3 profile31 in profilesPreList)
                                            {
                                                profileTemp = new WDSProfileVersion3();
                                                profileTemp.Account = profile31.Account;
                                                profileTemp.Password = profile31.Password;
                                                profileTemp.FormId = profile31.FormId;
                                                profileTemp.FullAddr = profile31.FullAddr;
                                                profileTemp.OTPBound = profile31.OTPBound;
                                                profileTemp.SyncGuid = "";
                                                websiteTemp.AddProfile(profileTemp);
                                            }
                                        }
                                        if (1 == preUser.WDSUser.DeleteWebsite(website31.Domain))
                                        {
                                            preUser.WDSUser.AddWebsite(websiteTemp);
                                        }
                                    }
                                }
                            }

                            if (null != preUser.EDSUser)
                            {
                                preUser.EDSUser.MajorVersion = 3;
                                preUser.EDSUser.MinorVersion = 4;
                                preUser.EDSUser.Country = "";
                                preUser.EDSUser.ZIP = "";
                                preUser.EDSUser.IsLaunchSiteEnabled = 1;
                                preUser.EDSUser.IsAlwaysRememberPWDEnabled = 0;
                                preUser.EDSUser.SyncIDAccount = "";
                                preUser.EDSUser.SyncIDPassword = "";
                                preUser.EDSUser.SyncIDIsSecured = 0;
                                preUser.EDSUser.SyncIDIsLogoned = 0;
                                preUser.EDSUser.SyncIDIsActive = 0;
                            }

                            ret = true;
                            upgradeUserCollection.UserProfiles.Add(preUser);
                        }
                        else if ((3 == preUser.MajorVersion) && (5 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.5");

                            //Version 3.5 upgrade to Version 3.6
                            preUser.MajorVersion = 3;
                            preUser.MinorVersion = 6;

                            if ((null != preUser.WDSUser) && (0 < preUser.WDSUser.WebsitesCount))
                            {
                                preUser.WDSUser.MajorVersion = 3;
                                preUser.WDSUser.MinorVersion = 4;

                                ArrayList websitesPreList = null;
                                ArrayList profilesPreList = null;
                                WDSWebsiteVersion3 websiteTemp = null;
                                WDSProfileVersion3 profileTemp = null;
                                if (1 == preUser.WDSUser.GetAllWebsites(out websitesPreList))
                                {
                                    foreach (WDSWebsiteVersion3 website31 in websitesPreList)
                                    {
                                        websiteTemp = new WDSWebsiteVersion3();
                                        // No domain rewrite in this branch, so mBioLayer is not
                                        // consulted for 3.5 profiles.
                                        websiteTemp.Domain = website31.Domain;
                                        websiteTemp.SOAccount = website31.SOAccount;

                                        if (1 == website31.GetAllProfiles(out profilesPreList))
                                        {
                                            foreach (WDSProfileVersion3 profile31 in profilesPreList)
                                            {
                                                profileTemp = new WDSProfileVersion3();
                                                profileTemp.Account = profile31.Account;
                                                profileTemp.Password = profile31.Password;
                                                profileTemp.FormId = profile31.FormId;
                                                profileTemp.FullAddr = profile31.FullAddr;
                                                profileTemp.OTPBound = profile31.OTPBound;
                                                profileTemp.SyncGuid = "";
                                                websiteTemp.AddProfile(profileTemp);
                                            }
                                        }
                                        if (1 == preUser.WDSUser.DeleteWebsite(website31.Domain))
                                        {
                                            preUser.WDSUser.AddWebsite(websiteTemp);
                                        }
                                    }
                                }
                            }

                            if (null != preUser.EDSUser)
                            {
                                preUser.EDSUser.MajorVersion = 3;
                                preUser.EDSUser.MinorVersion = 4;
                                // Only the launch, remember-password and sync settings are reset;
                                // the avatar, Country and ZIP keep their stored values.
                                preUser.EDSUser.IsLaunchSiteEnabled = 1;
                                preUser.EDSUser.IsAlwaysRememberPWDEnabled = 0;
                                preUser.EDSUser.SyncIDAccount = "";
                                preUser.EDSUser.SyncIDPassword = "";
                                preUser.EDSUser.SyncIDIsSecured = 0;
                                preUser.EDSUser.SyncIDIsLogoned = 0;
                                preUser.EDSUser.SyncIDIsActive = 0;
                            }

                            ret = true;
                            upgradeUserCollection.UserProfiles.Add(preUser);
                        }
                        else if ((3 == preUser.MajorVersion) && (6 == preUser.MinorVersion))
                        {
                            m_objLogger.Trace("DataBase is version 3.6");

                            ret = false;
                            break;
                        }
                    }

                    // Collection-level values are copied only when a conversion took place,
                    // because otherwise the caller keeps the original collection and drops this
                    // new one.
                    if (true == ret)
                    {
                        m_objLogger.Trace("Upgrade User Independent Setting too");
                        upgradeUserCollection.RuntimeType = preUserCollection.RuntimeType;
                        upgradeUserCollection.BioSDKID = preUserCollection.BioSDKID;
                        upgradeUserCollection.Interanl = preUserCollection.Interanl;
                        upgradeUserCollection.CustomID = preUserCollection.CustomID;
                        upgradeUserCollection.ProductCode = preUserCollection.ProductCode;
                        upgradeUserCollection.Password = preUserCollection.Password;
                    }
                }
            }
            catch (System.Exception e)
            {
                // The method returns whatever ret held when the exception was thrown, so a failure
                // after some profiles were converted still returns true.
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::DataBaseUpgrade(): ", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CPMPersistentManager::DataBaseUpgrade() With bRet = ", ret.ToString());
            }
            return ret;
        }

        /// <summary>
        /// Reads the headerless legacy format. The whole file is one Rijndael stream keyed from the
        /// fixed GUID alone, so the user password is checked by comparing it with the Password
        /// property of the decoded object. The legacy types are found by name in five installed
        /// assemblies, read through reflection and copied into UserProfileVersion2 objects.
        /// ProfileUpgrade then turns these into one UserProfileVersion3. Only the first user
        /// profile in the file is converted.
        /// </summary>
        private UserProfileStatus LoadProfileVersion2(string strPassword,
                                                      string strfilename,
                                                      out UserProfileCollection objUserProfileCollection_out)
        {
            //Init Local Variable
            UserProfileStatus ret_UserProfileStatus = UserProfileStatus.Error;
            objUserProfileCollection_out = null;
            FileStream fs = null;
            CryptoStream cs = null;
            // Created outside the try so that the finally block can always reset the version-2
            // state set just below.
            BioLayer mBioLayer = new BioLayer();

            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::LoadProfileVersion2()");
                // Set to 1 for the duration of the load and reset to 0 in finally. The finally
                // block also runs on each early return inside the try.
                mBioLayer.SetProfileVersion2State(1);

                if ((strPassword != null) && (strPassword != "") && (File.Exists(strfilename)))
                {
                    //Read Profile File Stream
                    fs = new FileStream(strfilename, FileMode.Open, FileAccess.Read);

                    // An empty file leaves the status at Error.
                    if (fs.Length != 0)
                    {

                        m_objLogger.Trace("Stream created");
                        SymmetricAlgorithm sa = new RijndaelManaged();
                        // Unlike Save and LoadProfileVersion3, the secret here is the GUID string
                        // alone, with the same GUID bytes as salt. Key and IV are again the first
                        // 16 and the next BlockSize/8 derived bytes, so the user password plays no
                        // part in decryption.
                        PasswordDeriveBytes pdb = new PasswordDeriveBytes(m_strencdecguid,
                                                                          (new Guid(m_strencdecguid)).ToByteArray());
                        byte[] key = pdb.GetBytes(16);
                        byte[] iv = pdb.GetBytes(sa.BlockSize / 8);
                        ICryptoTransform Decryptor = sa.CreateDecryptor(key, iv);
                        // Decryption reads straight from the file from offset 0 to the end,
                        // because this format has no header or CRC around the ciphertext.
                        cs = new CryptoStream(fs, Decryptor, CryptoStreamMode.Read);

                        BinaryFormatter bf = new BinaryFormatter();
                        string curPath = "";
                        // curPath is joined directly to the DLL names, so the install path
                        // returned here must already end with a directory separator.
                        CRouteServices routeService = new CRouteServices();
                        routeService.GetInstallDirPath(out curPath);

                        //Load the ProfileManagement  dll
                        Assembly loAssembly = null;
                        Assembly reAssembly = null;
                        Assembly seAssembly = null;
                        Assembly weAssembly = null;
                        Assembly icAssembly = null;
                        // The five assemblies supply the legacy types named below and are also
                        // given to the serialization binder.
                        loAssembly = Assembly.LoadFrom(curPath + "TrueSuite.ProfileManagement.dll");
                        reAssembly = Assembly.LoadFrom(curPath + "TrueSuite.EDS.dll");
                        seAssembly = Assembly.LoadFrom(curPath + "TrueSuite.OAE.dll");
                        weAssembly = Assembly.LoadFrom(curPath + "TrueSuite.WDS.dll");
                        icAssembly = Assembly.LoadFrom(curPath + "TrueSuite.Icons.dll");

                        // Any missing assembly or empty name ends the load with
                        // ImportMissReferencedDLLError. Because this is a return inside the try,
                        // the finally block still resets the version-2 state and closes the
                        // streams.
                        if ((null == loAssembly) ||
                            (null == loAssembly.FullName) ||
                            ("" == loAssembly.FullName) ||
                            (null == reAssembly) ||
                            (null == reAssembly.FullName) ||
                            ("" == reAssembly.FullName) ||
                            (null == seAssembly) ||
                            (null == seAssembly.FullName) ||
                            ("" == seAssembly.FullName) ||
                            (null == weAssembly) ||
                            (null == weAssembly.FullName) ||
                            ("" == weAssembly.FullName) ||
                            (null == icAssembly) ||
                            (null == icAssembly.FullName) ||
                            ("" == icAssembly.FullName))
                        {
                            return UserProfileStatus.ImportMissReferencedDLLError;
                        }

                        //Reflect all used types
                        Type userprofilecollectionReftype;
                        Type userprofileReftype;
                        Type edsuserReftype;
                        Type wdsuserReftype;
                        Type websiteReftype;
                        Type profileReftype;
                        Type qlIconReftype;
                        Type qlDataReftype;
                        Type qlImageReftype;

                        // Types are looked up by their full legacy names. Assembly.GetType returns
                        // null for a name the assembly does not contain, and the next check turns
                        // that into ImportMissReferencedDLLError.
                        userprofilecollectionReftype = loAssembly.GetType("TrueSuite.ProfileManagement.CTSUserProfileCollection");
                        userprofileReftype = loAssembly.GetType("TrueSuite.ProfileManagement.CTSUserProfile");
                        edsuserReftype = reAssembly.GetType("TrueSuite.EDS.EDSUser");
                        wdsuserReftype = weAssembly.GetType("TrueSuite.WDS.WDSUser");
                        websiteReftype = weAssembly.GetType("TrueSuite.WDS.WDSWebsite");
                        profileReftype = weAssembly.GetType("TrueSuite.WDS.WDSProfile");
                        qlIconReftype = icAssembly.GetType("TrueSuite.Icons.QLIcon");
                        qlDataReftype = icAssembly.GetType("TrueSuite.Icons.QLData");
                        qlImageReftype = icAssembly.GetType("TrueSuite.Icons.QLImage");

                        if ((null == userprofilecollectionReftype) ||
                            (null == userprofilecollectionReftype.FullName) ||
                            ("" == userprofilecollectionReftype.FullName) ||
                            (null == userprofileReftype) ||
                            (null == userprofileReftype.FullName) ||
                            ("" == userprofileReftype.FullName) ||
                            (null == edsuserReftype) ||
                            (null == edsuserReftype.FullName) ||
                            ("" == edsuserReftype.FullName) ||
                            (null == wdsuserReftype) ||
                            (null == wdsuserReftype.FullName) ||
                            ("" == wdsuserReftype.FullName) ||
                            (null == websiteReftype) ||
                            (null == websiteReftype.FullName) ||
                            ("" == websiteReftype.FullName) ||
                            (null == profileReftype) ||
                            (null == profileReftype.FullName) ||
                            ("" == profileReftype.FullName) ||
                            (null == qlIconReftype) ||
                            (null == qlIconReftype.FullName) ||
                            ("" == qlIconReftype.FullName) ||
                            (null == qlDataReftype) ||
                            (null == qlDataReftype.FullName) ||
                            ("" == qlDataReftype.FullName) ||
                            (null == qlImageReftype) ||
                            (null == qlImageReftype.FullName) ||
                            ("" == qlImageReftype.FullName))
                        {
                            return UserProfileStatus.ImportMissReferencedDLLError;
                        }

                        //Reflect all used methods
                        MethodInfo addsLstMethod = null;
                        MethodInfo webestLstMethod = null;
                        MethodInfo pwdLstMethod = null;
                        // Each list accessor is resolved by its exact signature, one ArrayList
                        // passed by reference, which is how these methods hand back their lists.
                        addsLstMethod = userprofilecollectionReftype.GetMethod("GetAllCTSUserProfiles",
                                                                               new Type[] { typeof(System.Collections.ArrayList).MakeByRefType() });
                        webestLstMethod = wdsuserReftype.GetMethod("GetAllWebsites",
                                                                    new Type[] { typeof(System.Collections.ArrayList).MakeByRefType() });
                        pwdLstMethod = websiteReftype.GetMethod("GetAllProfiles",
                                                                new Type[] { typeof(System.Collections.ArrayList).MakeByRefType() });
                        if ((null == addsLstMethod) ||
                            (null == addsLstMethod.Name) ||
                            ("" == addsLstMethod.Name) ||
                            (null == webestLstMethod) ||
                            (null == webestLstMethod.Name) ||
                            ("" == webestLstMethod.Name) ||
                            (null == pwdLstMethod) ||
                            (null == pwdLstMethod.Name) ||
                            ("" == pwdLstMethod.Name))
                        {
                            return UserProfileStatus.ImportMissReferencedDLLError;
                        }

                        //Create all used type instance
                        Object obj_ctsuserprofilecollection;
                        Object obj_ctsuserprofile;
                        Object obj_edsuser;
                        Object obj_wdsuser;
                        Object obj_wdswebsite;
                        Object obj_wdsprofile;
                        Object obj_qlicon;
                        Object obj_qldata;
                        Object obj_qlimage;
                        // Each type is instantiated through its parameterless constructor. Every
                        // variable except obj_qlimage... is reassigned later to objects taken from
                        // the decoded graph; obj_ctsuserprofilecollection is overwritten by
                        // Deserialize right away.
                        obj_ctsuserprofilecollection = Activator.CreateInstance(userprofilecollectionReftype);
                        obj_ctsuserprofile = Activator.CreateInstance(userprofileReftype);
                        obj_edsuser = Activator.CreateInstance(edsuserReftype);
                        obj_wdsuser = Activator.CreateInstance(wdsuserReftype);
                        obj_wdswebsite = Activator.CreateInstance(websiteReftype);
                        obj_wdsprofile = Activator.CreateInstance(profileReftype);
                        obj_qlicon = Activator.CreateInstance(qlIconReftype);
                        obj_qldata = Activator.CreateInstance(qlDataReftype);
                        obj_qlimage = Activator.CreateInstance(qlImageReftype);

                        if ((null == obj_ctsuserprofilecollection) ||
                            (null == obj_ctsuserprofile) ||
                            (null == obj_edsuser) ||
                            (null == obj_wdsuser) ||
                            (null == obj_wdswebsite) ||
                            (null == obj_wdsprofile) ||
                            (null == obj_qlicon) ||
                            (null == obj_qldata) ||
                            (null == obj_qlimage))
                        {
                            return UserProfileStatus.ImportMissReferencedDLLError;
                        }

                        // bStatus becomes true only after the password matches. Each later stage
                        // runs only while it is true, and only the password check and the
                        // profile-list fetch can change it.
                        bool bStatus = false;

                        //Deserialize the UserProfileCollection object
                        bf.Binder = new CProfileSerializationBinder(loAssembly, reAssembly, seAssembly, weAssembly, icAssembly);
                        // The binder receives all five assemblies so BinaryFormatter can map the
                        // serialized legacy type names onto the loaded types. Decryption does not
                        // depend on the password, so a wrong password still decodes; failures here
                        // come from damaged data and end in the outer catch with Error.
                        obj_ctsuserprofilecollection = bf.Deserialize(cs);

                        if (null != obj_ctsuserprofilecollection)
                        {
                            m_objLogger.Trace("Construct CTSUserProfileCollection Successfully And Get Password");
                            // The out collection is created before the password check. On
                            // ImportPasswordError the caller therefore receives an empty
                            // collection rather than null and must rely on the status.
                            objUserProfileCollection_out = new UserProfileCollection();

                            //Get the user profile password from profile
                            PropertyInfo tmpPropertyInfo = null;
                            // The password is read through reflection from the decoded object and
                            // compared with == on strings, which is exact and case-sensitive. If
                            // the property is not found, bStatus stays false, every later stage is
                            // skipped and the result is Error.
                            tmpPropertyInfo = userprofilecollectionReftype.GetProperty("Password");
                            if ((null != tmpPropertyInfo) &&
                                (tmpPropertyInfo.Name == "Password"))
                            {
                                string password = (string)tmpPropertyInfo.GetValue(obj_ctsuserprofilecollection, null);
                                if (password == strPassword)
                                {
                                    m_objLogger.Trace("Password Correct");
                                    objUserProfileCollection_out.Password = password;
                                    bStatus = true;
                                }
                                else
                                {
                                    m_objLogger.Trace("Password Error");
                                    bStatus = false;

                                    return UserProfileStatus.ImportPasswordError;
                                }
                            }
                        }
                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct CTSUserProfile");
                            bStatus = false;
                            ArrayList objParameters = new ArrayList();
                            object[] parametersArray = new object[] { objParameters };
                            // MethodInfo.Invoke writes a by-reference argument back into
                            // parametersArray, which is why the list is read again from
                            // parametersArray[0] after the call.
                            int iRet = (int)addsLstMethod.Invoke(obj_ctsuserprofilecollection, parametersArray);
                            if (iRet == 1)
                            {
                                m_objLogger.Trace("Construct CTSUserProfile Successfully");
                                objParameters = (System.Collections.ArrayList)parametersArray[0];
                                // Only element 0 is used, so a file holding several user profiles
                                // yields just the first. An empty list throws here and the load
                                // ends with Error.
                                obj_ctsuserprofile = objParameters[0];
                                bStatus = true;
                            }
                        }

                        // objProfilePreVersion collects the data copied out of the legacy objects.
                        // objProfileTarVersion is replaced by ProfileUpgrade's out value.
                        UserProfileVersion2 objProfilePreVersion = new UserProfileVersion2();
                        UserProfileVersion3 objProfileTarVersion = new UserProfileVersion3();
                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct Version Info");
                            PropertyInfo tempPropertyInfo = null;
                            // Every property read below follows the same pattern: look the
                            // property up by name, use it only if found, then unbox the value to
                            // the field's type. A missing version property falls back to 0; other
                            // missing properties keep whatever the version-2 object was
                            // constructed with.
                            tempPropertyInfo = userprofileReftype.GetProperty("MajorVersion");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "MajorVersion"))
                            {
                                // The unboxing cast requires the legacy property to hold exactly a
                                // UInt32. Any other boxed type throws and ends the load with
                                // Error.
                                objProfilePreVersion.MajorVersion = (UInt32)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                            }
                            else
                            {
                                objProfilePreVersion.MajorVersion = 0;
                            }

                            tempPropertyInfo = null;
                            tempPropertyInfo = userprofileReftype.GetProperty("MinorVersion");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "MinorVersion"))
                            {
                                objProfilePreVersion.MinorVersion = (UInt32)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                            }
                            else
                            {
                                objProfilePreVersion.MinorVersion = 0;
                            }

                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct EDSUser");
                            PropertyInfo tempPropertyInfo = null;
                            tempPropertyInfo = userprofileReftype.GetProperty("EDSUser");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "EDSUser"))
                            {
                                // obj_edsuser now points at the instance inside the decoded
                                // profile, replacing the placeholder created earlier.
                                obj_edsuser = tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                                if (null != obj_edsuser)
                                {
                                    tempPropertyInfo = null;
                                    // The EDS settings are copied one property at a time, each
                                    // guarded by the lookup test so that a property absent from
                                    // the legacy type is skipped instead of failing the load.
                                    tempPropertyInfo = edsuserReftype.GetProperty("MajorVersion");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "MajorVersion"))
                                    {
                                        objProfilePreVersion.EDSUser.MajorVersion = (UInt32)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }
                                    else
                                    {
                                        objProfilePreVersion.EDSUser.MajorVersion = 0;
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("MinorVersion");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "MinorVersion"))
                                    {
                                        objProfilePreVersion.EDSUser.MinorVersion = (UInt32)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }
                                    else
                                    {
                                        objProfilePreVersion.EDSUser.MinorVersion = 0;
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("SID");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "SID"))
                                    {
                                        objProfilePreVersion.EDSUser.SID = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("Name");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Name"))
                                    {
                                        objProfilePreVersion.EDSUser.Name = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("Domain");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Domain"))
                                    {
                                        objProfilePreVersion.EDSUser.Domain = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("Password");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Password"))
                                    {
                                        objProfilePreVersion.EDSUser.Password = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("EnableAutoLogon");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "EnableAutoLogon"))
                                    {
                                        objProfilePreVersion.EDSUser.EnableAutoLogon = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("EnableFUS");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "EnableFUS"))
                                    {
                                        objProfilePreVersion.EDSUser.EnableFUS = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("EnableQL");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "EnableQL"))
                                    {
                                        objProfilePreVersion.EDSUser.EnableQL = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("IsEnableIEToolBar");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "IsEnableIEToolBar"))
                                    {
                                        objProfilePreVersion.EDSUser.IsEnableIEToolBar = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("WinLogOnStatus");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "WinLogOnStatus"))
                                    {
                                        objProfilePreVersion.EDSUser.WinLogOnStatus = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("TileImagePath");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "TileImagePath"))
                                    {
                                        objProfilePreVersion.EDSUser.TileImagePath = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("TouchControlsIndex");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "TouchControlsIndex"))
                                    {
                                        objProfilePreVersion.EDSUser.TouchControlsIndex = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("PremiumTrialNtfWinStatus");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "PremiumTrialNtfWinStatus"))
                                    {
                                        objProfilePreVersion.EDSUser.PremiumTrialNtfWinStatus = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("iStartupFlag");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "iStartupFlag"))
                                    {
                                        objProfilePreVersion.EDSUser.iStartupFlag = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("TouchToLaunchStatus");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "TouchToLaunchStatus"))
                                    {
                                        objProfilePreVersion.EDSUser.TouchToLaunchStatus = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("ShowStartWindowAgainStatus");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "ShowStartWindowAgainStatus"))
                                    {
                                        objProfilePreVersion.EDSUser.ShowStartWindowAgainStatus = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("RunFromTTLStatus");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "RunFromTTLStatus"))
                                    {
                                        objProfilePreVersion.EDSUser.RunFromTTLStatus = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("Theme");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Theme"))
                                    {
                                        objProfilePreVersion.EDSUser.Theme = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("SavedScreenSaver");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "SavedScreenSaver"))
                                    {
                                        objProfilePreVersion.EDSUser.SavedScreenSaver = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("UserGuid");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "UserGuid"))
                                    {
                                        // Unboxes the stored Guid; without the property the
                                        // version-2 object's own value stays.
                                        objProfilePreVersion.EDSUser.UserGuid = (Guid)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("QuickLaunchAddsIndex");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "QuickLaunchAddsIndex"))
                                    {
                                        objProfilePreVersion.EDSUser.QuickLaunchAddsIndex = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("WBFTempFingerCount");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "WBFTempFingerCount"))
                                    {
                                        objProfilePreVersion.EDSUser.WBFTempFingerCount = (UInt32)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }
                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("UpgradeFromOldFMA");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "UpgradeFromOldFMA"))
                                    {
                                        objProfilePreVersion.EDSUser.UpgradeFromOldFMA = (int)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("LEDPosX");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "LEDPosX"))
                                    {
                                        // double, bool and string reads all unbox to exactly that
                                        // type, so a legacy property of a different type throws.
                                        objProfilePreVersion.EDSUser.LEDPosX = (double)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("LEDPosY");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "LEDPosY"))
                                    {
                                        objProfilePreVersion.EDSUser.LEDPosY = (double)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("LEDEnabled");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "LEDEnabled"))
                                    {
                                        objProfilePreVersion.EDSUser.LEDEnabled = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("LEDDefaultEnabled");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "LEDDefaultEnabled"))
                                    {
                                        objProfilePreVersion.EDSUser.LEDDefaultEnabled = (bool)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = edsuserReftype.GetProperty("LEDColor");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "LEDColor"))
                                    {
                                        objProfilePreVersion.EDSUser.LEDColor = (string)tempPropertyInfo.GetValue(obj_edsuser, null);
                                    }
                                }
                                else
                                {
                                    // A missing EDS object leaves the version-2 profile without an
                                    // EDS part. ProfileUpgrade produces a null EDSUser in every
                                    // case anyway.
                                    objProfilePreVersion.EDSUser = null;
                                }
                            }
                            else
                            {
                                objProfilePreVersion.EDSUser = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct WDSUser");
                            PropertyInfo tempPropertyInfo = null;
                            // Websites are listed through the reflected GetAllWebsites and each
                            // site's logins through GetAllProfiles, both using the by-reference
                            // write-back. Each site becomes a WDSWebsiteVersion2 holding its
                            // logins and QLAccountName.
                            tempPropertyInfo = userprofileReftype.GetProperty("WDSUser");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "WDSUser"))
                            {
                                obj_wdsuser = tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                                if (null != obj_wdsuser)
                                {
                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("MajorVersion");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "MajorVersion"))
                                    {
                                        objProfilePreVersion.WDSUser.MajorVersion = (UInt32)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }
                                    else
                                    {
                                        objProfilePreVersion.WDSUser.MajorVersion = 0;
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("MinorVersion");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "MinorVersion"))
                                    {
                                        objProfilePreVersion.WDSUser.MinorVersion = (UInt32)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }
                                    else
                                    {
                                        objProfilePreVersion.WDSUser.MinorVersion = 0;
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("SID");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "SID"))
                                    {
                                        objProfilePreVersion.WDSUser.SID = (string)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("Name");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Name"))
                                    {
                                        objProfilePreVersion.WDSUser.Name = (string)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("Domain");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "Domain"))
                                    {
                                        objProfilePreVersion.WDSUser.Domain = (string)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }

                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("IsWebLogOnActive");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "IsWebLogOnActive"))
                                    {
                                        objProfilePreVersion.WDSUser.IsWebLogOnActive = (int)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }
                                    tempPropertyInfo = null;
                                    tempPropertyInfo = wdsuserReftype.GetProperty("IsExportedToTrueAPI");
                                    if ((null != tempPropertyInfo) &&
                                        (tempPropertyInfo.Name == "IsExportedToTrueAPI"))
                                    {
                                        objProfilePreVersion.WDSUser.IsExportedToTrueAPI = (bool)tempPropertyInfo.GetValue(obj_wdsuser, null);
                                    }
                                    ArrayList objParameters = new ArrayList();
                                    object[] parametersArray = new object[] { objParameters };
                                    int iRet = (int)webestLstMethod.Invoke(obj_wdsuser, parametersArray);
                                    if (iRet == 1)
                                    {
                                        m_objLogger.Trace("Construct Websites Successfully");
                                        WDSWebsiteVersion2 objWDSWebsiteVersion;
                                        WDSProfileVersion2 objWDSProfileVersion;
                                        ArrayList objParameters1;
                                        objParameters = (ArrayList)parametersArray[0];
                                        if (objParameters.Count > 0)
                                        {
                                            objWDSWebsiteVersion = null;
                                            objWDSProfileVersion = null;
                                            objParameters1 = null;
                                            // parametersArray is reused for each site's login
                                            // call, so it is cleared here and rebuilt inside the
                                            // loop.
                                            parametersArray = null;
                                            for (int i = 0; i < objParameters.Count; ++i)
                                            {
                                                obj_wdswebsite = objParameters[i];
                                                objWDSWebsiteVersion = new WDSWebsiteVersion2();
                                                tempPropertyInfo = null;
                                                tempPropertyInfo = websiteReftype.GetProperty("Name");
                                                if ((null != tempPropertyInfo) &&
                                                    (tempPropertyInfo.Name == "Name"))
                                                {
                                                    objWDSWebsiteVersion.Name = (string)tempPropertyInfo.GetValue(obj_wdswebsite, null);
                                                }

                                                objParameters1 = new ArrayList();
                                                parametersArray = new object[] { objParameters1 };
                                                // iRet is reused for the login list. A site whose
                                                // list cannot be fetched is still added, without
                                                // logins.
                                                iRet = (int)pwdLstMethod.Invoke(obj_wdswebsite, parametersArray);
                                                if (iRet == 1)
                                                {
                                                    objParameters1 = (System.Collections.ArrayList)parametersArray[0];
                                                    if (objParameters1.Count > 0)
                                                    {
                                                        for (int j = 0; j < objParameters1.Count; ++j)
                                                        {
                                                            obj_wdsprofile = objParameters1[j];
                                                            objWDSProfileVersion = new WDSProfileVersion2();
                                                            tempPropertyInfo = null;
                                                            // The legacy UserID becomes Account in
                                                            // ProfileUpgrade.
                                                            tempPropertyInfo = profileReftype.GetProperty("UserID");
                                                            if ((null != tempPropertyInfo) &&
                                                                (tempPropertyInfo.Name == "UserID"))
                                                            {
                                                                objWDSProfileVersion.UserID = (string)tempPropertyInfo.GetValue(obj_wdsprofile, null);
                                                            }
                                                            tempPropertyInfo = null;
                                                            tempPropertyInfo = profileReftype.GetProperty("Password");
                                                            if ((null != tempPropertyInfo) &&
                                                                (tempPropertyInfo.Name == "Password"))
                                                            {
                                                                objWDSProfileVersion.Password = (string)tempPropertyInfo.GetValue(obj_wdsprofile, null);
                                                            }
                                                            tempPropertyInfo = null;
                                                            tempPropertyInfo = profileReftype.GetProperty("IsLogInWithFP");
                                                            if ((null != tempPropertyInfo) &&
                                                                (tempPropertyInfo.Name == "IsLogInWithFP"))
                                                            {
                                                                objWDSProfileVersion.IsLogInWithFP = (int)tempPropertyInfo.GetValue(obj_wdsprofile, null);
                                                            }
                                                            tempPropertyInfo = null;
                                                            tempPropertyInfo = profileReftype.GetProperty("FormId");
                                                            if ((null != tempPropertyInfo) &&
                                                                (tempPropertyInfo.Name == "FormId"))
                                                            {
                                                                objWDSProfileVersion.FormId = (string)tempPropertyInfo.GetValue(obj_wdsprofile, null);
                                                            }
                                                            tempPropertyInfo = null;
                                                            tempPropertyInfo = profileReftype.GetProperty("FullAddress");
                                                            if ((null != tempPropertyInfo) &&
                                                                (tempPropertyInfo.Name == "FullAddress"))
                                                            {
                                                                objWDSProfileVersion.FullAddress = (string)tempPropertyInfo.GetValue(obj_wdsprofile, null);
                                                            }
                                                            objWDSWebsiteVersion.AddProfile(objWDSProfileVersion);
                                                        }
                                                    }
                                                }
                                                tempPropertyInfo = null;
                                                tempPropertyInfo = websiteReftype.GetProperty("QLAccountName");
                                                if ((null != tempPropertyInfo) &&
                                                    (tempPropertyInfo.Name == "QLAccountName"))
                                                {
                                                    objWDSWebsiteVersion.QLAccountName = (string)tempPropertyInfo.GetValue(obj_wdswebsite, null);
                                                }
                                                objProfilePreVersion.WDSUser.AddWebsite(objWDSWebsiteVersion);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A null WDS part makes ProfileUpgrade report failure for the
                                    // whole profile unless one of the quick-launch lists exists.
                                    objProfilePreVersion.WDSUser = null;
                                }
                            }
                            else
                            {
                                objProfilePreVersion.WDSUser = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct Guid");
                            PropertyInfo tempPropertyInfo = null;
                            tempPropertyInfo = userprofileReftype.GetProperty("ListUserGuid");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "ListUserGuid"))
                            {
                                // The value is cast directly to List<string>, so the legacy
                                // property must hold exactly that type or the load ends with
                                // Error.
                                objProfilePreVersion.ListUserGuid = (List<string>)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                            }
                            else
                            {
                                objProfilePreVersion.ListUserGuid = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct QLData");
                            PropertyInfo tempPropertyInfo = null;
                            // QL data entries are read through the non-generic IList interface
                            // because their element type lives in the legacy assembly. Their enum
                            // values are cast to the version-2 enums, which ProfileUpgrade uses to
                            // filter and classify shortcuts.
                            tempPropertyInfo = userprofileReftype.GetProperty("ListQLData");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "ListQLData"))
                            {

                                System.Collections.IList objParameters = (System.Collections.IList)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                                if (null != objParameters)
                                {
                                    tempPropertyInfo = null;
                                    QLDataVersion2 objQLDataVersion2 = null;
                                    for (int i = 0; i < objParameters.Count; ++i)
                                    {
                                        obj_qldata = objParameters[i];
                                        objQLDataVersion2 = new QLDataVersion2();
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLIconType");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconType"))
                                        {
                                            objQLDataVersion2.QLIconType = (eQLIconTypeVersion2)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLIconUri");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconUri"))
                                        {
                                            objQLDataVersion2.QLIconUri = (string)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLIconTip");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconTip"))
                                        {
                                            objQLDataVersion2.QLIconTip = (string)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLIconLaunchPath");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconLaunchPath"))
                                        {
                                            objQLDataVersion2.QLIconLaunchPath = (string)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLIconIsNeedSSO");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconIsNeedSSO"))
                                        {
                                            objQLDataVersion2.QLIconIsNeedSSO = (bool)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLDataFingerType");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLDataFingerType"))
                                        {
                                            objQLDataVersion2.QLDataFingerType = (eFingerTypeVersion2)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlDataReftype.GetProperty("QLDataBaseType");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLDataBaseType"))
                                        {
                                            objQLDataVersion2.QLDataBaseType = (eQLIconDataBaseTypeVersion2)tempPropertyInfo.GetValue(obj_qldata, null);
                                        }

                                        objProfilePreVersion.ListQLData.Add(objQLDataVersion2);
                                    }
                                }
                                else
                                {
                                    // A null legacy list is kept as null, and ProfileUpgrade
                                    // checks for that before iterating.
                                    objProfilePreVersion.ListQLData = null;
                                }
                            }
                            else
                            {
                                objProfilePreVersion.ListQLData = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct QLIcon");
                            PropertyInfo tempPropertyInfo = null;
                            // QL icons are copied the same way, with fewer fields.
                            tempPropertyInfo = userprofileReftype.GetProperty("LstQLIcon");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "LstQLIcon"))
                            {
                                System.Collections.IList objParameters = (System.Collections.IList)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                                if (null != objParameters)
                                {
                                    tempPropertyInfo = null;
                                    QLIconVersion2 objQLIconVersion2 = null;
                                    for (int i = 0; i < objParameters.Count; ++i)
                                    {
                                        obj_qlicon = objParameters[i];
                                        objQLIconVersion2 = new QLIconVersion2();
                                        tempPropertyInfo = qlIconReftype.GetProperty("QLIconType");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconType"))
                                        {
                                            objQLIconVersion2.QLIconType = (eQLIconTypeVersion2)tempPropertyInfo.GetValue(obj_qlicon, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlIconReftype.GetProperty("QLIconUri");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconUri"))
                                        {
                                            objQLIconVersion2.QLIconUri = (string)tempPropertyInfo.GetValue(obj_qlicon, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlIconReftype.GetProperty("QLIconTip");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconTip"))
                                        {
                                            objQLIconVersion2.QLIconTip = (string)tempPropertyInfo.GetValue(obj_qlicon, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlIconReftype.GetProperty("QLIconLaunchPath");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconLaunchPath"))
                                        {
                                            objQLIconVersion2.QLIconLaunchPath = (string)tempPropertyInfo.GetValue(obj_qlicon, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlIconReftype.GetProperty("QLIconIsNeedSSO");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLIconIsNeedSSO"))
                                        {
                                            objQLIconVersion2.QLIconIsNeedSSO = (bool)tempPropertyInfo.GetValue(obj_qlicon, null);
                                        }
                                        objProfilePreVersion.LstQLIcon.Add(objQLIconVersion2);
                                    }
                                }
                                else
                                {
                                    objProfilePreVersion.LstQLIcon = null;
                                }
                            }
                            else
                            {
                                objProfilePreVersion.LstQLIcon = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            m_objLogger.Trace("Start To Construct QLImage");
                            PropertyInfo tempPropertyInfo = null;
                            // Image entries are copied with their URI, raw bytes and existence
                            // flag.
                            tempPropertyInfo = userprofileReftype.GetProperty("LstQLImage");
                            if ((null != tempPropertyInfo) &&
                                (tempPropertyInfo.Name == "LstQLImage"))
                            {
                                System.Collections.IList objParameters = (System.Collections.IList)tempPropertyInfo.GetValue(obj_ctsuserprofile, null);
                                if (null != objParameters)
                                {
                                    QLImageVersion2 objQLImageVersion2 = null;
                                    for (int i = 0; i < objParameters.Count; ++i)
                                    {
                                        obj_qlimage = objParameters[i];
                                        objQLImageVersion2 = new QLImageVersion2();
                                        tempPropertyInfo = qlImageReftype.GetProperty("QLImageUri");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLImageUri"))
                                        {
                                            objQLImageVersion2.QLImageUri = (string)tempPropertyInfo.GetValue(obj_qlimage, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlImageReftype.GetProperty("QLImageData");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "QLImageData"))
                                        {
                                            objQLImageVersion2.QLImageData = (byte[])tempPropertyInfo.GetValue(obj_qlimage, null);
                                        }

                                        tempPropertyInfo = null;
                                        tempPropertyInfo = qlImageReftype.GetProperty("IsQLImageExist");
                                        if ((null != tempPropertyInfo) &&
                                            (tempPropertyInfo.Name == "IsQLImageExist"))
                                        {
                                            objQLImageVersion2.IsQLImageExist = (bool)tempPropertyInfo.GetValue(obj_qlimage, null);
                                        }
                                        objProfilePreVersion.LstQLImage.Add(objQLImageVersion2);
                                    }
                                }
                                else
                                {
                                    objProfilePreVersion.LstQLImage = null;
                                }
                            }
                            else
                            {
                                objProfilePreVersion.LstQLImage = null;
                            }
                        }

                        if (bStatus == true)
                        {
                            // Success requires ProfileUpgrade to return true. The converted
                            // profile is the only one added to the output collection.
                            if (true == ProfileUpgrade(objProfilePreVersion, out objProfileTarVersion))
                            {
                                objUserProfileCollection_out.UserProfiles.Add(objProfileTarVersion);
                                ret_UserProfileStatus = UserProfileStatus.Success;
                            }
                        }

                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions such as a failed cast or a missing list element end here, and the
                // load returns the status set so far, normally Error.
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::LoadProfileVersion2():", e.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns above, so the version-2 state
                // set at the start is cleared again.
                mBioLayer.SetProfileVersion2State(0);
                if (null != cs)
                {
                    cs.Close();
                    cs = null;
                }
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
                m_objLogger.Trace("Exiting CPMPersistentManager::LoadProfileVersion2() With eRet = ", ret_UserProfileStatus.ToString());
            }
            return ret_UserProfileStatus;
        }

        /// <summary>
        /// Converts one version-2 profile into a version-3 profile. EDS data is not carried over,
        /// websites and their logins become version-3 WDS entries, and quick-launch data and icons
        /// become SDS web shortcuts. It returns true when the website list could be read or when
        /// either quick-launch list exists. Otherwise it returns false, and ProfileV3 is null only
        /// when ProfileV2 was null.
        /// </summary>
        private bool ProfileUpgrade(UserProfileVersion2 ProfileV2,
                                    out UserProfileVersion3 ProfileV3)
        {
            bool bRet = false;
            ProfileV3 = null;

            try
            {
                m_objLogger.Trace("Entering CPMPersistentManager::ProfileUpgrade()");

                if (null != ProfileV2)
                {
                    BioLayer mBioLayer = new BioLayer();
                    string website = "";
                    ProfileV3 = new UserProfileVersion3();
                    //Upgrade from ProfileV2 to ProfileV3
                    //EDSUser
                    m_objLogger.Trace("Upgrade EDSUser To Null");
                    // Version-2 EDS settings are dropped, so the resulting profile never has an
                    // EDS part.
                    ProfileV3.EDSUser = null;

                    //WDSUser
                    if (null != ProfileV2.WDSUser)
                    {
                        m_objLogger.Trace("Start To Upgrade WDSUser");

                        ArrayList websitesV2List = null;
                        ArrayList profilesV2List = null;
                        WDSWebsiteVersion3 websiteTemp = null;
                        WDSProfileVersion3 profileTemp = null;
                        if (1 == ProfileV2.WDSUser.GetAllWebsites(out websitesV2List))
                        {
                            // The website list from the version-2 object is cast element by
                            // element to WDSWebsiteVersion2; another type would throw into the
                            // catch.
                            foreach (WDSWebsiteVersion2 website2 in websitesV2List)
                            {
                                websiteTemp = new WDSWebsiteVersion3();
                                // Lower-casing makes the test case-insensitive. This single legacy
                                // site name is mapped to its bare host before the TLD step.
                                if ("www.google.com/accounts" == website2.Name.ToLower())
                                {
                                    websiteTemp.Domain = "www.google.com";
                                }
                                else
                                {
                                    websiteTemp.Domain = website2.Name;
                                }

                                // The .exe test uses the original Name, while the lookup uses the
                                // possibly remapped domain. On success the domain becomes the
                                // returned string.
                                if ((!website2.Name.ToLower().EndsWith(".exe")) &&
                                    (mBioLayer.GetTLDFromHostName(websiteTemp.Domain, ref website)))
                                {
                                    websiteTemp.Domain = website;
                                }

                                if (1 == website2.GetAllProfiles(out profilesV2List))
                                {
                                    foreach (WDSProfileVersion2 profile2 in profilesV2List)
                                    {
                                        profileTemp = new WDSProfileVersion3();
                                        profileTemp.Account = profile2.UserID;
                                        profileTemp.Password = profile2.Password;
                                        profileTemp.FormId = profile2.FormId;
                                        // 0xFFFFFFFF is the same value DataBaseUpgrade gives 3.1
                                        // logins through unchecked((uint)-1).
                                        profileTemp.OTPBound = 0xFFFFFFFF;
                                        if (!website2.Name.ToLower().EndsWith(".exe"))
                                        {
                                            if ((!profile2.FullAddress.StartsWith(@"http:\\")) &&
                                                (!profile2.FullAddress.StartsWith("http://")) &&
                                                (!profile2.FullAddress.StartsWith(@"https:\\")) &&
                                                (!profile2.FullAddress.StartsWith("https://")))
                                            {
                                                profileTemp.FullAddr = "http://" + profile2.FullAddress;
                                            }
                                            else
                                            {
                                                profileTemp.FullAddr = profile2.FullAddress;
                                            }
                                        }
                                        else
                                        {
                                            profileTemp.FullAddr = profile2.FullAddress;
                                        }
                                        websiteTemp.AddProfile(profileTemp);
                                    }
                                }

                                // The site's QLAccountName becomes SOAccount in version 3.
                                websiteTemp.SOAccount = website2.QLAccountName;
                                ProfileV3.WDSUser.AddWebsite(websiteTemp);
                            }

                            // Set as soon as the website list was read, even if that list held no
                            // sites.
                            bRet = true;
                        }
                        else
                        {
                            ProfileV3.WDSUser = null;
                        }
                    }
                    else
                    {
                        ProfileV3.WDSUser = null;
                    }

                    //SDSUser
                    if (null != ProfileV2.ListQLData || null != ProfileV2.LstQLIcon)
                    {
                        // Runs when at least one quick-launch list exists, and sets bRet to true
                        // even if no entry qualifies.
                        m_objLogger.Trace("Start To Upgrade SDSUser");
                        SDSWebShortcutVersion3 webshortcutTemp = null;
                        if (null != ProfileV2.ListQLData)
                        {
                            foreach (QLDataVersion2 QLDataV2 in ProfileV2.ListQLData)
                            {
                                // Only data entries of the website database type whose icon type
                                // is not external-without-database qualify. Internal ones are
                                // mapped through InternalQLDataUpgrade's fixed table and skipped
                                // when it finds no match. External ones are built from their
                                // launch path.
                                if ((eQLIconTypeVersion2.QLIcon_External_NoDataBase != QLDataV2.QLIconType) &&
                                    (eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Website == QLDataV2.QLDataBaseType))
                                {
                                    // For internal entries this fresh object is replaced by
                                    // InternalQLDataUpgrade's out value.
                                    webshortcutTemp = new SDSWebShortcutVersion3();
                                    if (eQLIconTypeVersion2.QLIcon_Internal_DataBase == QLDataV2.QLIconType)
                                    {
                                        if (true == InternalQLDataUpgrade(QLDataV2,
                                                                          out webshortcutTemp))
                                        {
                                            // A trailing slash is added to Url only, while
                                            // FullAddr keeps its form, so the two can differ by
                                            // that final slash.
                                            if (!webshortcutTemp.Url.EndsWith("/"))
                                            {
                                                webshortcutTemp.Url += "/";
                                            }
                                            ProfileV3.SDSUser.AddWebShortcut(webshortcutTemp);
                                        }
                                    }
                                    else
                                    {
                                        if ((!QLDataV2.QLIconLaunchPath.StartsWith(@"http:\\")) &&
                                            (!QLDataV2.QLIconLaunchPath.StartsWith("http://")) &&
                                            (!QLDataV2.QLIconLaunchPath.StartsWith(@"https:\\")) &&
                                            (!QLDataV2.QLIconLaunchPath.StartsWith("https://")))
                                        {
                                            webshortcutTemp.Url = "http://" + QLDataV2.QLIconLaunchPath;
                                            webshortcutTemp.FullAddr = "http://" + QLDataV2.QLIconLaunchPath;
                                        }
                                        else
                                        {
                                            webshortcutTemp.Url = QLDataV2.QLIconLaunchPath;
                                            webshortcutTemp.FullAddr = QLDataV2.QLIconLaunchPath;
                                        }
                                        webshortcutTemp.IconRef = "";
                                        webshortcutTemp.Tip = QLDataV2.QLIconTip;
                                        webshortcutTemp.Guid = "";
                                        webshortcutTemp.IsShowed = 1;
                                        webshortcutTemp.IsPreloaded = 0;
                                        webshortcutTemp.IsLocalize = 1;
                                        webshortcutTemp.CategoryType = 1;
                                        webshortcutTemp.Ratio = 1;

                                        if (!webshortcutTemp.Url.EndsWith("/"))
                                        {
                                            webshortcutTemp.Url += "/";
                                        }
                                        ProfileV3.SDSUser.AddWebShortcut(webshortcutTemp);
                                    }
                                }
                            }
                        }

                        if (null != ProfileV2.LstQLIcon)
                        {
                            foreach (QLIconVersion2 LstQLIconV2 in ProfileV2.LstQLIcon)
                            {
                                // From the icon list only external-with-database entries are
                                // converted, following the same prefix and trailing-slash rules as
                                // above.
                                if (eQLIconTypeVersion2.QLIcon_External_DataBase == LstQLIconV2.QLIconType)
                                {
                                    webshortcutTemp = new SDSWebShortcutVersion3();
                                    if ((!LstQLIconV2.QLIconLaunchPath.StartsWith(@"http:\\")) &&
                                        (!LstQLIconV2.QLIconLaunchPath.StartsWith("http://")) &&
                                        (!LstQLIconV2.QLIconLaunchPath.StartsWith(@"https:\\")) &&
                                        (!LstQLIconV2.QLIconLaunchPath.StartsWith("https://")))
                                    {
                                        webshortcutTemp.Url = "http://" + LstQLIconV2.QLIconLaunchPath;
                                        webshortcutTemp.FullAddr = "http://" + LstQLIconV2.QLIconLaunchPath;
                                    }
                                    else
                                    {
                                        webshortcutTemp.Url = LstQLIconV2.QLIconLaunchPath;
                                        webshortcutTemp.FullAddr = LstQLIconV2.QLIconLaunchPath;
                                    }
                                    webshortcutTemp.IconRef = "";
                                    webshortcutTemp.Tip = LstQLIconV2.QLIconTip;
                                    webshortcutTemp.Guid = "";
                                    webshortcutTemp.IsShowed = 1;
                                    webshortcutTemp.IsPreloaded = 0;
                                    webshortcutTemp.IsLocalize = 1;
                                    webshortcutTemp.CategoryType = 1;
                                    webshortcutTemp.Ratio = 1;

                                    if (!webshortcutTemp.Url.EndsWith("/"))
                                    {
                                        webshortcutTemp.Url += "/";
                                    }
                                    ProfileV3.SDSUser.AddWebShortcut(webshortcutTemp);
                                }
                            }
                        }

                        // Shortcut conversion counts as success whether or not any shortcut was
                        // added.
                        bRet = true;
                    }
                    else
                    {
                        // With neither list present, the profile has no SDS part.
                        ProfileV3.SDSUser = null;
                    }
                }
            }
            catch (System.Exception e)
            {
                m_objLogger.Trace("Exception Occured in CPMPersistentManager::ProfileUpgrade():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CPMPersistentManager::ProfileUpgrade() With bRet =", bRet.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Maps a built-in quick-launch icon to a fixed web shortcut with its own Url and FullAddr,
        /// keeping only the tip from the source. The icon is identified by the exact,
        /// case-sensitive resource URI in QLIconUri. It returns false for any other URI or icon
        /// type, and the caller then discards the empty shortcut.
        /// </summary>
        private bool InternalQLDataUpgrade(QLDataVersion2 QLData,
                                           out SDSWebShortcutVersion3 SDSWebShortcut)
        {
            bool bRet = false;
            // Created before any test so that the out parameter is set on every path, including a
            // non-match.
            SDSWebShortcut = new SDSWebShortcutVersion3();

            //Get Site by QLDataVersion2
            if (eQLIconTypeVersion2.QLIcon_Internal_DataBase == QLData.QLIconType)
            {
                // Every match sets the same fixed flags: shown, not preloaded, localized, category
                // 1, ratio 1. Entries differ only in Url and FullAddr, and for some of them
                // FullAddr is a different address from Url.
                if (@"/TrueSuite.Icons;component/ico/Aim.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.aim.com/";
                    SDSWebShortcut.FullAddr = "http://www.aim.com/";
                    SDSWebShortcut.IconRef = "";
                    // Only Tip comes from the source entry; IconRef and Guid are left empty.
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Ask.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.ask.com/";
                    SDSWebShortcut.FullAddr = "http://www.ask.com/jsignin?o=0&l=dir";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Bebo.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.bebo.com/";
                    SDSWebShortcut.FullAddr = "http://www.bebo.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Delicious.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.delicious.com/";
                    SDSWebShortcut.FullAddr = "https://secure.delicious.com/login?jump=ub";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Digg 1.ico" == QLData.QLIconUri)
                {
                    // This entry's Url has no trailing slash; ProfileUpgrade appends one to Url
                    // but not to FullAddr.
                    SDSWebShortcut.Url = "http://digg.com/news";
                    SDSWebShortcut.FullAddr = "http://digg.com/news";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Friend-feed.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://friendfeed.com/";
                    SDSWebShortcut.FullAddr = "http://friendfeed.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/LastFm.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.last.fm/";
                    SDSWebShortcut.FullAddr = "https://www.last.fm/login";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Picasa.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://picasa.google.com/";
                    SDSWebShortcut.FullAddr = "http://picasa.google.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Reddit.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.reddit.com/";
                    SDSWebShortcut.FullAddr = "http://www.reddit.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Vimeo.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.vimeo.com/";
                    SDSWebShortcut.FullAddr = "http://www.vimeo.com/log_in";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/Xanga 2.ico" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.xanga.com/";
                    SDSWebShortcut.FullAddr = "http://www.xanga.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/youku.png" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.youku.com/";
                    SDSWebShortcut.FullAddr = "http://www.youku.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
                else if (@"/TrueSuite.Icons;component/ico/sina.png" == QLData.QLIconUri)
                {
                    SDSWebShortcut.Url = "http://www.sina.com.cn/";
                    SDSWebShortcut.FullAddr = "http://www.sina.com.cn/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;
                    bRet = true;
                }
            }

            // true only when one of the URI branches matched.
            return bRet;
        }

        /// <summary>
        /// Protected so that instances are obtained through GetInstance. Creating the logger is the
        /// constructor's only work; if that throws, the exception is swallowed and m_objLogger
        /// stays null.
        /// </summary>
        protected CPMPersistentManager()
        {
            try
            {
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }
        /// <summary>
        /// The single shared instance, created on the first GetInstance call.
        /// </summary>
        private static CPMPersistentManager m_objPMPersistentManager = null;
        /// <summary>
        /// Logger used by every method for entry, exit and exception traces.
        /// </summary>
        private TSLogNet m_objLogger = null;
        /// <summary>
        /// Fixed GUID string used in every cryptographic path. It is the whole secret in
        /// LoadProfileVersion2 and the prefix of the user password in Save and LoadProfileVersion3,
        /// and its 16 bytes are the salt in all three. Changing it makes every existing profile
        /// file undecryptable.
        /// </summary>
        private readonly string m_strencdecguid = "0C373FAB-7C83-4b2d-B18B-B298BD515E50";
    }
}
