/*
 * Reads user accounts and shared settings from the older encrypted EDS store, turns them into the
 * Version2 profile types, and maps a single Version2 user to a Version3 user. GetUser and
 * GetAllUsersInfo both go through Load, which runs on every call and caches nothing. Load loads
 * the EDS assembly by reflection, gets a certificate from BioLayer, derives an AES key and IV from
 * MD5 digests of the certificate strings, decrypts the file, and copies the settings and users
 * property by property. Public methods return 1 for success and 0 otherwise, and they log
 * exceptions instead of rethrowing them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TSLogAdapter;
using System.Xml.Serialization;
using BioLayerAdapter;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;

namespace ProfileManagement
{
    /// <summary>
    /// Callers get the shared instance from GetInstance. The protected constructor stops outside
    /// code from creating other instances, although a derived class still can.
    /// </summary>
    public class CEDSPersistenceManagerVersion2
    {
        #region Member Variables

        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process, so every
        /// caller shares the same logger and account utilities.
        /// </summary>
        private static CEDSPersistenceManagerVersion2 m_objPersistenceMgr = null;
        private CAccountUtilities m_objCAccountUtilities = null;
        /// <summary>
        /// Logger created with the ProfileManagement source name. Every public method and Load
        /// write entry, exit and exception traces through it.
        /// </summary>
        private TSLogNet m_objLogger = null;

        #endregion

        protected CEDSPersistenceManagerVersion2()
        {
            // Any failure while building the helpers is swallowed, so construction never throws
            // and GetInstance still stores and returns the instance.
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        public static CEDSPersistenceManagerVersion2 GetInstance()
        {
            // The instance is created only on the first call. Later calls return the same object,
            // so the constructor's work runs once.
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CEDSPersistenceManagerVersion2();
            }

            return m_objPersistenceMgr;
        }

        #region Public Methods

        // Get user which from old EDS file
        public int GetUser(string strUserName, string strDomainName, out EDSUserVersion2 objUser_out)
        {
            // Becomes 1 only when a matching user is found. It stays 0 when the file cannot be
            // loaded, when no user matches, or when an exception is raised.
            int intResult = 0;
            objUser_out = null;

            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion2::GetUser()");                

                EDSUserCollectionVersion2 objUserCollection = null;
                // Load decrypts and parses the whole store on every call, so each single-user
                // lookup pays the full cost of reading the file.
                if (Load(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");

                    // The Version2 collection's GetUser signals a match with 1. Any other result
                    // leaves intResult at 0, and objUser_out holds whatever that call set.
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        intResult = 1;
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and absorbed here, so callers see only the 0 result.
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion2::GetUser():", ex.Message);
            }
            finally
            {
                // Runs on success, failure and exception alike, so each entry trace is paired with
                // an exit trace that carries the result.
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion2::GetUser() With intResult =", intResult.ToString());
            }

            return intResult;
        }

        // Change profile from v2 to v3
        public int ProfileUpgrade(EDSUserVersion2 ProfileV2, out EDSUserVersion3 ProfileV3)
        {
            // Stays 0 with ProfileV3 null when ProfileV2 is null, because nothing is built in that
            // case.
            int intResult = 0;
            ProfileV3 = null;

            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion2::ProfileUpgrade()");

                if (ProfileV2 != null)
                {
                    m_objLogger.Trace("Start To Upgrade EDSUser");

                    // Carries over only the identity, the password and three feature flags. Other
                    // Version2 fields, such as EnableAutoLogon, Theme or the LED position, are not
                    // copied by this method.
                    ProfileV3 = new EDSUserVersion3();
                    ProfileV3.SID = ProfileV2.SID;
                    ProfileV3.Name = ProfileV2.Name;
                    ProfileV3.Domain = ProfileV2.Domain;
                    // The password string is copied as held in the Version2 object, with no
                    // change.
                    ProfileV3.Password = ProfileV2.Password;
                    // Version2 holds these flags as bool and Version3 holds them as numbers. For
                    // example, EnableFUS true, EnableQL false and LEDEnabled true give
                    // IsFusEnabled 1, IsQLEnabled 0 and IsLEDEnabled 1.
                    if (ProfileV2.EnableFUS == true)
                        ProfileV3.IsFusEnabled = 1;
                    else
                        ProfileV3.IsFusEnabled = 0;
                    if (ProfileV2.EnableQL == true)
                        ProfileV3.IsQLEnabled = 1;
                    else
                        ProfileV3.IsQLEnabled = 0;
                    if (ProfileV2.LEDEnabled == true)
                        ProfileV3.IsLEDEnabled = 1;
                    else
                        ProfileV3.IsLEDEnabled = 0;

                    // Reached only when ProfileV2 was non-null and every assignment completed
                    // without an exception.
                    intResult = 1;
                }
            }
            catch (System.Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion2::ProfileUpgrade():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion2::ProfileUpgrade() With intResult =", intResult.ToString());
            }

            return intResult;
        }

        #endregion

        #region Helper Methods

        // Get the accounts in old EDS file
        public int GetAllUsersInfo(out EDSUserCollectionVersion2 objUserCollection_out)
        {
            // Becomes 1 whenever Load succeeds. The collection may still hold no users, because
            // Load also succeeds when the store lists none.
            int intResult = 0;
            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion2::GetAllUsersInfo()");

                // On failure, Load may already have set objUserCollection_out. Callers should
                // therefore rely on the returned value rather than on a null check.
                if (Load(out objUserCollection_out))
                {
                    intResult = 1;
                }
            }
            catch (System.Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion2::GetAllUsersInfo():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion2::GetAllUsersInfo() With intResult =", intResult.ToString());
            }

            return intResult;
        }

        // Get the old EDS file name
        private string GetFileName()
        {
            // Builds the full path of the encrypted store from the Windows system folder and a
            // fixed relative path. The file is neither read nor checked for existence here.
            string strFileFullPath = "";
            string strFilePath = "";
            // GetFolderPath returns the directory without a trailing separator, which is why the
            // next segment begins with a backslash.
            string strSystemDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            strFilePath = strSystemDir + @"\wocaffe";
            strFilePath += @"\dmjadafq\";
            // The directory part already ends with a backslash, so the file name is appended
            // directly.
            strFileFullPath = strFilePath + "Truesuite.eds";

            return strFileFullPath;
        }

        // Load the content in old EDS file
        private bool Load(out EDSUserCollectionVersion2 objUserCollection_out)
        {
            // bRet is reused across stages: first the credential lookup, then decryption, and
            // finally whether an output collection was built.
            bool bRet = false;
            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion2::Load()");

                // Path of the encrypted data file. The assembly that defines the types stored in
                // it is found separately, under the install directory.
                string strFileName = GetFileName();
                string strFilePath = "";
                // The install directory comes from CRouteServices. The assembly file name is
                // appended with no separator added here, so the returned directory string is used
                // exactly as given.
                CRouteServices objRouteService = new CRouteServices();
                objRouteService.GetInstallDirPath(out strFilePath);
                strFilePath += "TrueSuite.EDS.dll";

                // Guards against an empty path before any assembly or file work starts.
                if (strFileName != null && strFileName != "")
                {
                    Assembly Assem = null;                  
                    // LoadFrom throws when the file is missing or is not a valid assembly. That
                    // exception reaches the catch below, and Load returns false.
                    Assem = Assembly.LoadFrom(strFilePath);
                    // A loaded assembly with no name is treated the same as a failed load.
                    if (Assem == null || Assem.FullName == null || Assem.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");
                        return false;
                    }
                  
                    Type UserCollectionType = null;
                    Type IndepedentSettingType = null;
                    Type UserItemType = null;
                    // The three types are looked up by full name. GetType returns null when a name
                    // is absent, and the check below turns that into a false result.
                    UserCollectionType = Assem.GetType("TrueSuite.EDS.EDSUserCollection");
                    IndepedentSettingType = Assem.GetType("TrueSuite.EDS.UserIndependentSetting");
                    UserItemType = Assem.GetType("TrueSuite.EDS.EDSUser");
                    // All three types must be present. Load gives up if the collection, settings
                    // or user type is missing.
                    if (UserCollectionType == null || UserCollectionType.FullName == null || UserCollectionType.FullName == "" ||
                        IndepedentSettingType == null || IndepedentSettingType.FullName == null || IndepedentSettingType.FullName == "" ||
                        UserItemType == null || UserItemType.FullName == null || UserItemType.FullName == "")
                    {
                        return false;
                    }
                  
                    // Selects the UpgradeGetAllUser overload whose single parameter is a ref
                    // ArrayList. MakeByRefType is needed because a plain ArrayList type would not
                    // match a by-reference parameter.
                    MethodInfo methodInfo = UserCollectionType.GetMethod("UpgradeGetAllUser", new Type[] { typeof(System.Collections.ArrayList).MakeByRefType() });
                    // Without this method there is no way to list the users, so Load stops before
                    // any decryption.
                    if (methodInfo == null || methodInfo.Name == null || methodInfo.Name == "")
                    {
                        return false;
                    }


                    object objEDS = null;
                    object objIndependentSetting = null;
                    object objItem = null;
                    // These types need public parameterless constructors. When decryption
                    // succeeds, objEDS is replaced by the decrypted object. The blank settings
                    // and item instances only confirm that the types can be built and are
                    // overwritten later.
                    objEDS = System.Activator.CreateInstance(UserCollectionType);
                    objIndependentSetting = System.Activator.CreateInstance(IndepedentSettingType);
                    objItem = System.Activator.CreateInstance(UserItemType);
                    // A null instance from any of the three types ends Load before the credential
                    // is requested.
                    if (objEDS == null || objIndependentSetting == null || objItem == null)
                    {
                        return false;
                    }

                    // The EdsFileCert credential supplies three strings. Cert1 and Cert2 produce
                    // the key, and Cert3 produces the IV.
                    BioLayer objBioLayer = new BioLayer();
                    Cert objCert = new Cert();                    
                    // When no credential is returned, bRet stays false, decryption is skipped, and
                    // Load returns false without building a collection.
                    bRet = objBioLayer.GetCredential(CERTType.EdsFileCert, ref objCert);
                    if (bRet == true)
                    {
                        m_objLogger.Trace("Get Credential Success");

                        MD5 md5Hash = new MD5CryptoServiceProvider();
                        // Each MD5 digest is 16 bytes, and ASCII decoding gives one character per
                        // byte. The key string is therefore 32 characters from two digests, and
                        // the IV string below is 16 characters. CAESEncrypt receives these strings
                        // exactly as built.
                        string strKey = System.Text.Encoding.ASCII.GetString(md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert1)));
                        strKey += System.Text.Encoding.ASCII.GetString(md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert2)));
                        string strIV = System.Text.Encoding.ASCII.GetString(md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert3)));               

                        CAESEncrypt objCAESEncrypt = new CAESEncrypt();
                        // On success, DecryptObjectFromFile replaces objEDS with the object read
                        // from the file, and the instance created earlier is discarded. Its result
                        // becomes the new bRet.
                        bRet = objCAESEncrypt.DecryptObjectFromFile(strFileName, strKey, strIV, out objEDS);                        
                    }

                    // Also false when the credential lookup failed, because bRet then still
                    // carries that result.
                    if (bRet == true)
                    {
                        m_objLogger.Trace("EDS Decrypt Success");

                        // Reset so that a null decrypted object leads to a false result. It is set
                        // to true again only after the output collection exists.
                        bRet = false;
                        if (objEDS != null)
                        {
                            m_objLogger.Trace("Construct EDSUserCollection Successfully");                                                                                        

                            // Created before the settings copy so that the copied values have a
                            // target. From this point the out parameter is non-null, even if a
                            // later step throws.
                            objUserCollection_out = new EDSUserCollectionVersion2();

                            PropertyInfo pi = null;
                            // The name must match the EDS assembly's spelling exactly, because
                            // GetProperty is case-sensitive and the name is passed as a literal.
                            pi = UserCollectionType.GetProperty("IndepedentSetting");
                            if (pi != null && "IndepedentSetting" == pi.Name)
                            {
                                objIndependentSetting = pi.GetValue(objEDS, null);
                                // A null settings object in the decrypted data skips every copy
                                // below and ends with a null IndepedentSetting in the output.
                                if (objIndependentSetting != null)
                                {
                                    PropertyInfo piIndependentSetting = null;                                    
                                   
                                    piIndependentSetting = null;
                                    // Each setting is copied only when the EDS type has that
                                    // property. A property missing from the file's assembly leaves
                                    // the value already in the output settings.
                                    piIndependentSetting = IndepedentSettingType.GetProperty("LEDPosX");
                                    if (piIndependentSetting != null && "LEDPosX" == piIndependentSetting.Name)
                                    {
                                        // GetValue returns a boxed object, and the cast unboxes
                                        // it. If the EDS property has a different type, such as
                                        // float instead of double, an InvalidCastException ends
                                        // Load through the outer catch.
                                        objUserCollection_out.IndepedentSetting.LEDPosX = (double)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("LEDPosY");
                                    if (piIndependentSetting != null && "LEDPosY" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.LEDPosY = (double)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("LEDEnabled");
                                    if (piIndependentSetting != null && "LEDEnabled" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.LEDEnabled = (bool)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("LEDDefault");
                                    if (piIndependentSetting != null && "LEDDefault" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.LEDDefault = (bool)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("LEDColor");
                                    if (piIndependentSetting != null && "LEDColor" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.LEDColor = (string)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("UpdateTime");
                                    if (piIndependentSetting != null && "UpdateTime" == piIndependentSetting.Name)
                                    {
                                        // DateTime is a value type, so a null or differently typed
                                        // value makes this cast throw rather than copy a default.
                                        objUserCollection_out.IndepedentSetting.UpdateTime = (DateTime)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("SerialNumber");
                                    if (piIndependentSetting != null && "SerialNumber" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.SerialNumber = (string)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                    
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("OriginalData");
                                    if (piIndependentSetting != null && "OriginalData" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.OriginalData = (DateTime)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }

                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("CurVerStatus");
                                    if (piIndependentSetting != null && "CurVerStatus" == piIndependentSetting.Name)
                                    {
                                        // The boxed value is unboxed to VersionStatusVersion2.
                                        // This works when the EDS enum has the same underlying
                                        // type, and only the numeric value carries over, not the
                                        // member name.
                                        objUserCollection_out.IndepedentSetting.CurVerStatus =
                                            (VersionStatusVersion2)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("FeaturePurchased");
                                    if (piIndependentSetting != null && "FeaturePurchased" == piIndependentSetting.Name)
                                    {
                                        // The EDS property must also be boxed as a byte. A boxed
                                        // int would not unbox to byte and would throw.
                                        objUserCollection_out.IndepedentSetting.FeaturePurchased = (byte)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                   
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("FeatureTrial");
                                    if (piIndependentSetting != null && "FeatureTrial" == piIndependentSetting.Name)
                                    {
                                        objUserCollection_out.IndepedentSetting.FeatureTrial = (byte)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }
                                    
                                    piIndependentSetting = null;
                                    piIndependentSetting = IndepedentSettingType.GetProperty("TrialDays");
                                    if (piIndependentSetting != null && "TrialDays" == piIndependentSetting.Name)
                                    {
                                        // Last setting copied. The output settings now mirror
                                        // every property that the EDS type exposes under these
                                        // names.
                                        objUserCollection_out.IndepedentSetting.TrialDays = (int)piIndependentSetting.GetValue(objIndependentSetting, null);
                                    }                                    
                                }
                                else
                                {
                                    // A null settings object in the decrypted data is passed on as
                                    // a null IndepedentSetting, so code reading the output must
                                    // allow for it.
                                    objUserCollection_out.IndepedentSetting = null;
                                }
                            }
                            else
                            {
                                // The same null result applies when the EDS collection type has no
                                // IndepedentSetting property.
                                objUserCollection_out.IndepedentSetting = null;
                            }                                                       

                            // From here on, Load reports success even if the user list below turns
                            // out empty or UpgradeGetAllUser does not return 1.
                            bRet = true;
                            
                        }
                    }

                    // Users are built only after decryption and the settings step have succeeded.
                    if (bRet == true)
                    {
                        m_objLogger.Trace("Start To Construct EDSUser List");

                        // Reflection passes by-reference arguments through this object array. The
                        // invoked method may replace the list, and the array slot receives the
                        // final reference after Invoke.
                        ArrayList lstUsers = new ArrayList();
                        object[] items = new object[] { lstUsers };
                        // UpgradeGetAllUser returns an int, which is unboxed here. Only 1 counts
                        // as success; any other value leaves the output with no users while bRet
                        // stays true.
                        int iConstructSuccess = (int)methodInfo.Invoke(objEDS, items);
                        if (iConstructSuccess == 1)
                        {
                            m_objLogger.Trace("Construct EDSUser List Successfully");

                            // Read back from the array rather than reusing lstUsers, because the
                            // ref parameter may have been reassigned inside the invoked method.
                            lstUsers = (ArrayList)items[0];
                            // An empty list is not an error. The collection is returned with no
                            // users.
                            if (lstUsers.Count > 0)
                            {
                                EDSUserVersion2 objUser = null;
                                PropertyInfo pi = null;
                                // Items are converted and passed to AddUser in the order of the
                                // EDS list.
                                for (int i = 0; i < lstUsers.Count; ++i)
                                {
                                    objItem = lstUsers[i];
                                    // A fresh EDSUserVersion2 is built for each item. Properties
                                    // missing from the EDS type leave whatever the new object
                                    // starts with, except the two version numbers, which are set
                                    // to 0 explicitly.
                                    objUser = new EDSUserVersion2();

                                    pi = null;
                                    // Version numbers are uint in both types. A missing property
                                    // yields 0, so every converted user carries a definite
                                    // version.
                                    pi = UserItemType.GetProperty("MajorVersion");
                                    if (pi != null && "MajorVersion" == pi.Name)
                                    {
                                        objUser.MajorVersion = (uint)pi.GetValue(objItem, null);
                                        
                                    }
                                    else
                                    {
                                        objUser.MajorVersion = 0;
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("MinorVersion");
                                    if (pi != null && "MinorVersion" == pi.Name)
                                    {
                                        objUser.MinorVersion = (uint)pi.GetValue(objItem, null);

                                    }
                                    else
                                    {
                                        objUser.MinorVersion = 0;
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("SID");
                                    if (pi != null && "SID" == pi.Name)
                                    {
                                        // Reference-typed values such as SID, Name and Domain are
                                        // copied as they are, and null stays null.
                                        objUser.SID = (string)pi.GetValue(objItem, null);
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("Name");
                                    if (pi != null && "Name" == pi.Name)
                                    {
                                        objUser.Name = (string)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("Domain");
                                    if (pi != null && "Domain" == pi.Name)
                                    {
                                        objUser.Domain = (string)pi.GetValue(objItem, null);
                                    }
                                   
                                    pi = null;
                                    pi = UserItemType.GetProperty("Password");
                                    if (pi != null && "Password" == pi.Name)
                                    {
                                        // The password is copied exactly as it is stored in the
                                        // decrypted object.
                                        objUser.Password = (string)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("EnableAutoLogon");
                                    if (pi != null && "EnableAutoLogon" == pi.Name)
                                    {
                                        // Bool, int and uint properties unbox only from the same
                                        // boxed type. A mismatch throws and ends Load through the
                                        // outer catch.
                                        objUser.EnableAutoLogon = (bool)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("EnableFUS");
                                    if (pi != null && "EnableFUS" == pi.Name)
                                    {
                                        objUser.EnableFUS = (bool)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("EnableQL");
                                    if (pi != null && "EnableQL" == pi.Name)
                                    {
                                        objUser.EnableQL = (bool)pi.GetValue(objItem, null);
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("IsEnableIEToolBar");
                                    if (pi != null && "IsEnableIEToolBar" == pi.Name)
                                    {
                                        objUser.IsEnableIEToolBar = (bool)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("WinLogOnStatus");
                                    if (pi != null && "WinLogOnStatus" == pi.Name)
                                    {
                                        objUser.WinLogOnStatus = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("TileImagePath");
                                    if (pi != null && "TileImagePath" == pi.Name)
                                    {
                                        objUser.TileImagePath = (string)pi.GetValue(objItem, null);
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("TouchControlsIndex");
                                    if (pi != null && "TouchControlsIndex" == pi.Name)
                                    {
                                        objUser.TouchControlsIndex = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("PremiumTrialNtfWinStatus");
                                    if (pi != null && "PremiumTrialNtfWinStatus" == pi.Name)
                                    {
                                        objUser.PremiumTrialNtfWinStatus = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("iStartupFlag");
                                    if (pi != null && "iStartupFlag" == pi.Name)
                                    {
                                        objUser.iStartupFlag = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("TouchToLaunchStatus");
                                    if (pi != null && "TouchToLaunchStatus" == pi.Name)
                                    {
                                        objUser.TouchToLaunchStatus = (int)pi.GetValue(objItem, null);
                                    }
                                   
                                    pi = null;
                                    pi = UserItemType.GetProperty("ShowStartWindowAgainStatus");
                                    if (pi != null && "ShowStartWindowAgainStatus" == pi.Name)
                                    {
                                        objUser.ShowStartWindowAgainStatus = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("RunFromTTLStatus");
                                    if (pi != null && "RunFromTTLStatus" == pi.Name)
                                    {
                                        objUser.RunFromTTLStatus = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("Theme");
                                    if (pi != null && "Theme" == pi.Name)
                                    {
                                        objUser.Theme = (string)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("SavedScreenSaver");
                                    if (pi != null && "SavedScreenSaver" == pi.Name)
                                    {
                                        objUser.SavedScreenSaver = (string)pi.GetValue(objItem, null);
                                    }
                                   
                                    pi = null;
                                    pi = UserItemType.GetProperty("UserGuid");
                                    if (pi != null && "UserGuid" == pi.Name)
                                    {
                                        // Guid is a value type, so a null value, or a value of
                                        // another type, makes this cast throw. That ends Load
                                        // through the outer catch.
                                        objUser.UserGuid = (Guid)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("QuickLaunchAddsIndex");
                                    if (pi != null && "QuickLaunchAddsIndex" == pi.Name)
                                    {
                                        objUser.QuickLaunchAddsIndex = (int)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("WBFTempFingerCount");
                                    if (pi != null && "WBFTempFingerCount" == pi.Name)
                                    {
                                        objUser.WBFTempFingerCount = (uint)pi.GetValue(objItem, null);
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("UpgradeFromOldFMA");
                                    if (pi != null && "UpgradeFromOldFMA" == pi.Name)
                                    {
                                        objUser.UpgradeFromOldFMA = (int)pi.GetValue(objItem, null);
                                    }

                                    pi = null;
                                    pi = UserItemType.GetProperty("LEDPosX");
                                    if (pi != null && "LEDPosX" == pi.Name)
                                    {
                                        // The per-user LED fields are copied separately from the
                                        // LED values in the shared settings; the two sets are not
                                        // merged here.
                                        objUser.LEDPosX = (double)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("LEDPosY");
                                    if (pi != null && "LEDPosY" == pi.Name)
                                    {
                                        objUser.LEDPosY = (double)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("LEDEnabled");
                                    if (pi != null && "LEDEnabled" == pi.Name)
                                    {
                                        objUser.LEDEnabled = (bool)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("LEDDefaultEnabled");
                                    if (pi != null && "LEDDefaultEnabled" == pi.Name)
                                    {
                                        objUser.LEDDefaultEnabled = (bool)pi.GetValue(objItem, null);
                                    }
                                    
                                    pi = null;
                                    pi = UserItemType.GetProperty("LEDColor");
                                    if (pi != null && "LEDColor" == pi.Name)
                                    {
                                        objUser.LEDColor = (string)pi.GetValue(objItem, null);
                                    }
                                    
                                    // The Version2 collection's AddUser decides whether the user
                                    // is kept. Its result is not checked, so a rejected user is
                                    // simply absent from the output.
                                    objUserCollection_out.AddUser(objUser);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any reflection, cast, file or decryption error lands here and is only logged.
                // Load then returns whatever bRet held when the exception was raised.
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion2::Load():", ex.Message);
            }
            finally
            {
                // Logs the final bRet on every exit path, including the early returns above.
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion2::Load() With bRet =", bRet.ToString());
            }

            return bRet;
        }

        #endregion
    }
}
