using System;
using TSLogAdapter;
using BioLayerAdapter;

using ProfileManagement;

namespace ProfileManagement
{
    /// <summary>
    /// Wraps account lookups. Errors from the underlying helper are swallowed and reported as an
    /// empty string or false.
    /// </summary>
    public class CAccountUtilities
    {
        private CAccountProfileUtilities m_objCAccountProfileUtilities;

        /// <summary>
        /// Constructor
        /// </summary>
        public CAccountUtilities()
        {
            try
            {
                // If construction fails, the helper stays null. GetSID and GetAccount then fail
                // inside their try blocks and return "" and false.
                m_objCAccountProfileUtilities = new CAccountProfileUtilities();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Validate the account whether it's valid one or not.
        /// If the account is valid, bIsSIDUsed parameter indicate whether the sccount is SID format or not.
        /// If the account is bIsSIDUsed, strSID_out parameter contain the SID account.
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strDomain"></param>
        /// <param name="bIsSIDUsed"></param>
        /// <param name="strSID_out"></param>
        /// <returns></returns>
        public bool IsValid(string strUserName, string strDomain, out bool bIsSIDUsed, out string strSID_out)
        {
            // Determine whether the machine use the SID to represent the account.
            bIsSIDUsed = this.IsSIDUsed();

            // Because IsSIDUsed always returns true, validity depends only on the SID lookup. An
            // account whose SID cannot be resolved is invalid even when its name and domain are
            // non-empty.
            strSID_out = "";
            bool bRet = false;
            string strSID = "";

            // User SID to present account.
            if (bIsSIDUsed)
            {
                // Get SID of the specific account.
                strSID = this.GetSID(strUserName, strDomain);

                // Determine whether the SID format is vaild one or not.
                if (this.IsValidSID(strSID))
                {
                    strSID_out = strSID;
                    bRet = true;
                }
            }
            // Not use SID to present account.
            else
            {
                // Determine whether the account is vaild format or not.
                if (this.IsValidUserName(strUserName, strDomain))
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Check the account whether the account is empty or ""
        /// "" let the logic process easily !!
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strDomain"></param>
        /// <returns></returns>
        public bool IsValidUserName(string strUserName, string strDomain)
        {
            bool bRet = false;

            if (strUserName != null && strDomain != null && strUserName != "" && strDomain != "")
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Check SID is valid or not
        /// </summary>
        /// <param name="strSID"></param>
        /// <returns></returns>
        public bool IsValidSID(string strSID)
        {
            bool bRet = false;

            // No need to check the SID "", due to no pertinent meaning of "" SID.
            if (strSID != null && strSID != "")
            {
                bRet = true;
            }

            return bRet;
        }

        /// <summary>
        /// Determine whether the machine use the SID format to represent the account.
        /// </summary>
        /// <returns></returns>
        public bool IsSIDUsed()
        {
            // Always true, so the name-and-domain comparison branches in the user collections are
            // never taken.
            return true;
        }

        /// <summary>
        /// Get the SID corresponding with the specific account.
        /// </summary>
        /// <param name="strUserName"></param>
        /// <param name="strDomainName"></param>
        /// <returns></returns>
        public string GetSID(string strUserName, string strDomainName)
        {
            string strSID = "";

            try
            {
                string strSID_Out_inteAPI = "";
                // A failed lookup yields "", which IsValidSID rejects.
                if (m_objCAccountProfileUtilities.GetAccountSID(strUserName, strDomainName, out strSID_Out_inteAPI))
                {
                    strSID = strSID_Out_inteAPI;
                }
                else
                {
                    strSID = "";
                }
            }
            catch (System.Exception)
            {
            }

            return strSID;
        }

        /// <summary>
        /// Get user account from AD object with the specific input strSDDLForm.
        /// </summary>
        /// <param name="strSDDLForm"></param>
        /// <param name="strUserName"></param>
        /// <param name="strDomainName"></param>
        /// <returns></returns>
        public bool GetAccount(string strSDDLForm, out string strUserName, out string strDomainName)
        {
            bool bRet = false;
            // Both outputs start as "" so they are defined when the helper returns false.
            strUserName = "";
            strDomainName = "";

            try
            {
                if (m_objCAccountProfileUtilities.GetAccount(strSDDLForm, out strUserName, out strDomainName))
                {
                    bRet = true;
                }
            }
            catch (System.Exception)
            {
            }

            return bRet;
        }
    }
}
