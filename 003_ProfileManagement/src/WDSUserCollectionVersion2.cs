/*
 * Serializable, in-memory collection of version 2 WDS user records, with lookup, delete, add and
 * list operations. Before touching the list, each identity-based method asks
 * CAccountUtilities.IsValid about the name and domain, and a false answer makes it return 0 at
 * once. The out flag from IsValid selects matching by SID or by name and domain, both compared
 * case-insensitively. Return values are 1 for success and 0 for no match, rejected input or an
 * empty collection.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TSLogAdapter;

namespace ProfileManagement
{
    //Holds a collection of WDSUserVersion2 objects.  This is the persisted root object for WDSVersion2 profiles.
    [Serializable()]
    public class WDSUserCollectionVersion2          
    {
        #region "Fields"
        /// <summary>
        /// Untyped ArrayList; every element is cast to WDSUserVersion2 by the foreach loops below.
        /// </summary>
        private ArrayList m_lstUsers;
        #endregion

        #region "Constructor"
        public WDSUserCollectionVersion2()
        {
            m_lstUsers = new ArrayList();
        }
        #endregion

        #region "Public Methods"
        public int GetUser(string strUserName, string strDomainName, out WDSUserVersion2 objUser_out)
        {
            objUser_out = null;
            int iRet = 0;
            //Version 2 Changes

            bool bUseSID = false;
            string strSID = "";
            CAccountUtilities objUtility = new CAccountUtilities();
            if (objUtility.IsValid(strUserName, strDomainName, out bUseSID, out strSID))
            {
                
                // do the search.
                bool bMatched = false;

                foreach (WDSUserVersion2 objUser in m_lstUsers)
                {
                    bMatched = false;
                    // bUseSID and strSID come from IsValid, so IsValid decides which key
                    // identifies a user, not the caller.
                    if (bUseSID)
                    {
                        bMatched = (objUser.SID.ToLower() == strSID.ToLower());
                    }
                    else
                    {
                        // Both parts must match. For example, "Alice"/"PC01" matches a stored
                        // "alice"/"pc01", but "Alice"/"PC02" does not.
                        bMatched = ((objUser.Name.ToLower() == strUserName.ToLower()) &&
                                         (objUser.Domain.ToLower() == strDomainName.ToLower()));
                    }


                    if (bMatched)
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
            //Version 2 Changes

            bool bUseSID = false;
            string strSID = "";
            CAccountUtilities objUtility = new CAccountUtilities();
            if (objUtility.IsValid(strUserName, strDomainName, out bUseSID, out strSID))
            {
                
                bool bMatched = false;

                foreach (WDSUserVersion2 objUser in m_lstUsers)
                {
                    bMatched = false;
                    if (bUseSID)
                    {
                        bMatched = (objUser.SID.ToLower() == strSID.ToLower());
                    }
                    else
                    {
                        bMatched = ((objUser.Name.ToLower() == strUserName.ToLower()) &&
                                         (objUser.Domain.ToLower() == strDomainName.ToLower()));
                    }
                if (bMatched)
                    {
                        // Removal in the middle of enumeration works here because the break below
                        // exits before the enumerator moves on. Only the first matching record is
                        // removed.
                        m_lstUsers.Remove(objUser);
                        iRet = 1;


                        break;
                    }
                }
            }

            return iRet;
        }

        public int AddUser(WDSUserVersion2 objUser)
        {
            int iRet = 0;
            //Version 2 Changes

            bool bUseSID = false;
            string strSID = "";
            CAccountUtilities objUtility = new CAccountUtilities();
            // The null check comes first, so IsValid is never reached through a null record's
            // properties. Duplicates are not rejected.
            if ((objUser != null) &&
                objUtility.IsValid(objUser.Name, objUser.Domain, out bUseSID, out strSID))
            {
                // we want to add the user.
                m_lstUsers.Add(objUser);

                iRet = 1;
            }

            return iRet;
        }

        public int GetAllUsers(out ArrayList objlstUsers_out)
        {
            // Always a new list, so the caller can add or remove entries in it without altering
            // m_lstUsers.
            objlstUsers_out = new ArrayList();

            int iRet = 0;

            if (m_lstUsers.Count > 0)
            {
                foreach (WDSUserVersion2 objUser in m_lstUsers)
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
