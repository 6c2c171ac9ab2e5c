/*
 * Reads the encrypted version-2 fingerprint user store from disk and turns it into
 * FLDSUserVersion2 objects, then converts single users to the version-3 format. Callers get the
 * shared instance from GetInstance. GetUser and GetAllUsersInfo each call Load, which reads and
 * decrypts the store again on every call, with no caching between calls. Load finds the store's
 * types in a separate assembly by reflection and derives the decryption keys from a credential
 * fetched through BioLayer. It then copies each stored user's versions, account, guids and locked
 * item paths into the local classes. Every public method returns 1 on success and 0 otherwise, and
 * logs entry, exit and any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Security.Cryptography;
using TSLogAdapter;
using System.Reflection;
using BioLayerAdapter;


namespace ProfileManagement
{
    /// <summary>
    /// Gives read-only access to the version-2 store, plus a conversion of one loaded user into a
    /// version-3 profile.
    /// </summary>
    public class CFLDSPersistenceManagerVersion2
    {
        /// <summary>
        /// Created on the first GetInstance call and then reused for every later call.
        /// </summary>
        private static CFLDSPersistenceManagerVersion2 m_objPersistenceMgr = null;

        private CAccountUtilities m_objCAccountUtilities = null;

        /// <summary>
        /// Every method logs through this field, including inside its catch and finally blocks, so
        /// the field must be set for tracing to work.
        /// </summary>
        private TSLogNet m_objLogger = null;

        /// <summary>
        /// Protected, so outside callers must go through GetInstance. Any exception while creating
        /// the helpers is caught and ignored, and the affected fields stay null.
        /// </summary>
        protected CFLDSPersistenceManagerVersion2()
        {
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();

                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the instance lazily on first use. The null check and the assignment are not
        /// synchronized with each other.
        /// </summary>
        public static CFLDSPersistenceManagerVersion2 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CFLDSPersistenceManagerVersion2();
            }

            return m_objPersistenceMgr;
        }

        /// <summary>
        /// Looks up one user by account in a freshly loaded store. Returns 1 and sets objUser_out
        /// when a match is found. Otherwise it returns 0, and objUser_out stays null.
        /// </summary>
        public int GetUser(string strUserName, string strDomainName, out FLDSUserVersion2 objUser_out)
        {
            int intResult = 0;
            objUser_out = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion2::GetUser()");

                FLDSUsersCollectionVersion2 objUserCollection = null;

                // Load re-reads and decrypts the file here. A failed load leaves intResult at 0
                // without searching.
                if (this.Load(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");

                    // The collection decides whether to match by SID or by name and domain. Only
                    // its result of 1 counts as found.
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        intResult = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion2::GetUser():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion2::GetUser() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /// <summary>
        /// Builds a version-3 user from a version-2 user and returns 1 when it does. A null input,
        /// or a user with no guids, returns 0 with ProfileV3 left null.
        /// </summary>
        public int ProfileUpgrade(FLDSUserVersion2 ProfileV2, out FLDSUserVersion3 ProfileV3)
        {
            int intResult = 0;
            ProfileV3 = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion2::ProfileUpgrade()");

                if (ProfileV2 != null)
                {
                    m_objLogger.Trace("Start To Upgrade FLDSUser");

                    ArrayList strAllItems = null;
                    FLDSItemInfoVersion3 objItemInfo = null;

                    // Check Is User Really Set, Otherwise 
                    // User will Update Wrongly 
                    if (ProfileV2.ListUserGuid.Count > 0)
                    {

                        // ProfileV3 is assigned before the copying starts. If an exception is
                        // thrown later, the caller receives a partly filled object with a result
                        // of 0, so check the return value rather than ProfileV3.
                        ProfileV3 = new FLDSUserVersion3();

                        ProfileV3.SID = ProfileV2.SID;
                        ProfileV3.Name = ProfileV2.Name;
                        ProfileV3.Domain = ProfileV2.Domain;

                        foreach (string strUserGuid in ProfileV2.ListUserGuid)
                        {
                            ProfileV3.ListUserGuid.Add(strUserGuid);
                        }


                        // If GetAllItems does not return 1, the upgrade still succeeds, and the
                        // new profile has guids but no items.
                        if (ProfileV2.GetAllItems(out strAllItems) == 1)
                        {
                            foreach (FLDSItemInfoVersion2 strItemPath in strAllItems)
                            {
                                objItemInfo = new FLDSItemInfoVersion3();

                                // Only the path is carried over, with the version-3 extension
                                // added. For example, C:\docs\a.txt becomes C:\docs\a.txt.fpl.
                                objItemInfo.ItemPath = strItemPath.ItemPath + ".fpl";

                                ProfileV3.AddItem(objItemInfo);
                            }
                        }

                        intResult = 1;
                    }


                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion2::ProfileUpgrade():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion2::ProfileUpgrade() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /// <summary>
        /// Returns the whole freshly loaded store. The result is 1 only when Load succeeds;
        /// otherwise the out value stays null.
        /// </summary>
        public int GetAllUsersInfo(out FLDSUsersCollectionVersion2 objUserCollection_out)
        {
            int intResult = 0;
            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion2::GetAllUsersInfo()");

                if (this.Load(out objUserCollection_out))
                {
                    intResult = 1;
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion2::GetAllUsersInfo():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion2::GetAllUsersInfo() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /// <summary>
        /// Builds the store path from the Windows system folder, two fixed subfolder names and a
        /// fixed file name. Because it only concatenates non-empty literals, the result is never
        /// empty.
        /// </summary>
        private string GetFileName()
        {
            string strPath = "";
            string strFileName = "";

            string strSystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

            strPath = strSystemPath + @"\" + "wocaffe";

            // Start Location Needs FPLDS Existing
            strPath += @"\" + "dmjadafq" + @"\";

            strFileName = strPath + "TrueSuite.fplds";

            return strFileName;
        }

        /// <summary>
        /// Loads and decrypts the store. It returns true with a filled collection, or false with a
        /// null collection. The steps run in order: find the types and methods, check that the
        /// types can be instantiated, get the credential, decrypt, then copy each user across. A
        /// failure at any step stops the rest.
        /// </summary>
        private bool Load(out FLDSUsersCollectionVersion2 objUserCollection_out)
        {
            bool bRet = false;
            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion2::Load()");


                string strFileName = this.GetFileName();
                string strDllPath = "";

                CRouteServices objRouteService = new CRouteServices();
                // The install directory is joined to the assembly name with no separator added, so
                // GetInstallDirPath must return a path that ends in a backslash.
                objRouteService.GetInstallDirPath(out strDllPath);

                strDllPath += @"TrueSuite.FPLDS.dll";

                // GetFileName never returns null or an empty string, so this branch is always
                // taken.
                if (strFileName != null && strFileName != "")
                {
                    Assembly objAssembly = null;
                    // LoadFrom throws if the file is missing or cannot be loaded, and the outer
                    // catch turns that into a false result.
                    objAssembly = Assembly.LoadFrom(strDllPath);

                    if (objAssembly == null || objAssembly.FullName == null || objAssembly.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");
                        return false;
                    }

                    Type objType1 = null, objType2 = null, objType3 = null;

                    // These names must match the store assembly exactly. A missing type makes
                    // GetType return null, and Load then returns false.
                    objType1 = objAssembly.GetType("TrueSuite.FPLDS.FPLUsersCollection");
                    objType2 = objAssembly.GetType("TrueSuite.FPLDS.FPLUser");
                    objType3 = objAssembly.GetType("TrueSuite.FPLDS.FPLLockedItemInfo");

                    if (objType1 == null || objType1.FullName == null || objType1.FullName == "" ||
                        objType2 == null || objType2.FullName == null || objType2.FullName == "" ||
                        objType3 == null || objType3.FullName == null || objType3.FullName == "")
                    {
                        return false;
                    }

                    MethodInfo objMethodInfo1 = null, objMethodInfo2 = null, objMethodInfo3 = null;

                    // Each method is looked up by a single ref ArrayList parameter. Each one is
                    // later expected to fill that list and return an int, where 1 means success.
                    objMethodInfo1 = objType1.GetMethod("UpgradeGetAllUser", new Type[] { typeof(ArrayList).MakeByRefType() });
                    objMethodInfo2 = objType2.GetMethod("GetAllGuids", new Type[] { typeof(ArrayList).MakeByRefType() });
                    objMethodInfo3 = objType2.GetMethod("GetAllLockedItems", new Type[] { typeof(ArrayList).MakeByRefType() });


                    if (objMethodInfo1 == null || objMethodInfo1.Name == null || objMethodInfo1.Name == "" ||
                        objMethodInfo2 == null || objMethodInfo2.Name == null || objMethodInfo2.Name == "" ||
                        objMethodInfo3 == null || objMethodInfo3.Name == null || objMethodInfo3.Name == "")
                    {
                        return false;
                    }

                    Object objFPLDS = null, objFPLUser = null, objFPLLockedItemInfo = null;

                    // These instances only need to be non-null here. objFPLDS is replaced by the
                    // decrypted object below.
                    objFPLDS = Activator.CreateInstance(objType1);
                    objFPLUser = Activator.CreateInstance(objType2);
                    objFPLLockedItemInfo = Activator.CreateInstance(objType3);

                    if (objFPLDS == null || objFPLUser == null || objFPLLockedItemInfo == null)
                    {
                        return false;
                    }

                    BioLayer objBioLayer = new BioLayer();
                    Cert objCert = new Cert();
                    // Fills Cert1, Cert2 and Cert3 for the store-load credential type. If this
                    // fails, decryption is skipped and Load returns false.
                    bRet = objBioLayer.GetCredential(CERTType.CERT_TYPE_FPLOAD, ref objCert);
                    

                    if (bRet == true)
                    {
                        m_objLogger.Trace("Get Credential Success");

                        
                        MD5CryptoServiceProvider objMD5CryptoServiceProvider = new MD5CryptoServiceProvider();

                        // Each MD5 hash has 16 bytes, and ASCII decoding turns it into 16
                        // characters. The first key part is the hashes of Cert1 and Cert2 joined
                        // into 32 characters, and the second key part is the 16 characters from
                        // Cert3.
                        string strKeyPart1 = System.Text.Encoding.ASCII.GetString(objMD5CryptoServiceProvider.ComputeHash(
                                                     System.Text.Encoding.ASCII.GetBytes(objCert.Cert1)
                                                    )
                                                );

                        strKeyPart1 += System.Text.Encoding.ASCII.GetString(objMD5CryptoServiceProvider.ComputeHash(
                                                     System.Text.Encoding.ASCII.GetBytes(objCert.Cert2)
                                                    )
                                                );

                        string strKeyPart2 = System.Text.Encoding.ASCII.GetString(objMD5CryptoServiceProvider.ComputeHash(
                                                     System.Text.Encoding.ASCII.GetBytes(objCert.Cert3)
                                                    )
                                                );


                        CAESEncrypt objCAESEncrypt = new CAESEncrypt();

                        // On success, objFPLDS becomes the deserialized users collection read from
                        // the file.
                        bRet = objCAESEncrypt.DecryptObjectFromFile(strFileName, strKeyPart1, strKeyPart2, out objFPLDS);
                    }

                    if (bRet == true)
                    {
                        m_objLogger.Trace("FPLDS Decrypt Success");
                        // Reset so that a null decrypted object still makes Load fail, even though
                        // decryption itself reported success.
                        bRet = false;

                        if (objFPLDS != null)
                        {
                            m_objLogger.Trace("Construct FPLUsersCollection Successfully");
                            objUserCollection_out = new FLDSUsersCollectionVersion2();
                            bRet = true;
                        }
                    }

                    if (bRet == true)
                    {
                        m_objLogger.Trace("Start To Construct FLDSUser List");
                        ArrayList objMsg1 = null;
                        Object[] objInvokeArgs1 = null;

                        ArrayList objMsg2 = null;
                        Object[] objInvokeArgs2 = null;

                        ArrayList objMsg3 = null;
                        Object[] objInvokeArgs3 = null;

                        objMsg1 = new ArrayList();

                        // Invoke writes ref parameters back into the argument array, so the filled
                        // list is read from objInvokeArgs1[0] after the call, not from objMsg1.
                        objInvokeArgs1 = new Object[] { objMsg1 };

                        // The unboxing cast requires the reflected method to return Int32. Any
                        // other return type throws, and the catch turns that into a failure.
                        Int32 rc = (Int32)objMethodInfo1.Invoke(objFPLDS, objInvokeArgs1);

                        // Any value other than 1 leaves the collection empty, yet Load still
                        // returns true. An empty store therefore also gives true with no users.
                        if (rc == 1)
                        {
                            m_objLogger.Trace("Construct FLDSUser List Successfully");

                            objMsg1 = (ArrayList)objInvokeArgs1[0];

                            if (objMsg1.Count > 0)
                            {
                                FLDSUserVersion2 objFLDSUser = null;


                                FLDSItemInfoVersion2 objItemInfo2 = null;

                                PropertyInfo objPropertyInfo = null;

                                // One FLDSUserVersion2 is built for each stored user object. Each
                                // property is looked up on the user type and copied only when it
                                // exists.
                                for (int i = 0; i < objMsg1.Count; i++)
                                {
                                    objFPLUser = objMsg1[i];

                                    objFLDSUser = new FLDSUserVersion2();

                                    objPropertyInfo = null;

                                    objPropertyInfo = objType2.GetProperty("MajorVersion");

                                    if (objPropertyInfo != null && objPropertyInfo.Name == "MajorVersion")
                                    {
                                        // The stored property must be a UInt32 for this unboxing
                                        // cast. A missing property gives version 0.
                                        objFLDSUser.MajorVersion = (UInt32)(objPropertyInfo.GetValue(objFPLUser, null));
                                    }
                                    else
                                    {
                                        objFLDSUser.MajorVersion = 0;
                                    }

                                    objPropertyInfo = null;

                                    objPropertyInfo = objType2.GetProperty("MinorVersion");

                                    if (objPropertyInfo != null && objPropertyInfo.Name == "MinorVersion")
                                    {
                                        objFLDSUser.MinorVersion = (UInt32)(objPropertyInfo.GetValue(objFPLUser, null));
                                    }
                                    else
                                    {
                                        objFLDSUser.MinorVersion = 0;
                                    }
                                    objPropertyInfo = null;

                                    objPropertyInfo = objType2.GetProperty("SID");

                                    if (objPropertyInfo != null && objPropertyInfo.Name == "SID")
                                    {
                                        // When the property is missing, SID keeps whatever value
                                        // FLDSUserVersion2 starts with.
                                        objFLDSUser.SID = (string)(objPropertyInfo.GetValue(objFPLUser, null));
                                    }

                                    objPropertyInfo = null;

                                    objPropertyInfo = objType2.GetProperty("strUserName");

                                    if (objPropertyInfo != null && objPropertyInfo.Name == "strUserName")
                                    {                                     
                                        // The stored value holds name and domain joined by '@'.
                                        // For example, alice@CORP gives Name alice and Domain
                                        // CORP. A value without '@' makes index 1 throw, and the
                                        // whole load then fails.
                                        objFLDSUser.Name = ((string)(objPropertyInfo.GetValue(objFPLUser, null))).Split(new Char[] { '@' })[0];
                                        objFLDSUser.Domain = ((string)(objPropertyInfo.GetValue(objFPLUser, null))).Split(new Char[] { '@' })[1];
                                    }
                                    objPropertyInfo = null;
                                    objPropertyInfo = objType2.GetProperty("bFeatureStatus");

                                    if (objPropertyInfo != null && objPropertyInfo.Name == "bFeatureStatus")
                                    {
                                        objFLDSUser.FeatureStatus = (Boolean)(objPropertyInfo.GetValue(objFPLUser, null));
                                    }
                                    objMsg2 = new ArrayList();

                                    objInvokeArgs2 = new Object[] { objMsg2 }; 

                                    // Guids are copied only when the call returns 1. Otherwise the
                                    // user keeps an empty guid list.
                                    rc = (Int32)objMethodInfo2.Invoke(objFPLUser, objInvokeArgs2);

                                    if (rc == 1)
                                    {
                                        m_objLogger.Trace("Construct Guids Successfully");

                                        objMsg2 = (ArrayList)objInvokeArgs2[0];

                                        if (objMsg2.Count > 0)
                                        {
                                            for (int j = 0; j < objMsg2.Count; j++)
                                            {
                                                objFLDSUser.ListUserGuid.Add((string)objMsg2[j]);
                                            }
                                        }
                                    }

                                    objMsg3 = new ArrayList();

                                    objInvokeArgs3 = new Object[] { objMsg3 }; 

                                    // Each locked item becomes one FLDSItemInfoVersion2 that
                                    // carries only its path.
                                    rc = (Int32)objMethodInfo3.Invoke(objFPLUser, objInvokeArgs3);

                                    if (rc == 1)
                                    {
                                        m_objLogger.Trace("Construct FPLLockedItemInfos Successfully");

                                        objMsg3 = (ArrayList)objInvokeArgs3[0];

                                        if (objMsg3.Count > 0)
                                        {
                                            for (int k = 0; k < objMsg3.Count; k++)
                                            {
                                                objFPLLockedItemInfo = objMsg3[k];

                                                objItemInfo2 = new FLDSItemInfoVersion2();

                                                objPropertyInfo = null;

                                                objPropertyInfo = objType3.GetProperty("strItemPath");

                                                if (objPropertyInfo != null && objPropertyInfo.Name == "strItemPath")
                                                {
                                                    // When the strItemPath property is missing, the item
                                                    // is still added, with its path left unset.
                                                    objItemInfo2.ItemPath = (string)(objPropertyInfo.GetValue(objFPLLockedItemInfo, null));
                                                }

                                                objFLDSUser.AddItem(objItemInfo2);
                                            }
                                        }
                                    }

                                    // AddUser checks the account with IsValid and drops the user
                                    // if that check fails. The return value is ignored here, so a
                                    // rejected user simply does not appear in the result.
                                    objUserCollection_out.AddUser(objFLDSUser);
                                }
                            }
                        }

                    }
                }


            }
            catch (Exception ex)
            {
                // Clearing the output makes sure a partly built collection is never returned after
                // an exception.
                bRet = false;
                objUserCollection_out = null;
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion2::Load():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion2::Load() With bRet =", bRet.ToString());
            }
            return bRet;
        }
    }
}
