/*
 * Looks up accounts that have a user profile on this machine. Every name-based lookup first
 * rebuilds the profile list from the subkey names under the registry ProfileList key, keeping only
 * SIDs that translate to an NT account. It then scans that list for the first entry whose user and
 * domain names match exactly. Results come back through out parameters with a bool success flag,
 * and exceptions are logged, never rethrown. GetAccount works in the reverse direction,
 * translating a SID string directly without using the registry list.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using TSLogAdapter;

namespace ProfileManagement
{
    public class CAccountProfileUtilities
    {
        #region "Fields"
        /// <summary>
        /// Replaced on every lookup by GetAccountProfileList, so it only ever holds the most recent
        /// registry scan.
        /// </summary>
        private List<AccountProfile> m_lstobjAcctProfiles;
        private CRegistryServices m_objregservice;

        private TSLogNet m_objLogger;

        #endregion

        #region "Constructor"
        public CAccountProfileUtilities()
        {
            try
            {
                m_lstobjAcctProfiles = new List<AccountProfile>();
                m_objregservice = new CRegistryServices();

                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch (Exception)
            {

            }
            
        }
        #endregion

        #region "Public Functions"
        //Gets SID form UserName and DomainName in Machine
        public bool GetAccountSID(string strUserName, string strDomainName, out SecurityIdentifier objSID)
        {
            bool bRet = false;
            objSID = null;

            try
            {
                // Rebuilding here means profiles added or removed since the last call are seen.
                // The cost is a registry read plus SID translations for every profile on each
                // call.
                GetAccountProfileList(out m_lstobjAcctProfiles);

                foreach (AccountProfile objProfile in m_lstobjAcctProfiles)
                {
                    // Plain == compares ordinally and case-sensitively, so "Alice" does not match
                    // a stored "alice".
                    if (strUserName == objProfile.AccountUserName &&
                         strDomainName == objProfile.AccountDomainName)
                    {
                        objSID = objProfile.AccountSID;
                        bRet = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccountSID(string,string,out SecurityIdentifier):",
                    Ex.Message);
            }
            return bRet;
        }

        //Gets SID form UserName and DomainName in Machine
        public bool GetAccountSID(string strUserName, string strDomainName, out byte[] bySID,
                                    out int iSIDSize)
        {
            bool bRet = false;
            // Sized to the largest possible binary SID so GetBinaryForm always has room to write.
            byte[] space = new byte[SecurityIdentifier.MaxBinaryLength];
            bySID = null;
            iSIDSize = 0;

            try
            {
                GetAccountProfileList(out m_lstobjAcctProfiles);

                foreach (AccountProfile objProfile in m_lstobjAcctProfiles)
                {
                    if (strUserName == objProfile.AccountUserName &&
                         strDomainName == objProfile.AccountDomainName)
                    {
                        objProfile.AccountSID.GetBinaryForm(space, 0);

                        // The whole MaxBinaryLength buffer is returned; only the first iSIDSize
                        // bytes hold the SID. For example, a SID with five sub-authorities fills 8
                        // + 5 * 4 = 28 bytes.
                        bySID = space;

                        iSIDSize = objProfile.AccountSID.BinaryLength;

                        bRet = true;

                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccountSID(string,string,out byte[],out int):",
                    Ex.Message);
            }
            return bRet;
        }

        //Gets SID form UserName and DomainName in Machine
        public bool GetAccountSID(string strUserName, string strDomainName, out string strSDDLForm)
        {
            bool bRet = false;
            strSDDLForm = "";

            try
            {
                GetAccountProfileList(out m_lstobjAcctProfiles);

                foreach (AccountProfile objProfile in m_lstobjAcctProfiles)
                {
                    if (strUserName == objProfile.AccountUserName &&
                         strDomainName == objProfile.AccountDomainName)
                    {
                        // ToString yields the SID in its S-1-5-... string form.
                        strSDDLForm = objProfile.AccountSID.ToString();
                        bRet = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccountSID(string,string,out string):",
                    Ex.Message);
            }
            return bRet;
        }

        //Gets the Account in the Machine given a SID
        public bool GetAccount(string strSDDLForm, out string strUserName, out string strDomainName)
        {
            bool bRet = false;
            strUserName = "";
            strDomainName = "";

            try
            {
                m_objLogger.Trace("Entering CAccountProfileUtilities::GetAccount(string,out string,out string)");

                // The constructor throws on a malformed SID string; the outer catch logs it and
                // false is returned.
                SecurityIdentifier objSID = new SecurityIdentifier(strSDDLForm);

                NTAccount objNT = null;

                // IsValidTargetType only confirms that NTAccount is a supported target type. The
                // inner try still catches a SID that maps to no account, and logs the SID string
                // rather than the exception text.
                if (objSID.IsValidTargetType(typeof(NTAccount)))
                {
                    try
                    {
                        objNT = (NTAccount)objSID.Translate(typeof(NTAccount));

                        // The domain is the text before the backslash and the user is the text
                        // after it, split the same way as in AccountProfile.
                        strDomainName = objNT.Value.Split('\\')[0];

                        strUserName = objNT.Value.Split('\\')[1];

                        bRet = true;
                    }
                    catch (Exception)
                    {
                        m_objLogger.Trace("Account SID Translate NTAccount Failed:", strSDDLForm);
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccount(string,out string,out string):",
                    Ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CAccountProfileUtilities::GetAccount(string,out string,out string) With bRet =", bRet.ToString());
            }
            return bRet;
        }

        //Gets AccountProfile in the Machine
        //Returns true if the user, domain exists and an objAcctProfile is returned.
        public bool GetAccountProfile(string strUserName, string strDomainName, out AccountProfile objAcctProfile)
        {
            bool bRet = false;

            // Starts as an empty profile rather than null, so on no match the caller gets false
            // together with an object whose name and SID properties are null.
            objAcctProfile = new AccountProfile();

            try
            {
                m_objLogger.Trace("Entering CAccountProfileUtilities::GetAccountProfile()");

                GetAccountProfileList(out m_lstobjAcctProfiles);

                foreach (AccountProfile objProfile in m_lstobjAcctProfiles)
                {
                    if (strUserName == objProfile.AccountUserName &&
                         strDomainName == objProfile.AccountDomainName)
                    {
                        objAcctProfile = objProfile;
                        bRet = true;
                        break;
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccountProfile():",
                   Ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CAccountProfileUtilities::GetAccountProfile() With bRet =", bRet.ToString());
            }
            return bRet;
        }
        #endregion

        #region "Implementation"
        //Gets the List of Account Profiles in the Machine.
        private void GetAccountProfileList(out List<AccountProfile> lstobjAcctProfiles)
        {
            // Assigned first so the caller always receives a list, which is empty if the registry
            // read fails.
            lstobjAcctProfiles = new List<AccountProfile>();

            try
            {
                AccountProfile objProfile = null;
                SecurityIdentifier objSID = null;
                string[] keys = null;
                //Read the Account SIDs from the Registry.
                if (m_objregservice.GetSubKeyNames((int)RegistryRootKeys.HKLM,
                                                         "Software\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList",
                                                         out keys)
                   )
                {
                    //Convert the sddl form to SID for validating the account.
                    foreach (String strSDDLForm in keys)
                    {
                        try
                        {
                            objSID = new SecurityIdentifier(strSDDLForm);

                            if (objSID.IsValidTargetType(typeof(NTAccount)))
                            {
                                try
                                {
                                    // The translated name is not used. The call acts as a check,
                                    // so an unmappable SID throws here and is skipped before an
                                    // AccountProfile is built for it.
                                    NTAccount objNT =
                                        (NTAccount)objSID.Translate(typeof(NTAccount));

                                    objProfile = new AccountProfile(strSDDLForm);

                                    lstobjAcctProfiles.Add(objProfile);
                                }
                                catch (Exception)
                                {
                                    m_objLogger.Trace("Account SID Translate NTAccount Failed:", strSDDLForm);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Reached when a subkey name is not a valid SID string. That entry is
                            // skipped and the loop goes on to the next key.
                            m_objLogger.Trace("Account SID Is not a valid NTAccount:", strSDDLForm);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in CAccountProfileUtilities::GetAccountProfileList():",
                    Ex.Message);
            }
        }
        #endregion
    }
}
