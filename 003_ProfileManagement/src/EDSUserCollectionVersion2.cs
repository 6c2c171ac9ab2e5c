/*
 * Serializable, in-memory store of version 2 EDS user records, plus one shared user-independent
 * settings object. Lookups, deletes and adds each first pass the name and domain to
 * CAccountUtilities.IsValid, and the method proceeds only when that returns true. The out flag
 * from IsValid then decides whether records are matched by SID or by name and domain, ignoring
 * case either way. Methods return 1 on success and 0 otherwise, including when IsValid rejects the
 * input.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using TSLogAdapter;

namespace ProfileManagement
{
    #region CLASS_PERSIST_EXCLUSIVE
    //Holds a collection of EDSUserVersion2 objects.  This is the persisted root object for EDSVersion2 profiles.
    [Serializable()]
    public class EDSUserCollectionVersion2 
    {
        #region "Fields"
        private ArrayList m_lstUsers;
        /// <summary>
        /// Created by the constructor, so a new collection starts with a settings object; the
        /// setter accepts any value.
        /// </summary>
        private UserIndependentSettingVersion2 m_IndepedentSetting;

        public UserIndependentSettingVersion2 IndepedentSetting
        {
            get
            {
                return m_IndepedentSetting;

            }
            set
            {
                m_IndepedentSetting = value;
            }                           
        }                           
        #endregion

        #region "Constructor"
        public EDSUserCollectionVersion2()
        {
            m_lstUsers = new ArrayList();
            IndepedentSetting = new UserIndependentSettingVersion2();
        }
        #endregion

        #region "Public Methods"
        public int GetUser(string strUserName, string strDomainName, out EDSUserVersion2 objUser_out)       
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

                foreach (EDSUserVersion2 objUser in m_lstUsers)
                {
                    bMatched = false;
                    if (bUseSID)
                    {
                        // Example: a stored SID "S-1-5-21-1-2-3-1001" matches the lookup SID in
                        // any letter case, and the name and domain passed in play no part in the
                        // match.
                        bMatched = (objUser.SID.ToLower() == strSID.ToLower());
                    }
                    else
                    {
                        bMatched = ((objUser.Name.ToLower() == strUserName.ToLower()) &&
                                         (objUser.Domain.ToLower() == strDomainName.ToLower()));
                    }


                    if (bMatched)
                    {
                        // The first match wins; later records with the same identity are never
                        // reached.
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

                foreach (EDSUserVersion2 objUser in m_lstUsers)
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
                        // Removing during the foreach works only because the break right after
                        // ends the loop before the ArrayList enumerator advances again. Only the
                        // first match is removed.
                        m_lstUsers.Remove(objUser);
                        iRet = 1;

                        break;
                    }
                }
            }

            return iRet;
        }

        public int AddUser(EDSUserVersion2 objUser)
        {
            int iRet = 0;
            //Version 2 Changes

            bool bUseSID = false;
            string strSID = "";
            CAccountUtilities objUtility = new CAccountUtilities();
            // No duplicate check is made, so adding the same account twice stores two records, and
            // GetUser and DeleteUser then reach only the first of them.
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
            objlstUsers_out = new ArrayList();

            int iRet = 0;

            // An empty collection returns 0 with an empty, non-null list. Otherwise the list holds
            // the stored records in order and 1 is returned.
            if (m_lstUsers.Count > 0)
            {
                foreach (EDSUserVersion2 objUser in m_lstUsers)
                {
                    objlstUsers_out.Add(objUser);
                }
                
                iRet = 1;
            }

            return iRet;
        }
        #endregion
    #endregion
    }
}
