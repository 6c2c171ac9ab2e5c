/*
 * Moves saved website log-ons from the version 2 store to the version 3 form. Load decrypts the
 * store file with a key derived from a stored credential, walks the decrypted object graph by
 * reflection and copies its users, websites and profiles into WDSUserVersion2 records. GetUser
 * searches that collection, and ProfileUpgrade converts one user into WDSUserVersion3, reducing
 * website names to a domain and giving addresses a scheme. Nothing is cached between calls, so
 * each GetUser reads and decrypts the file again.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using TSLogAdapter;
using BioLayerAdapter;

namespace ProfileManagement
{
    /// <summary>
    /// Singleton that reads the older encrypted website log-on store through reflection on the separately
    /// installed TrueSuite.WDS assembly, turns it into WDSUserVersion2 records and upgrades them to
    /// WDSUserVersion3. Every public method returns 1 on success and 0 on failure. Exceptions are logged,
    /// not thrown.
    /// </summary>
    public class CWDSPersistenceManagerVersion2
    {
        /// <summary>
        /// Created on the first GetInstance call and kept from then on. The constructor is
        /// protected, so outside code gets the instance only through GetInstance.
        /// </summary>
        private static CWDSPersistenceManagerVersion2 m_objPersistenceMgr = null;

        private CAccountUtilities m_objCAccountUtilities = null;

        private TSLogNet m_objLogger = null;

        protected CWDSPersistenceManagerVersion2()
        {
            // An exception from either helper constructor is swallowed, and that field is left
            // null.
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();

                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        public static CWDSPersistenceManagerVersion2 GetInstance()
        {
            // The first call creates the instance, and later calls return the same one.
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CWDSPersistenceManagerVersion2();
            }

            return m_objPersistenceMgr;
        }

        /// <summary>
        /// Loads the whole store on every call and then searches it. Returns 1 only when a matching
        /// user is found; objUser_out stays null otherwise.
        /// </summary>
        public int GetUser(string strUserName, string strDomainName, out WDSUserVersion2 objUser_out)
        {
            int intResult = 0;
            objUser_out = null;
            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion2::GetUser()");

                WDSUserCollectionVersion2 objUserCollection = null;

                // A false Load (missing assembly, missing credential or failed decryption) also
                // gives 0, the same result as a user who is not found, so callers cannot tell the
                // two cases apart.
                if (this.Load(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");

                    // Matching on user name and domain is left to
                    // WDSUserCollectionVersion2.GetUser, and only its result 1 counts as found.
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        intResult = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion2::GetUser():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion2::GetUser() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /// <summary>
        /// Copies SID, name, domain and the websites into a new WDSUserVersion3, keyed by the registrable
        /// domain and keeping each website's single sign-on account. Returns 1 when ProfileV2 is non-null.
        /// </summary>
        public int ProfileUpgrade(WDSUserVersion2 ProfileV2, out WDSUserVersion3 ProfileV3)
        {
            int intResult = 0;
            ProfileV3 = null;
            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion2::ProfileUpgrade()");

                // A null ProfileV2 returns 0 with ProfileV3 null. A non-null one returns 1 even
                // without websites, giving a user with only SID, name and domain.
                if (ProfileV2 != null)
                {
                    m_objLogger.Trace("Start To Upgrade WDSUser");

                    BioLayer objBioLayer = new BioLayer();
                    // strWebsite is reused across websites, but it is copied into Domain only when
                    // GetTLDFromHostName returns true.
                    string strWebsite = "";
                    ArrayList lstWebsites = null;
                    ArrayList lstProfiles = null;
                    WDSWebsiteVersion3 objWebsite = null;
                    WDSProfileVersion3 objProfile = null;

                    ProfileV3 = new WDSUserVersion3();
                    ProfileV3.SID = ProfileV2.SID;
                    ProfileV3.Name = ProfileV2.Name;
                    ProfileV3.Domain = ProfileV2.Domain;

                    if (ProfileV2.GetAllWebsites(out lstWebsites) == 1)
                    {
                        foreach (WDSWebsiteVersion2 objWebsiteV2 in lstWebsites)
                        {
                            objWebsite = new WDSWebsiteVersion3();
                            if ("www.google.com/accounts" == objWebsiteV2.Name.ToLower())
                            {
                                objWebsite.Domain = "www.google.com";
                            }
                            else
                            {
                                objWebsite.Domain = objWebsiteV2.Name;
                            }

                            // Names ending in ".exe" keep their whole name as Domain and skip the
                            // domain lookup.
                            if ((!objWebsiteV2.Name.ToLower().EndsWith(".exe")) &&
                                (objBioLayer.GetTLDFromHostName(objWebsite.Domain, ref strWebsite)))
                            {
                                objWebsite.Domain = strWebsite;
                            }

                            if (objWebsiteV2.GetAllProfiles(out lstProfiles) == 1)
                            {
                                foreach (WDSProfileVersion2 objProfileV2 in lstProfiles)
                                {
                                    objProfile = new WDSProfileVersion3();
                                    // Account, password and form id are copied unchanged.
                                    // IsLogInWithFP from the version 2 profile is not copied.
                                    objProfile.Account = objProfileV2.UserID;
                                    objProfile.Password = objProfileV2.Password;
                                    objProfile.FormId = objProfileV2.FormId;
                                    objProfile.OTPBound = 0xFFFFFFFF;
                                    if ((!objWebsiteV2.Name.ToLower().EndsWith(".exe")) &&
                                        (!objProfileV2.FullAddress.StartsWith(@"http:\\")) &&
                                        (!objProfileV2.FullAddress.StartsWith("http://")) &&
                                        (!objProfileV2.FullAddress.StartsWith(@"https:\\")) &&
                                        (!objProfileV2.FullAddress.StartsWith("https://")))
                                    {
                                        objProfile.FullAddr = "http://" + objProfileV2.FullAddress;
                                    }
                                    else
                                    {
                                        objProfile.FullAddr = objProfileV2.FullAddress;
                                    }
                                    objWebsite.AddProfile(objProfile);
                                }
                            }
                            // Set after the profiles, since adding the first profile makes it the
                            // single sign-on account.
                            objWebsite.SOAccount = objWebsiteV2.QLAccountName;

                            // Whether two names that reduce to the same domain are merged is left
                            // to AddWebsite.
                            ProfileV3.AddWebsite(objWebsite);
                        }
                    }

                    // This is reached even when GetAllWebsites does not return 1.
                    intResult = 1;
                }
            }
            catch (Exception ex)
            {
                // A null website Name or FullAddress throws and ends here with a result of 0, yet
                // ProfileV3 still holds the partly filled record, so callers must test the result
                // before using it.
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion2::ProfileUpgrade():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion2::ProfileUpgrade() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /// <summary>
        /// The store lies beside the other version 2 stores under the Windows system folder and is
        /// named Truesuite.wds.
        /// </summary>
        private string GetFileName()
        {
            string strSystemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The folder names are kept exactly as written, since the file is found only at this
            // path.
            string strFilePath = strSystemDir + @"\wocaffe";
            strFilePath += @"\dmjadafq\";
            return strFilePath + "Truesuite.wds";
        }

        /// <summary>
        /// Decrypts the store file and rebuilds it as a WDSUserCollectionVersion2. The helper assembly is
        /// resolved by late binding; any missing type or method makes this return false with
        /// objUserCollection_out null, and a missing property is skipped.
        /// </summary>
        private bool Load(out WDSUserCollectionVersion2 objUserCollection_out)
        {
            bool bRet = false;
            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion2::Load()");

                string strFileName = this.GetFileName();
                string strDllPath = "";

                CRouteServices objRouteService = new CRouteServices();
                // The install path is appended to without a separator, so it must end in a
                // backslash for the path to resolve.
                objRouteService.GetInstallDirPath(out strDllPath);
                strDllPath += @"TrueSuite.WDS.dll";

                if (strFileName != null && strFileName != "")
                {
                    // Assembly.LoadFrom throws when the file is missing; that ends in the catch
                    // block and returns false.
                    Assembly objAssembly = Assembly.LoadFrom(strDllPath);

                    if (objAssembly == null || objAssembly.FullName == null || objAssembly.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");
                        return false;
                    }

                    // These are full type names in the helper assembly. If any of them is not
                    // found, GetType returns null and Load returns false.
                    Type objCollectionType = objAssembly.GetType("TrueSuite.WDS.WDSUserCollection");
                    Type objUserType = objAssembly.GetType("TrueSuite.WDS.WDSUser");
                    Type objWebsiteType = objAssembly.GetType("TrueSuite.WDS.WDSWebsite");
                    Type objProfileType = objAssembly.GetType("TrueSuite.WDS.WDSProfile");

                    if (objCollectionType == null || objUserType == null || objWebsiteType == null || objProfileType == null)
                    {
                        return false;
                    }

                    // Each method must take exactly one by-ref ArrayList for GetMethod to find it,
                    // and its int result is tested against 1.
                    MethodInfo objUsersMethod = objCollectionType.GetMethod("UpgradeGetAllUser", new Type[] { typeof(ArrayList).MakeByRefType() });
                    MethodInfo objWebsitesMethod = objUserType.GetMethod("GetAllWebsites", new Type[] { typeof(ArrayList).MakeByRefType() });
                    MethodInfo objProfilesMethod = objWebsiteType.GetMethod("GetAllProfiles", new Type[] { typeof(ArrayList).MakeByRefType() });

                    if (objUsersMethod == null || objWebsitesMethod == null || objProfilesMethod == null)
                    {
                        return false;
                    }

                    Object objWDS = Activator.CreateInstance(objCollectionType);

                    BioLayer objBioLayer = new BioLayer();
                    Cert objCert = new Cert();
                    // The credential supplies the three strings from which the key and IV are
                    // derived, as for the other version 2 stores.
                    bRet = objBioLayer.GetCredential(CERTType.CERT_WDS_DATABASE, ref objCert);

                    if (bRet == true)
                    {
                        m_objLogger.Trace("Get Credential Success");

                        // Each 16-byte MD5 hash decodes to 16 ASCII characters (bytes above 0x7F
                        // become '?'), so the key has 32 characters and the IV 16. Existing stores
                        // can be read only if this exact derivation is kept.
                        MD5CryptoServiceProvider objMD5 = new MD5CryptoServiceProvider();
                        string strKey = System.Text.Encoding.ASCII.GetString(objMD5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert1)));
                        strKey += System.Text.Encoding.ASCII.GetString(objMD5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert2)));
                        string strIV = System.Text.Encoding.ASCII.GetString(objMD5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(objCert.Cert3)));

                        CAESEncrypt objCAESEncrypt = new CAESEncrypt();
                        // On success the out argument replaces objWDS with the decrypted
                        // collection object.
                        bRet = objCAESEncrypt.DecryptObjectFromFile(strFileName, strKey, strIV, out objWDS);
                    }

                    if (bRet == true)
                    {
                        m_objLogger.Trace("WDS Decrypt Success");
                        // bRet is reset here so that a null decrypted object makes Load fail.
                        bRet = false;

                        if (objWDS != null)
                        {
                            objUserCollection_out = new WDSUserCollectionVersion2();
                            bRet = true;
                        }
                    }

                    if (bRet == true)
                    {
                        // Invoke writes a by-ref result back into the argument array, so the
                        // filled list is read from objArgs[0] and not from the ArrayList passed
                        // in.
                        Object[] objArgs = new Object[] { new ArrayList() };

                        // If UpgradeGetAllUser does not return 1, Load still returns true, with an
                        // empty collection.
                        if ((Int32)objUsersMethod.Invoke(objWDS, objArgs) == 1)
                        {
                            foreach (Object objWDSUser in (ArrayList)objArgs[0])
                            {
                                WDSUserVersion2 objUser = new WDSUserVersion2();
                                PropertyInfo objPropertyInfo = null;

                                objPropertyInfo = objUserType.GetProperty("MajorVersion");
                                // A missing version property gives 0, and the other missing
                                // properties keep WDSUserVersion2's defaults. A property of
                                // another type makes the unboxing cast throw, and that fails the
                                // whole load.
                                objUser.MajorVersion = (objPropertyInfo != null) ? (UInt32)objPropertyInfo.GetValue(objWDSUser, null) : 0;
                                objPropertyInfo = objUserType.GetProperty("MinorVersion");
                                objUser.MinorVersion = (objPropertyInfo != null) ? (UInt32)objPropertyInfo.GetValue(objWDSUser, null) : 0;
                                objPropertyInfo = objUserType.GetProperty("SID");
                                if (objPropertyInfo != null)
                                    objUser.SID = (string)objPropertyInfo.GetValue(objWDSUser, null);
                                objPropertyInfo = objUserType.GetProperty("Name");
                                if (objPropertyInfo != null)
                                    objUser.Name = (string)objPropertyInfo.GetValue(objWDSUser, null);
                                objPropertyInfo = objUserType.GetProperty("Domain");
                                if (objPropertyInfo != null)
                                    objUser.Domain = (string)objPropertyInfo.GetValue(objWDSUser, null);
                                objPropertyInfo = objUserType.GetProperty("IsWebLogOnActive");
                                if (objPropertyInfo != null)
                                    objUser.IsWebLogOnActive = (int)objPropertyInfo.GetValue(objWDSUser, null);
                                objPropertyInfo = objUserType.GetProperty("IsExportedToTrueAPI");
                                if (objPropertyInfo != null)
                                    objUser.IsExportedToTrueAPI = (bool)objPropertyInfo.GetValue(objWDSUser, null);

                                Object[] objWebsiteArgs = new Object[] { new ArrayList() };
                                // A user whose GetAllWebsites does not return 1 is still added,
                                // with no websites.
                                if ((Int32)objWebsitesMethod.Invoke(objWDSUser, objWebsiteArgs) == 1)
                                {
                                    foreach (Object objWDSWebsite in (ArrayList)objWebsiteArgs[0])
                                    {
                                        WDSWebsiteVersion2 objWebsite = new WDSWebsiteVersion2();
                                        objPropertyInfo = objWebsiteType.GetProperty("Name");
                                        if (objPropertyInfo != null)
                                            objWebsite.Name = (string)objPropertyInfo.GetValue(objWDSWebsite, null);

                                        Object[] objProfileArgs = new Object[] { new ArrayList() };
                                        // In the same way, a website whose GetAllProfiles does not
                                        // return 1 is added with no profiles.
                                        if ((Int32)objProfilesMethod.Invoke(objWDSWebsite, objProfileArgs) == 1)
                                        {
                                            foreach (Object objWDSProfile in (ArrayList)objProfileArgs[0])
                                            {
                                                WDSProfileVersion2 objProfile = new WDSProfileVersion2();
                                                objPropertyInfo = objProfileType.GetProperty("UserID");
                                                if (objPropertyInfo != null)
                                                    objProfile.UserID = (string)objPropertyInfo.GetValue(objWDSProfile, null);
                                                objPropertyInfo = objProfileType.GetProperty("Password");
                                                if (objPropertyInfo != null)
                                                    objProfile.Password = (string)objPropertyInfo.GetValue(objWDSProfile, null);
                                                objPropertyInfo = objProfileType.GetProperty("IsLogInWithFP");
                                                if (objPropertyInfo != null)
                                                    objProfile.IsLogInWithFP = (int)objPropertyInfo.GetValue(objWDSProfile, null);
                                                objPropertyInfo = objProfileType.GetProperty("FormId");
                                                if (objPropertyInfo != null)
                                                    objProfile.FormId = (string)objPropertyInfo.GetValue(objWDSProfile, null);
                                                objPropertyInfo = objProfileType.GetProperty("FullAddress");
                                                if (objPropertyInfo != null)
                                                    objProfile.FullAddress = (string)objPropertyInfo.GetValue(objWDSProfile, null);
                                                objWebsite.AddProfile(objProfile);
                                            }
                                        }

                                        // Read after the profiles, since adding the first profile
                                        // makes it the single sign-on account.
                                        objPropertyInfo = objWebsiteType.GetProperty("QLAccountName");
                                        if (objPropertyInfo != null)
                                            objWebsite.QLAccountName = (string)objPropertyInfo.GetValue(objWDSWebsite, null);

                                        objUser.AddWebsite(objWebsite);
                                    }
                                }

                                // Users are added in the order the store lists them.
                                objUserCollection_out.AddUser(objUser);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a cast or a reflected call, drops the partly
                // built collection, so callers never get half a store.
                bRet = false;
                objUserCollection_out = null;
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion2::Load():", ex.Message);
            }
            finally
            {
                // This also runs for the early returns above, which log bRet as False.
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion2::Load() With bRet =", bRet.ToString());
            }
            return bRet;
        }
    }
}
