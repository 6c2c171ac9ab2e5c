/*
 * Describes one website as a serializable record: its domain, a list of profiles keyed by account,
 * and which profile is the SO account. The first profile added becomes the SO profile. Deleting
 * the SO profile promotes the first remaining one, and deleting the last profile clears SOAccount.
 * Account comparisons ignore case throughout, and GetAllProfiles lists the SO profile first.
 */
using System;
using System.Collections;

namespace ProfileManagement
{
    [Serializable]
    public class WDSWebsiteVersion3 : ICloneable
    {
        #region Member Variables

        private string m_strDomain;
        private string m_strSOAccount;
        /// <summary>
        /// Holds WDSProfileVersion3 objects in insertion order. Every loop casts each element to
        /// that type.
        /// </summary>
        private ArrayList m_lstProfiles;

        #endregion

        #region Properties

        /// <summary>
        /// The website domain 
        /// </summary>
        public string Domain
        {
            get { return m_strDomain; }
            set { m_strDomain = value; }
        }

        /// <summary>
        /// The SO login account
        /// </summary>
        public string SOAccount
        {
            get { return m_strSOAccount; }
            set { m_strSOAccount = value; }
        }

        /// <summary>
        /// The count of profiles
        /// </summary>
        public int ProfilesCount
        {
            // Reads the list count at the moment it is called, so AddProfile and DeleteProfile see
            // the count after their own change.
            get { return m_lstProfiles.Count; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Construction function 
        /// </summary>
        public WDSWebsiteVersion3()
        {
            m_strDomain = "";
            m_strSOAccount = "";
            m_lstProfiles = new ArrayList();
        }

        #endregion

        #region Overloading Methods

        /// <summary>
        /// Get hash code of object, the WDSWebsite is a identity in WDSUser
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Builds a string from the lowercased domain, the lowercased SO account and each
            // profile's hash in list order, then returns that string's hash. For example, domain
            // "Site.com", SO "Bob" and profiles hashing to 12 and -7 give "site.combob12-7". The
            // same profiles in a different order give a different string.
            int iRet = 0;
            string strHashCode = "";

            if (m_strDomain != null)
            {
                strHashCode += m_strDomain.ToLower();
            }

            if (m_strSOAccount != null)
            {
                strHashCode += m_strSOAccount.ToLower();
            }

            foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
            {
                strHashCode += objProfile.GetHashCode().ToString().ToLower();
            }

            iRet = strHashCode.GetHashCode();

            return iRet;
        }

        #endregion

        #region ICloneable Implementation

        public object Clone()
        {
            // The copy shares the domain and SO strings. Each profile is copied through its own
            // Clone, so the new list is separate from this one.
            WDSWebsiteVersion3 objNewClone = new WDSWebsiteVersion3();
            objNewClone.Domain = this.Domain;
            objNewClone.SOAccount = this.SOAccount;

            foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
            {
                objNewClone.m_lstProfiles.Add(objProfile.Clone());
            }

            return objNewClone;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get specific profile
        /// </summary>
        /// <param name="strAccount"></param>
        /// <param name="objProfile_out"></param>
        /// <returns></returns>
        public int GetProfile(string strAccount, out WDSProfileVersion3 objProfile_out)
        {
            int iRet = 0;
            objProfile_out = null;

            // A null or empty account returns 0 at once. Otherwise the first profile whose account
            // matches, ignoring case, is returned.
            if (strAccount != null && strAccount != "")
            {
                foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                {
                    if (objProfile.Account.ToLower() == strAccount.ToLower())
                    {
                        objProfile_out = objProfile;
                        iRet = 1;
                        break;
                    }
                }
            }

            return iRet;
        }

        /// <summary>
        /// Delete specific profile
        /// </summary>
        /// <param name="strAccount"></param>
        /// <returns></returns>
        public int DeleteProfile(string strAccount)
        {
            int iRet = 0;

            if (strAccount != null && strAccount != "")
            {
                foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                {
                    // Only the first match is removed. The loop must end right after Remove,
                    // because continuing a foreach over a modified ArrayList throws.
                    if (objProfile.Account.ToLower() == strAccount.ToLower())
                    {
                        // Delete specific profile
                        m_lstProfiles.Remove(objProfile);
                        iRet = 1;
                        break;
                    }
                }

                // Update SO profile while deletion is successful.
                if (iRet == 1)
                {
                    // If the removed profile was the SO profile, the first remaining profile takes
                    // over. For example, with profiles a, b and c and SO b, deleting b makes a the
                    // SO account. With no profiles left, SOAccount is cleared.
                    if (ProfilesCount > 0)
                    {
                        if (this.SOAccount.ToLower() == strAccount.ToLower())
                        {
                            this.SOAccount = ((WDSProfileVersion3)(m_lstProfiles[0])).Account;
                        }
                    }
                    else
                    {
                        this.SOAccount = "";
                    }
                }
            }

            return iRet;
        }

        /// <summary>
        /// Add new profile
        /// </summary>
        /// <param name="objProfile"></param>
        /// <returns></returns>
        public int AddProfile(WDSProfileVersion3 objProfile)
        {
            int iRet = 0;

            // Only a non-null profile with a non-empty account is added. Existing accounts are not
            // checked, so duplicates can exist.
            if (this.IsValidProfile(objProfile) == 1)
            {
                m_lstProfiles.Add(objProfile);
                iRet = 1;

                // Update SO profile while added profile is first only one.
                if (ProfilesCount == 1)
                {
                    // The first profile added to an empty website becomes the SO profile. Later
                    // additions leave SOAccount unchanged.
                    this.SOAccount = objProfile.Account;
                }
            }

            return iRet;
        }

        /// <summary>
        /// Get all profiles, SO profile is on first place.
        /// </summary>
        /// <param name="lstProfiles_out"></param>
        /// <returns></returns>
        public int GetAllProfiles(out ArrayList lstProfiles_out)
        {
            lstProfiles_out = new ArrayList();
            int iRet = 0;

            // Set to 1 only when the SO profile was found and placed first, which tells the second
            // pass to skip it.
            int iCount = 0;

            if (m_lstProfiles.Count > 0)
            {
                // Put SO profile on first place.
                if (this.SOAccount != null && this.SOAccount != "")
                {
                    foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                    {
                        if (objProfile.Account.ToLower() == this.SOAccount.ToLower())
                        {
                            lstProfiles_out.Add(objProfile);
                            iCount = 1;
                            break;
                        }
                    }
                }

                // Put other profile.
                foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                {
                    // When iCount is not 1, the || short-circuits, so every profile is added in
                    // stored order and ToLower is never called on a null SOAccount. For example,
                    // profiles a, b and c with SO b give b, a, c.
                    if (1 != iCount ||
                         objProfile.Account.ToLower() != this.SOAccount.ToLower())
                    {
                        lstProfiles_out.Add(objProfile);
                    }
                }

                iRet = 1;
            }

            return iRet;
        }

        /// <summary>
        /// Get the SO profile
        /// </summary>
        /// <param name="objProfile_out"></param>
        /// <returns></returns>
        public int GetSOProfile(out WDSProfileVersion3 objProfile_out)
        {
            int iRet = 0;
            objProfile_out = null;

            if (this.SOAccount != null && this.SOAccount != "")
            {
                foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                {
                    // Returns 0 when SOAccount is empty or names no stored profile.
                    if (objProfile.Account.ToLower() == this.SOAccount.ToLower())
                    {
                        objProfile_out = objProfile;
                        iRet = 1;
                        break;
                    }
                }
            }

            return iRet;
        }

        /// <summary>
        /// Set the SO profile
        /// </summary>
        /// <param name="strSOAccount"></param>
        /// <returns></returns>
        public int SetSOProfile(string strSOAccount)
        {
            int iRet = 0;

            // Returns 0 when the new account is empty, is already the SO account ignoring case, or
            // matches no profile. On success, the stored SO string keeps the caller's casing, not
            // the profile's casing.
            if (strSOAccount != null && strSOAccount != "" &&
                this.SOAccount.ToLower() != strSOAccount.ToLower())
            {
                foreach (WDSProfileVersion3 objProfile in m_lstProfiles)
                {
                    if (objProfile.Account.ToLower() == strSOAccount.ToLower())
                    {
                        this.SOAccount = strSOAccount;
                        iRet = 1;
                        break;
                    }
                }
            }

            return iRet;
        }

        #endregion        

        #region Helper Methods

        private int IsValidProfile(WDSProfileVersion3 objProfile)
        {
            // Returns 1 for a non-null profile with a non-empty account and 0 otherwise.
            // AddProfile depends on this check, so accounts added through it are non-null when
            // added.
            int bRet = 0;

            if (objProfile != null && objProfile.Account != null && objProfile.Account != "")
            {
                bRet = 1;
            }

            return bRet;
        }

        #endregion
    }
}
