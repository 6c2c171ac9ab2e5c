using System;
using System.Collections;   //for ArrayList

namespace ProfileManagement
{
    /// <summary>
    /// Summary description for SDSUserVersion3.
    /// </summary>
    [Serializable()]
    public class SDSUserVersion3: ICloneable
    {
        // Fields
        private uint m_uiMajorVersion;
        /// <summary>
        /// Set to 3.3 by the constructor for this store.
        /// </summary>
        private uint m_uiMinorVersion;
        private String m_strSID;
        private String m_strUserName;
        private String m_strDomainName;
        private ArrayList m_lstWebShortcuts;

        #region Properties
        // Version number of data format, to allow backwards compatibility if needed.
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
        // Version number of data format, to allow backwards compatibility if needed.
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

        // User SID
        public String SID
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

        // User name
        public String Name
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

        // Domain name
        public String Domain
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

        // Count of web shortcuts
        public Int32 WebShortcutsCount
        {
            get
            {
                // Never null here, because the constructor always creates the list.
                return m_lstWebShortcuts.Count;
            }
        }
        #endregion

        #region Methods
        /*********************************************************************
        * Description: Constructor
        * Parameters:
        *    None
        * Returns: new instance of SDSUserVersion3
        * Notes:
        *    None
        *********************************************************************/
        public SDSUserVersion3()
        {
            m_uiMajorVersion = 3;
            m_uiMinorVersion = 3;
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";

            m_lstWebShortcuts = new ArrayList();
        }

        /*********************************************************************
        * Description: Calculate hash value for this object
        * Parameters:
        *    None
        * Returns: int
        * Notes:
        *    None
        *********************************************************************/
        public override int GetHashCode()
        {
            String hashStr = "";

            // Every string part is lower-cased, so users differing only in letter case get the
            // same hash.
            hashStr += m_uiMajorVersion.ToString().ToLower();
            hashStr += m_uiMinorVersion.ToString().ToLower();

            if (m_strSID != null)
            {
                hashStr += m_strSID.ToLower();
            }

            if (m_strUserName != null)
            {
                hashStr += m_strUserName.ToLower();
            }

            if (m_strDomainName != null)
            {
                hashStr += m_strDomainName.ToLower();
            }

            // Shortcut hashes are added in list order, so the same shortcuts in a different order
            // usually give a different hash.
            foreach (SDSWebShortcutVersion3 shortcut in m_lstWebShortcuts)
            {
                hashStr += shortcut.GetHashCode().ToString().ToLower();
            }

            return hashStr.GetHashCode();
        }

        /*********************************************************************
        * Description: Perform a deep copy of this object
        * Parameters:
        *    None
        * Returns: object
        * Notes:
        *    None
        *********************************************************************/
        public Object Clone()
        {
            SDSUserVersion3 objNewUser = new SDSUserVersion3();

		    objNewUser.MajorVersion = this.MajorVersion;
            objNewUser.MinorVersion = this.MinorVersion;
            objNewUser.SID = this.SID;
            objNewUser.Name = this.Name;
            objNewUser.Domain = this.Domain;

            // Each shortcut is cloned, so the copy's list can be changed without affecting this
            // user.
            foreach (SDSWebShortcutVersion3 shortcut in m_lstWebShortcuts)
            {
                objNewUser.m_lstWebShortcuts.Add(shortcut.Clone());
            }

            return objNewUser;
        }

        /********************************************************************
        * function:
        *    Get SDSWebShortcutVersion3 Instance By Url
        * input:
        *    strUrl - SDSWebShortcutVersion3 Url
        *    objWebShortcut_out - SDSWebShortcutVersion3 Instance
        * return value:
        *    success - 1:
        *    failed  - 0:
        * remark:
        *    no
        * reference:
        *    no
        *****************************************************************/
        public int GetWebShortcut(String strUrl, out SDSWebShortcutVersion3 objWebShortcut_out)
        {
            int intResult = 0;
            objWebShortcut_out = null;

            // Check Parameters
            if ((strUrl != null) && (strUrl.Length > 0))
            {
                foreach (SDSWebShortcutVersion3 objWebShortcutTemp in m_lstWebShortcuts)
                {
                    // Matching ignores letter case. The first match wins, because AddWebShortcut
                    // does not reject duplicate URLs.
                    if (objWebShortcutTemp.Url.ToLower() == strUrl.ToLower())
                    {
                        // Returns the stored object itself, so changes made to it through the
                        // caller alter this user's list.
                        objWebShortcut_out = objWebShortcutTemp;
                        intResult = 1;
                        break;
                    }
                }
            }

            return intResult;
        }

        /********************************************************************
        * function:
        *    Delete SDSWebShortcutVersion3 Instance By Url
        * input:
        *    strUrl - SDSWebShortcutVersion3 Url
        * return value:
        *    success - 1:
        *    failed  - 0:
        * remark:
        *    no
        * reference:
        *    no
        *****************************************************************/
        public int DeleteWebShortcut(String strUrl)
        {
            int intResult = 0;

            // Check Parameters
            if ((strUrl != null) && (strUrl.Length > 0))
            {
                foreach (SDSWebShortcutVersion3 objWebShortcutTemp in m_lstWebShortcuts)
                {
                    // Only the first match is removed; other entries with the same URL remain.
                    if (objWebShortcutTemp.Url.ToLower() == strUrl.ToLower())
                    {
                        m_lstWebShortcuts.Remove(objWebShortcutTemp);
                        intResult = 1;
                        // Leaving the loop right after Remove is required, because changing an
                        // ArrayList while a foreach is enumerating it makes the next step throw.
                        break;
                    }
                }
            }

            return intResult;
        }

        /********************************************************************
        * function:
        *    Add a SDSWebShortcutVersion3 Instance Into SDSUserVersion3 Instance
        * input:
        *    objWebShortcut - SDSWebShortcutVersion3 Instance
        * return value:
        *    success - 1:
        *    failed  - 0:
        * remark:
        *    no
        * reference:
        *    no
        *****************************************************************/
        public int AddWebShortcut(SDSWebShortcutVersion3 objWebShortcut)
        {
            int intResult = 0;
            // Shortcuts with a null or empty URL are rejected with 0; duplicates are accepted.
            if (IsValidWebShortcut(objWebShortcut) == 1)
            {
                m_lstWebShortcuts.Add(objWebShortcut);
                intResult = 1;
            }

            return intResult;
        }

        /********************************************************************
        * function:
        *    Get All SDSWebShortcutVersion3 Instances From SDSUserVersion3 Instance
        * input:
        *    lstWebShortcut_out - All SDSWebShortcutVersion3 Instances
        * return value:
        *    success - 1:
        *    failed  - 0:
        * remark:
        *    no
        * reference:
        *    no
        *****************************************************************/
        public int GetAllWebShortcuts(out ArrayList lstWebShortcut_out)
        {
            // The caller always gets a new, non-null list. It holds the same shortcut objects, not
            // copies, and is empty with a result of 0 when there are no shortcuts.
            lstWebShortcut_out = new ArrayList();
            int intResult = 0;

            if (m_lstWebShortcuts.Count > 0)
            {
                foreach (SDSWebShortcutVersion3 objWebShortcutTemp in m_lstWebShortcuts)
                {
                    lstWebShortcut_out.Add(objWebShortcutTemp);
                }
                intResult = 1;
            }

            return intResult;
        }

        /********************************************************************
        * function:
        *    check wether SDSWebShortcutVersion3 Instance is Valid
        * input:
        *    objWebShortcut - SDSWebShortcutVersion3 Instance
        * return value:
        *    success - 1:
        *    failed  - 0:
        * remark:
        *    no
        * reference:
        *    no
        *****************************************************************/
        private int IsValidWebShortcut(SDSWebShortcutVersion3 objWebShortcut)
        {
            int intResult = 0;

            // Every stored shortcut therefore has a non-empty URL, which the ToLower calls in the
            // lookups rely on.
            if ((objWebShortcut != null) && (objWebShortcut.Url != null) && (objWebShortcut.Url.Length > 0))
            {
                intResult = 1;
            }

            return intResult;
        }
        #endregion
	}
}
