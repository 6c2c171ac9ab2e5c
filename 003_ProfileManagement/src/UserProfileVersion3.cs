using System;
using System.Xml.Serialization;
using System.Security;
using System.Security.Cryptography;

namespace ProfileManagement
{
	/// <summary>
	/// Summary description for UserProfile.
	/// </summary>
	[Serializable()]
	public class UserProfileVersion3
	{
        // Fields
        private uint m_uiMajorVersion;
        /// <summary>
        /// Set to 3.6 by the constructor; these numbers identify the data format.
        /// </summary>
        private uint m_uiMinorVersion;
        private EDSUserVersion3 m_objEDSUser;
        private WDSUserVersion3 m_objWDSUser;
        private SDSUserVersion3 m_objSDSUser;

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

        // Enterprise Data Store for this user
        public EDSUserVersion3 EDSUser
        {
            get
            {
                return m_objEDSUser;
            }
            set
            {
                m_objEDSUser = value;
            }
        }

        // Web Data Store for this user
        public WDSUserVersion3 WDSUser
        {
            get
            {
                return m_objWDSUser;
            }
            set
            {
                m_objWDSUser = value;
            }
        }

        // Shortcut Data Store for this user
        public SDSUserVersion3 SDSUser
        {
            get
            {
                return m_objSDSUser;
            }
            set
            {
                m_objSDSUser = value;
            }
        }
        #endregion

        #region Methods
        /*********************************************************************
        * Description: Constructor
        * Parameters:
        *    None
        * Returns: new instance of UserProfileVersion3
        * Notes:
        *    None
        *********************************************************************/
        public UserProfileVersion3()
		{
			// All three stores are created here, so none is null unless a caller later sets it to
			// null.
			m_uiMajorVersion = 3;
            m_uiMinorVersion = 6;
            m_objEDSUser = new EDSUserVersion3();
            m_objWDSUser = new WDSUserVersion3();
            m_objSDSUser = new SDSUserVersion3();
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
            int hashcode = 0;
            String hashStr = "";

            // The versions and each child's hash are joined into one string and hashed again, so
            // the result changes whenever any store's hash changes. Example: version 3.6 starts
            // the string with "36".
            hashStr += m_uiMajorVersion.ToString().ToLower();
            hashStr += m_uiMinorVersion.ToString().ToLower();

            // A null store is skipped, so it contributes nothing to the hash.
            if (m_objEDSUser != null)
            {
                hashStr += m_objEDSUser.GetHashCode().ToString().ToLower();
            }

            if (m_objWDSUser != null)
            {
                hashStr += m_objWDSUser.GetHashCode().ToString().ToLower();
            }

            if (m_objSDSUser != null)
            {
                hashStr += m_objSDSUser.GetHashCode().ToString().ToLower();
            }

            hashcode = hashStr.GetHashCode();

            return hashcode;
        }

        /*********************************************************************
        * Description: Perform a shallow copy of this object
        * Parameters:
        *    None
        * Returns: object
        * Notes:
        *    None
        *********************************************************************/
        public Object Clone()
        {
            // The copy shares the same store objects as this one, so changes made through either
            // profile are seen by both.
            UserProfileVersion3 objUserProfileVersion3 = new UserProfileVersion3();

			objUserProfileVersion3.MajorVersion = this.MajorVersion;
            objUserProfileVersion3.MinorVersion = this.MinorVersion;
            objUserProfileVersion3.EDSUser = this.EDSUser;
            objUserProfileVersion3.WDSUser = this.WDSUser;
            objUserProfileVersion3.SDSUser = this.SDSUser;

			return objUserProfileVersion3;
        }
        #endregion
    }
}
