/*
 * Holds one user's web logon data: format version, SID, name, domain, two state flags and an
 * ArrayList of WDSWebsiteVersion2 entries. The entries are looked up and deleted by Name without
 * regard to case. AddWebsite is the only public way to add an entry, and it accepts only entries
 * with a non-empty Name. It does not check for an existing name, so duplicates can be added, and
 * GetWebsite and DeleteWebsite then act on the first match in insertion order.
 */
#region using
using System;
using System.Collections;
#endregion
namespace ProfileManagement
{
    /// <summary>
    /// This structure for storing each websites within user
    /// </summary>
    [Serializable]
    public class WDSUserVersion2 : ICloneable
    {
        private uint m_uiMajorVersion;
        private uint m_uiMinorVersion;
        private string m_strSID;
        private string m_strUserName;
        private string m_strDomainName;
        private int m_intIsWebLogOnActive;
        private bool m_bIsExportedToTrueAPI;
        /// <summary>
        /// Untyped list whose items the methods below treat as WDSWebsiteVersion2; it is filled
        /// only through AddWebsite and Clone.
        /// </summary>
        private ArrayList m_lstWebsites;

        #region Constructors
        /// <summary>
        /// Default constructor
        /// 
        /// </summary>
        public WDSUserVersion2()
        {
            // A new object reports format version 2.4 until a caller overwrites these values.
            m_uiMajorVersion = 2;
            m_uiMinorVersion = 4;
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";
            m_intIsWebLogOnActive = 0;
            m_bIsExportedToTrueAPI = false;
            m_lstWebsites = new ArrayList();
        }
        #endregion

        #region Public Properties

        public uint MajorVersion
        {
            get
            {
                return m_uiMajorVersion;
            }
            set
            {
                m_uiMajorVersion = value;
            }
        }
        public uint MinorVersion
        {
            get
            {
                return m_uiMinorVersion;
            }
            set
            {
                m_uiMinorVersion = value;
            }
        }
        public string SID
        {
            get
            {
                return m_strSID;
            }
            set
            {
                m_strSID = value;
            }
        }
        public string Name
        {
            get
            {
                return m_strUserName;
            }
            set
            {
                m_strUserName = value;
            }

        }
        public string Domain
        {
            get
            {
                return m_strDomainName;
            }
            set
            {
                m_strDomainName = value;
            }
        }
        public int IsWebLogOnActive
        {
            get
            {
                return m_intIsWebLogOnActive;
            }
            set
            {
                m_intIsWebLogOnActive = value;
            }
        }
        public bool IsExportedToTrueAPI
        {
            get
            {
                return m_bIsExportedToTrueAPI;
            }
            set
            {
                m_bIsExportedToTrueAPI = value;
            }
        }
        /// <summary>
        /// Read-only; entries can only be changed through AddWebsite and DeleteWebsite.
        /// </summary>
        public int WebsitesCount
        {
            get
            {
                return m_lstWebsites.Count;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Builds one lower-cased string from every field plus each website's own hash code, in
        /// list order, and hashes that string. Reordering the websites can therefore change the
        /// result, while changing only the letter case of the names does not.
        /// </summary>
        public override int GetHashCode()
        {
            int intHashCode = 0;
            String strToLowerCaseAndConcat = "";
            strToLowerCaseAndConcat += m_uiMajorVersion.ToString().ToLower();
            strToLowerCaseAndConcat += m_uiMinorVersion.ToString().ToLower();
            if (m_strSID != null)
            {
                strToLowerCaseAndConcat += m_strSID.ToLower();
            }
            if (m_strUserName != null)
            {
                strToLowerCaseAndConcat += m_strUserName.ToLower();
            }
            if (m_strDomainName != null)
            {
                strToLowerCaseAndConcat += m_strDomainName.ToLower();
            }  
            strToLowerCaseAndConcat += m_intIsWebLogOnActive.ToString().ToLower();
            strToLowerCaseAndConcat += m_bIsExportedToTrueAPI.ToString().ToLower();

            foreach (WDSWebsiteVersion2 objWDSWebsite in m_lstWebsites)
            {
                strToLowerCaseAndConcat += objWDSWebsite.GetHashCode().ToString().ToLower();
            }

            intHashCode = strToLowerCaseAndConcat.GetHashCode();
            return intHashCode;
        }
        /// <summary>
        /// Deep copy: each website is cloned rather than shared, so changes to the copy's entries
        /// do not reach this object.
        /// </summary>
        public object Clone()
        {
            WDSUserVersion2 objUser = new WDSUserVersion2();

            objUser.MajorVersion = this.MajorVersion;
            objUser.MinorVersion = this.MinorVersion;
            objUser.SID = this.SID;
            objUser.Name = this.Name;
            objUser.Domain = this.Domain;
            objUser.IsWebLogOnActive = this.IsWebLogOnActive;
            objUser.IsExportedToTrueAPI = this.IsExportedToTrueAPI;
            
            foreach (WDSWebsiteVersion2 objWDSWebsite in m_lstWebsites)
            {
                // The private list of the new object is reachable here because it is the same
                // class; there is no public way to add an entry without validation.
                objUser.m_lstWebsites.Add(objWDSWebsite.Clone());
            }
            return objUser;
        }

        /// <summary>
        /// Get Website from WDSWebsiteCollection based on given website. 
        /// </summary>
        /// <param name="strWebsite">Website to be checked for </param>
        /// <param name="objWebsite_out">Output parameter of type WDSWebsiteVersion2</param>
        /// <returns>Status of the operation</returns>
        public int GetWebsite(string strWebsite, out WDSWebsiteVersion2 objWebsite_out)
        {
            // Returns 1 and the stored object itself (not a copy) for the first entry whose Name
            // matches ignoring case. A null or empty name returns 0 with a null result.
            int iRetval = 0;
            objWebsite_out = null;
            if (strWebsite != null && strWebsite != "")
            {
                foreach (WDSWebsiteVersion2 objWebsite in m_lstWebsites)
                {
                    if (objWebsite.Name.ToLower() == strWebsite.ToLower())
                    {
                        objWebsite_out = objWebsite;
                        iRetval = 1;
                        break;
                    }
                }
            }
            return iRetval;
        }

        /// <summary>
        /// Delete Website from WDSWebsiteCollection based on given website and return the status of the operation
        /// </summary>
        /// <param name="strWebsite">Website to be deleted</param>
        /// <returns>Status of the operation</returns>
        public int DeleteWebsite(string strWebsite)
        {
            // The break right after Remove is needed: changing the ArrayList while the foreach
            // enumerator is live would make its next step throw.
            int iRetval = 0;
            if (strWebsite != null && strWebsite != "")
            {
                foreach (WDSWebsiteVersion2 objWebsite in m_lstWebsites)
                {
                    if (objWebsite.Name.ToLower() == strWebsite.ToLower())
                    {
                        m_lstWebsites.Remove(objWebsite);
                        iRetval = 1;
                        break;
                    }
                }
            }
            return iRetval;
        }
        /// <summary>
        /// Add Website to WDSWebsites. If Website (URL) is not valid does not add it into the collection
        /// </summary>
        /// <param name="objWebsite">WDSWebsiteVersion2 object to be added</param>
        /// <returns>Status of the operation</returns>
        public int AddWebsite(WDSWebsiteVersion2 objWebsite)
        {
            int iRetval = 0;
            // Entries that are null or have a null or empty Name are rejected with 0 and are not
            // stored.
            if (IsValidWebsite(objWebsite) == 1)
            {
                m_lstWebsites.Add(objWebsite);
                iRetval = 1;
            }
            return iRetval;
        }
        /// <summary>
        /// Get All Websites as ArrayList
        /// </summary>
        /// <param name="lstWebsite_out">Output Parameter as ArrayList</param>
        /// <returns>Status of the operation</returns>
        public int GetAllWebsites(out ArrayList lstWebsite_out)
        {
            // Returns a new list holding the same website objects. Adding to or removing from it
            // does not affect this user, but editing the entries does. The result is 0 with an
            // empty list when there are no websites.
            lstWebsite_out = new ArrayList();
            int iRetVal = 0;
            if (m_lstWebsites.Count > 0)
            {
                foreach (WDSWebsiteVersion2 objWDSWebsite in m_lstWebsites)
                {
                    lstWebsite_out.Add(objWDSWebsite);
                }
                iRetVal = 1;
            }
            return iRetVal;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Returns 1 only for a non-null entry with a non-empty Name. This ensures every stored
        /// entry had a usable Name for the lookups above when it was added.
        /// </summary>
        private int IsValidWebsite(WDSWebsiteVersion2 objWDSWebsite)
        {
            int iRetVal = 0;
            if (objWDSWebsite != null && objWDSWebsite.Name != null && objWDSWebsite.Name != "")
            {
                iRetVal = 1;
            }
            return iRetVal;
        }
        #endregion
    }
}
