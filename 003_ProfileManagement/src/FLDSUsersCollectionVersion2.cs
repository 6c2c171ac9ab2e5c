/*
 * Keeps an in-memory, serializable list of FLDSUserVersion2 entries and finds, removes or adds
 * entries by account. Each lookup first asks CAccountUtilities.IsValid about the account. When
 * that call reports a SID, entries are matched by SID; otherwise they are matched by name and
 * domain. Both comparisons ignore case. Methods return 1 on success and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ProfileManagement
{
    [Serializable]
    public class FLDSUsersCollectionVersion2
    {
        /// <summary>
        /// Holds FLDSUserVersion2 references in the order they were added. Nothing prevents
        /// duplicates.
        /// </summary>
        private ArrayList m_lstUsers = null;

        public FLDSUsersCollectionVersion2()
        {
            m_lstUsers = new ArrayList();
        }

        /// <summary>
        /// Returns the first entry whose SID, or whose name and domain, matches the account. If
        /// IsValid rejects the account, it returns 0 without searching.
        /// </summary>
        public int GetUser(string strUserName, string strDomainName, out FLDSUserVersion2 objUser_out)
        {
            objUser_out = null;

            int intResult = 0;

            bool bSID = false;
            string strSID = "";

            CAccountUtilities objCAccountUtilities = new CAccountUtilities();

            if (objCAccountUtilities.IsValid(strUserName, strDomainName, out bSID, out strSID))
            {
                bool bRet = false;

                foreach (FLDSUserVersion2 objUser in m_lstUsers)
                {
                    bRet = false;

                    if (bSID)
                    {
                        // Both sides are lowercased, so S-1-5-21-X and s-1-5-21-x match.
                        bRet = objUser.SID.ToLower() == strSID.ToLower() ? true : false;
                    }
                    else
                    {
                        bRet = objUser.Name.ToLower() == strUserName.ToLower() &&
                               objUser.Domain.ToLower() == strDomainName.ToLower() ?
                               true : false;
                    }

                    if (bRet)
                    {
                        objUser_out = objUser;
                        intResult = 1;

                        break;
                    }

                }
            }

            return intResult;
        }

        /// <summary>
        /// Removes only the first matching entry. A duplicate added earlier would remain in the
        /// list.
        /// </summary>
        public int DeleteUser(string strUserName, string strDomainName)
        {
            int intResult = 0;

            bool bSID = false;
            string strSID = "";

            CAccountUtilities objCAccountUtilities = new CAccountUtilities();

            if (objCAccountUtilities.IsValid(strUserName, strDomainName, out bSID, out strSID))
            {
                bool bRet = false;

                foreach (FLDSUserVersion2 objUser in m_lstUsers)
                {
                    bRet = false;

                    if (bSID)
                    {
                        bRet = objUser.SID.ToLower() == strSID.ToLower() ? true : false;
                    }
                    else
                    {
                        bRet = objUser.Name.ToLower() == strUserName.ToLower() &&
                               objUser.Domain.ToLower() == strDomainName.ToLower() ?
                               true : false;
                    }

                    if (bRet)
                    {
                        // The break right after Remove is required. Continuing a foreach over an
                        // ArrayList after changing it makes the enumerator throw
                        // InvalidOperationException.
                        m_lstUsers.Remove(objUser);
                        intResult = 1;

                        break;
                    }

                }
            }

            return intResult;
        }

        /// <summary>
        /// Rejects a null user or an account that IsValid refuses. It does not check whether the
        /// user is already present.
        /// </summary>
        public int AddUser(FLDSUserVersion2 objUser)
        {
            int intResult = 0;

            bool bSID = false;
            string strSID = "";

            CAccountUtilities objCAccountUtilities = new CAccountUtilities();

            if (objUser != null &&
                objCAccountUtilities.IsValid(objUser.Name, objUser.Domain, out bSID, out strSID))
            {
                m_lstUsers.Add(objUser);

                intResult = 1;
            }

            return intResult;
        }

        /// <summary>
        /// Copies the references into a new list, so changes to the returned list do not affect
        /// this collection. An empty collection returns 0 with an empty, non-null list.
        /// </summary>
        public int GetAllUsers(out ArrayList objlstUsers_out)
        {
            objlstUsers_out = new ArrayList();

            int intResult = 0;

            if (m_lstUsers.Count > 0)
            {
                foreach (FLDSUserVersion2 objUser in m_lstUsers)
                {
                    objlstUsers_out.Add(objUser);
                }

                intResult = 1;
            }

            return intResult;
        }
    }

}
