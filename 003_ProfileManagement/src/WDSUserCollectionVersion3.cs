/*
 * Keeps a serializable list of Version3 WDS users, matched by account in the same way as the EDS
 * user collection. Each call first runs CAccountUtilities.IsValid, which resolves the account to a
 * SID. Lookups then compare SIDs case-insensitively, and accounts with no resolvable SID are
 * rejected.
 */
using System;
using System.Collections;

namespace ProfileManagement
{
    [Serializable]
    public class WDSUserCollectionVersion3
    {
        #region Member Variables

        /// <summary>
        /// Holds only WDSUserVersion3 objects, because every loop casts each element to that type.
        /// </summary>
        private ArrayList m_lstUsers;

        #endregion

        public WDSUserCollectionVersion3()
        {
            m_lstUsers = new ArrayList();
        }

        #region Public Methods

        public int GetUser(string strUserName, string strDomainName, out WDSUserVersion3 objUser_out)
        {
            objUser_out = null;
            int iRet = 0;

            bool bIsSIDUsed = false;
            string strSID_out = "";
            CAccountUtilities objAccountUtilities = new CAccountUtilities();
            // Validation performs the SID lookup, so the account is resolved again on every call.
            // If validation fails, 0 is returned without scanning the list.
            if (objAccountUtilities.IsValid(strUserName, strDomainName, out bIsSIDUsed, out strSID_out))
            {
                bool bRet = false;
                foreach (WDSUserVersion3 objUser in m_lstUsers)
                {
                    bRet = false;

                    if (bIsSIDUsed)
                    { // Compare SID.
                        // The first case-insensitive SID match is returned. For example, a stored
                        // "ABC" matches a looked-up "abc".
                        bRet = (objUser.SID.ToLower() == strSID_out.ToLower());
                    }
                    else
                    { // Compare User Name.
                        bRet = (objUser.Name.ToLower() == strUserName.ToLower() &&
                                objUser.Domain.ToLower() == strDomainName.ToLower());
                    }

                    if (bRet == true)
                    {
                        objUser_out = objUser;
                        iRet = 1;
                        break;
                    }
                }
            }

            return iRet;
        }

        public int DeleteUser(string strUserName, string strDomainName)
        {
            int iRet = 0;

            bool bIsSIDUsed = false;
            string strSID_out = "";
            CAccountUtilities objAccountUtilities = new CAccountUtilities();
            if (objAccountUtilities.IsValid(strUserName, strDomainName, out bIsSIDUsed, out strSID_out))
            {
                bool bRet = false;
                foreach (WDSUserVersion3 objUser in m_lstUsers)
                {
                    bRet = false;

                    if (bIsSIDUsed)// Compare SID.
                    {
                        bRet = (objUser.SID.ToLower() == strSID_out.ToLower());
                    }
                    else // Compare User Name.
                    {
                        bRet = (objUser.Name.ToLower() == strUserName.ToLower() &&
                                objUser.Domain.ToLower() == strDomainName.ToLower());
                    }

                    if (bRet == true)
                    {
                        // The break right after Remove keeps the foreach from advancing over a
                        // modified list, which would throw.
                        m_lstUsers.Remove(objUser);
                        iRet = 1;
                        break;
                    }
                }
            }

            return iRet;
        }

        public int AddUser(WDSUserVersion3 objUser)
        {
            int iRet = 0;

            bool bIsSIDUsed = false;
            string strSID_out = "";
            CAccountUtilities objAccountUtilities = new CAccountUtilities();


            // Rejected when the user is null or when its Name and Domain do not resolve to a SID.
            // Duplicates are not checked.
            if (objUser != null && objAccountUtilities.IsValid(objUser.Name, objUser.Domain, out bIsSIDUsed, out strSID_out))
            {
                m_lstUsers.Add(objUser);
                iRet = 1;
            }

            return iRet;
        }

        public int GetAllUsers(out ArrayList objlstUsers_out)
        {
            objlstUsers_out = new ArrayList();
            int iRet = 0;

            // Returns a new list that references the stored users. When there are none, it returns
            // 0 and an empty list.
            if (m_lstUsers.Count > 0)
            {
                foreach (WDSUserVersion3 objUser in m_lstUsers)
                {
                    objlstUsers_out.Add(objUser);
                }

                iRet = 1;
            }

            return iRet;
        }

        #endregion
    }
}
