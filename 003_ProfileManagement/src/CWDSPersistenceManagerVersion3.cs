/*
 * Loads and saves web data store users through BioLayer, with one shared instance returned by
 * GetInstance. Load builds a single-user collection for the current Windows account, with one
 * website per domain BioLayer lists and that website's profiles and SOAccount. Save goes the other
 * way: it finds the current Windows user in a collection and writes each website's profiles back.
 * GetUser and GetAllUsersInfo read through Load, DeleteUser runs Load, then an in-memory delete,
 * then Save, and Commit wraps one user in a new collection for Save. Every public method returns 1
 * or 0, and catches and logs its own exceptions.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;

using TSLogAdapter;

using BioLayerAdapter;


namespace ProfileManagement
{
	/// <summary>
	/// summary description: Means web data store Profile
	/// </summary>
    public class CWDSPersistenceManagerVersion3
    {
        /// <summary>
        /// Shared instance: GetInstance creates it on its first call and returns the same object on
        /// every later call.
        /// </summary>
        private static CWDSPersistenceManagerVersion3 m_objPersistenceMgr;

        // Private fields
        private CAccountUtilities m_objCAccountUtilities;
        /// <summary>
        /// Used only by Save, which gets from it the install directory that holds the OTP JSON
        /// file.
        /// </summary>
        private CRouteServices m_objCRouteServices;
        /// <summary>
        /// Every method logs through this field, on entry, on exit and on exceptions, including
        /// inside catch and finally blocks.
        /// </summary>
        private TSLogNet m_objLogger;

        #region Methods
        /*********************************************************************
        * Description: Constructor
        * Parameters:
        *    None
        * Returns: new instance of CWDSPersistenceManagerVersion3
        * Notes:
        *    None
        *********************************************************************/
        protected CWDSPersistenceManagerVersion3()
        {
            // Any exception here is discarded, so a field whose creation threw, or that comes
            // after one that threw, stays null and makes later calls that use it throw.
            try
            {
                // Load calls this to look up the SID for the current user's name and domain.
                m_objCAccountUtilities = new CAccountUtilities();
                m_objCRouteServices = new CRouteServices();
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks for null and then assigns, with no locking, so the instance is built on first use
        /// and reused after that.
        /// </summary>
        public static CWDSPersistenceManagerVersion3 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CWDSPersistenceManagerVersion3();
            }
            return m_objPersistenceMgr;
        }

        /********************************************************************
         * function:
         *     Get WDSUserVersion3 Instance By WDSUserVersion3 Name and Domain From BioLayer
         * input:
         *    strUserName - WDSUserVersion3 Name
         *    strDomainName - WDSUserVersion3 Domain
         *    objUser_out - WDSUserVersion3 Instance
         * return value:
         *    success - 1:
         *    failed  - 0:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        public int GetUser(string strUserName, string strDomainName, out WDSUserVersion3 objUser_out)
        {
            // Starts at 0 and becomes 1 only when both Load and the lookup succeed; the out value
            // is set to null first so it is assigned even if Load throws.
            int intResult = 0;
            objUser_out = null;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::GetUser()");

                // Load WDSUserVersion3 Collection From BioLayer
                WDSUserCollectionVersion3 objUserCollection = null;
                // The && stops early, so the lookup runs only after Load returns true. The
                // collection Load builds holds one user, named from Environment.UserName and
                // Environment.UserDomainName.
                if ((Load(out objUserCollection) == true) && (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1))
                {
                    intResult = 1;
                }
            }
            catch (System.Exception objErr)
            {
                // Only the exception message is logged and the result stays 0.
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::GetUser():", objErr.Message);
            }
            finally
            {
                // Runs on every path, including after an exception, so each call leaves exactly
                // one exit trace.
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::GetUser() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /********************************************************************
         * function:
         *    Get All Users Info From BioLayer
         * input:
         *    objUserCollection_out - WDSUserVersion3 Collection
         * return value:
         *    success - 1:
         *    failed  - 0:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        public int GetAllUsersInfo(out WDSUserCollectionVersion3 objUserCollection_out)
        {
            int intResult = 0;
            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::GetAllUsersInfo()");

                // Passes the out parameter straight to Load, so the caller gets whatever
                // collection Load produced, with 1 when Load reported success.
                if (Load(out objUserCollection_out) == true)
                {
                    intResult = 1;
                }
            }
            catch (System.Exception objErr)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::GetAllUsersInfo():", objErr.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::GetAllUsersInfo() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /********************************************************************
         * function:
         *    Delete WDSUserVersion3 Instance By WDSUserVersion3 Name and Domain
         * input:
         *    strUserName - WDSUserVersion3 Name
         *    strDomainName - WDSUserVersion3 Domain
         * return value:
         *    success - 1:
         *    failed  - 0:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        public int DeleteUser(string strUserName, string strDomainName)
        {
            int intResult = 0;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::DeleteUser()");

                // Load UserCollection From BioLayer
                WDSUserCollectionVersion3 objUserCollection = null;

                // Steps are load, remove in memory, then Save with overwrite flag 1, and each step
                // runs only if the one before it returned success. Save writes only the websites
                // of the current Windows user still in the collection. If the removed user was
                // that account, Save finds no match and this returns 0.
                if ((GetAllUsersInfo(out objUserCollection) == 1) && (objUserCollection.DeleteUser(strUserName, strDomainName) == 1) && (Save(objUserCollection, 1) == true))
                {
                    intResult = 1;
                }
            }
            catch (System.Exception objErr)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::DeleteUser():", objErr.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::DeleteUser() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /********************************************************************
         * function:
         *    Save a WDSUserVersion3 Into BioLayer
         * input:
         *    objUser - WDSUserVersion3 Instance
         * return value:
         *    success - 1:
         *    failed  - 0:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        public int Commit(WDSUserVersion3 objUser, int iIsOverWrite)
        {
            // The result stays 0 when objUser is null, because nothing is saved.
            int intResult = 0;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::Commit()");

                // Check WDSUserVersion3 Instance
                if (objUser != null)
                {
                    // Create WDSUserVersion3 Collection
                    WDSUserCollectionVersion3 objUserCollection = new WDSUserCollectionVersion3();
                    // Save looks users up by the current Windows name and domain, so objUser has
                    // to match that account for the collection's GetUser, or nothing is written
                    // and the result stays 0. iIsOverWrite is handed unchanged to BioLayer
                    // SetProfiles.
                    objUserCollection.AddUser(objUser);
                    // Save WDSUserVersion3 Collection Into BioLayer
                    if (Save(objUserCollection, iIsOverWrite) == true)
                    {
                        intResult = 1;
                    }
                }
            }
            catch (System.Exception objErr)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::Commit():", objErr.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::Commit() With intResult =", intResult.ToString());
            }
            return intResult;
        }

        /********************************************************************
         * function:
         *    Load WDSUserVersion3 Collection From BioLayer
         * input:
         *    objUserCollection - WDSUserVersion3 Collection
         * return value:
         *    success - true:
         *    failed  - false:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        private bool Load(out WDSUserCollectionVersion3 objUserCollection)
        {
            bool bRet = false;
            // Set to null first, so callers see null if an exception occurs before a collection is
            // built.
            objUserCollection = null;
            BioLayer objBioLayer = null;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::Load()");

                // The user is always the account running the process, never one chosen by the
                // caller.
                WDSUserVersion3 objUser = new WDSUserVersion3();
                objUser.Name = Environment.UserName;
                objUser.Domain = Environment.UserDomainName;
                objUser.SID = m_objCAccountUtilities.GetSID(objUser.Name, objUser.Domain);
                objBioLayer = new BioLayer();
                List<string> lstDomainName = new List<string>();

                // Fills the list with web-profile domain names; bRet is reused here and later
                // forced to true.
                bRet = objBioLayer.GetDomain(ProfileType.PROFILE_WEB_WITHOUTEXT, ref lstDomainName);

                // If the domain list cannot be read, the collection still holds the user, with no
                // websites.
                if (bRet)
                {
                    m_objLogger.Trace("Get DomainNames Successfully");
                    WDSWebsiteVersion3 objWDSWebsite = null;
                    List<WEBProfile> lstWebProfile = null;
                    WEBProfile objProfile = null;
                    WDSProfileVersion3 objWDSProfile = null;

                    foreach (string strDomain in lstDomainName)
                    {
                        m_objLogger.Trace("DomainName Is: ", strDomain);
                        // A new list per domain keeps the previous domain's profiles out of this
                        // one.
                        lstWebProfile = new List<WEBProfile>();

                        // A domain whose profiles cannot be read gets no website entry at all.
                        if (objBioLayer.GetProfile(strDomain, ref lstWebProfile))
                        {
                            m_objLogger.Trace("Get Profiles Successfully");
                            objWDSWebsite = new WDSWebsiteVersion3();
                            objWDSWebsite.Domain = strDomain;

                            foreach (WEBProfile objWEBProfile in lstWebProfile)
                            {
                                objWDSProfile = new WDSProfileVersion3();
                                objWDSProfile.Account = objWEBProfile.Account;
                                objWDSProfile.Password = objWEBProfile.Password;
                                objWDSProfile.FormId = objWEBProfile.FormId;
                                objWDSProfile.FullAddr = objWEBProfile.FullAddr;
                                // The enum is stored as a uint; Save casts it back to
                                // OTPSTATUSType, so the value survives the round trip.
                                objWDSProfile.OTPBound = (uint)objWEBProfile.OTPType;
                                objWDSProfile.SyncGuid = objWEBProfile.SyncGuid;
                                objWDSWebsite.AddProfile(objWDSProfile);
                                m_objLogger.Trace("Profile Account Is: ", objWDSProfile.Account);
                            }

                            // If BioLayer has no SOAccount for the domain, the website keeps
                            // whatever SOAccount it was created with.
                            objProfile = new WEBProfile();
                            if (objBioLayer.GetSOAccount(strDomain, ref objProfile))
                            {
                                objWDSWebsite.SOAccount = objProfile.Account;
                                m_objLogger.Trace("Domain SOAccount Is: ", objWDSWebsite.SOAccount);
                            }

                            objUser.AddWebsite(objWDSWebsite);
                        }
                    }

                    // Create WDSUserVersion3 Collection
                    objUserCollection = new WDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);
                }
                else
                {
                    // Create WDSUserVersion3 Collection
                    objUserCollection = new WDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);
                }
                

                // Reached whether or not GetDomain succeeded, so Load returns false only when an
                // exception was thrown.
                bRet = true;
            }
            catch (System.Exception objErr)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::Load():", objErr.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::Load() With bRet =", bRet.ToString());
            }
            return bRet;
        }

        /********************************************************************
         * function:
         *    Save WDSUserVersion3 Collection Into BioLayer
         * input:
         *    objUserCollection - WDSUserVersion3 Collection
         * return value:
         *    success - true:
         *    failed  - false:
         * remark:
         *    no
         * reference:
         *    no
         *****************************************************************/
        private bool Save(WDSUserCollectionVersion3 objUserCollection, int iIsOverWrite)
        {
            bool bRet = false;

            try
            {
                m_objLogger.Trace("Entering CWDSPersistenceManagerVersion3::Save()");

                // This object is replaced by the out argument of GetUser on the next line.
                WDSUserVersion3 objWDSUser = new WDSUserVersion3();


                // Only the entry for the current Windows user is written; any other users in the
                // collection are ignored.
                if (objUserCollection.GetUser(Environment.UserName, Environment.UserDomainName, out objWDSUser) == 1)
                {
                    m_objLogger.Trace("GetUser Successfully");
                    ArrayList lstWebsites = new ArrayList();

                    // A user with no websites writes nothing, and Save returns false.
                    if (objWDSUser.GetAllWebsites(out lstWebsites) > 0)
                    {
                        m_objLogger.Trace("Websites Count Is ", lstWebsites.Count.ToString());
                        BioLayer objBioLayer = new BioLayer();
                        ArrayList lstProfiles = null;
                        List<WEBProfile> lstWebProfile = null;
                        List<APPProfile> lstAPPProfile = null;
                        WEBProfile objWebProfile = null;
                        WEBProfile objWebProfileTempe = null;
                        APPProfile objAppProfile = null;
                        APPProfile objAppProfileTempe = null;

                        // Read once for all websites; a value of 0 skips the OTP display step
                        // further down.
                        uint iOTPType = 0;
                        objBioLayer.GetOTPType(ref iOTPType);

                        string strInstallPath = "";
                        m_objCRouteServices.GetInstallDirPath(out strInstallPath);
                        // The install path and the file name are joined with no separator added,
                        // and the JSON list loaded here is what OTPSearchURL checks domains
                        // against.
                        objBioLayer.OTPReadJsonFile(strInstallPath + @"WhiteListExample.json");

                        foreach (WDSWebsiteVersion3 objWDSWebsite in lstWebsites)
                        {
                            m_objLogger.Trace("WebsiteName Is ", objWDSWebsite.Domain);
                            lstProfiles = new ArrayList();

                            // A website with no profiles is skipped and does not change bRet.
                            if (objWDSWebsite.GetAllProfiles(out lstProfiles) > 0)
                            {
                                // Domains ending in ".exe", in any case, are written as
                                // application profiles. For example, "Tool.EXE" lowers to
                                // "tool.exe" and goes to the else branch, while any other domain
                                // goes through the web branch.
                                if (!objWDSWebsite.Domain.ToLower().EndsWith(".exe"))
                                {
                                    lstWebProfile = new List<WEBProfile>();

                                    foreach (WDSProfileVersion3 objProfile in lstProfiles)
                                    {
                                        objWebProfile = new WEBProfile();
                                        objWebProfile.Account = objProfile.Account;
                                        objWebProfile.Password = objProfile.Password;
                                        objWebProfile.FormId = objProfile.FormId;
                                        objWebProfile.FullAddr = objProfile.FullAddr;
                                        objWebProfile.OTPType = (OTPSTATUSType)objProfile.OTPBound;
                                        objWebProfile.SyncGuid = objProfile.SyncGuid;
                                        lstWebProfile.Add(objWebProfile);
                                    }

                                    // iIsOverWrite comes from the caller: DeleteUser always passes
                                    // 1, and Commit passes its own argument.
                                    if (objBioLayer.SetProfiles(objWDSWebsite.Domain, lstWebProfile, iIsOverWrite))
                                    {
                                        m_objLogger.Trace("Set Profiles Successfully");
                                        objWebProfileTempe = new WEBProfile();

                                        // An SOAccount that already exists in BioLayer is kept;
                                        // the website's SOAccount is written only when none is
                                        // stored.
                                        if (!objBioLayer.GetSOAccount(objWDSWebsite.Domain, ref objWebProfileTempe))
                                        {
                                            m_objLogger.Trace("Website Doesn't Have SOAccount");
                                            objWebProfileTempe.Account = objWDSWebsite.SOAccount;

                                            if (objBioLayer.SetSOAccount(objWDSWebsite.Domain, ref objWebProfileTempe))
                                            {
                                                m_objLogger.Trace("Set SOAccount Successfully");
                                            }
                                        }

                                        // The authentication display is set to 0 only when the
                                        // device OTP type is non-zero and the domain is found in
                                        // the JSON list loaded above.
                                        if (iOTPType != 0 && objBioLayer.OTPSearchURL(objWDSWebsite.Domain))
                                        {
                                            m_objLogger.Trace("Website Is OTP Enabled");
                                            objBioLayer.SetAuthenticationDisplay(ProfileType.PROFILE_WEB_WITHOUTEXT, objWDSWebsite.Domain, 0);
                                        }                                         

                                        // Set when any website is written and never reset. For
                                        // example, with two websites where the first SetProfiles
                                        // succeeds and the second fails, Save still returns true.
                                        bRet = true;
                                    }
                                }
                                else
                                {
                                    // Application profiles carry only Account and Password, so
                                    // FormId, FullAddr, OTP type and SyncGuid are not written for
                                    // ".exe" domains.
                                    lstAPPProfile = new List<APPProfile>();

                                    foreach (WDSProfileVersion3 objProfile in lstProfiles)
                                    {
                                        objAppProfile = new APPProfile();
                                        objAppProfile.Account = objProfile.Account;
                                        objAppProfile.Password = objProfile.Password;
                                        lstAPPProfile.Add(objAppProfile);
                                    }

                                    if (objBioLayer.SetProfiles(objWDSWebsite.Domain, lstAPPProfile, iIsOverWrite))
                                    {
                                        m_objLogger.Trace("Set Profiles Successfully");
                                        objAppProfileTempe = new APPProfile();

                                        // Like the web branch, this keeps an existing SOAccount
                                        // and writes the website's value only when BioLayer
                                        // reports none.
                                        if (!objBioLayer.GetSOAccount(objWDSWebsite.Domain, ref objAppProfileTempe))
                                        {
                                            m_objLogger.Trace("Application Doesn't Have SOAccount");
                                            objAppProfileTempe.Account = objWDSWebsite.SOAccount;

                                            if (objBioLayer.SetSOAccount(objWDSWebsite.Domain, ref objAppProfileTempe))
                                            {
                                                m_objLogger.Trace("Set SOAccount Successfully");
                                            }
                                        }

                                        // As in the web branch, one successful application write
                                        // is enough to make Save return true.
                                        bRet = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception objErr)
            {
                m_objLogger.Trace("Exception Occured in CWDSPersistenceManagerVersion3::Save():", objErr.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CWDSPersistenceManagerVersion3::Save() With bRet =", bRet.ToString());
            }
            return bRet;
        }
        #endregion
    }
}
