/*
 * Holds one user's version-2 profile: its version numbers, an EDS part, a WDS part, user guids,
 * and three lists of QL data, icons and images. The constructor sets the version to 2.3 and
 * creates empty parts, so a new profile has no null members. GetHashCode builds one string from
 * all of these and hashes it, and Clone copies the lists while sharing the contained objects. The
 * class is marked Serializable, so its fields form its stored shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ProfileManagement
{
    [Serializable]
    public class UserProfileVersion2
    {
        //--------------------------------------------------------------------
        // Private Fields
        //--------------------------------------------------------------------
        /// <summary>
        /// The major version of the User Profile
        /// </summary>
        private UInt32 m_uiMajorVersion;
        /// <summary>
        /// The minor version of the User Profile
        /// </summary>
        private UInt32 m_uiMinorVersion;
        /// <summary>
        /// The EDSUser object,which contains EDS data
        /// </summary>
        private EDSUserVersion2 m_objEDSUser;
        /// <summary>
        /// The WDSUser object,which contains WDS data
        /// </summary>
        private WDSUserVersion2 m_WDSUser;
        /// <summary>
        /// The List of User Guids
        /// </summary>
        private List<string> m_listUserGuid;

        /// <summary>
        /// QL data entries. GetHashCode and Clone iterate over this list, so it must not be null.
        /// </summary>
        private List<QLDataVersion2> m_lstQLData;

        /// <summary>
        /// QL icon entries. Like the other lists, it must stay non-null for GetHashCode and Clone.
        /// </summary>
        private List<QLIconVersion2> m_lstQLIcon;

        /// <summary>
        /// QL image entries. Like the other lists, it must stay non-null for GetHashCode and Clone.
        /// </summary>
        private List<QLImageVersion2> m_lstQLImage;

        //---------------------------------------------------------------------
        // Public Properties
        //---------------------------------------------------------------------
        /// <summary>
        /// MajorVersion property
        /// </summary>
        public UInt32 MajorVersion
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
        /// <summary>
        /// MinorVersion property
        /// </summary>
        public UInt32 MinorVersion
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
        /// <summary>
        /// EDSUser property
        /// </summary>
        public EDSUserVersion2 EDSUser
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
        /// <summary>
        /// Set to null to leave the WDS part out of the hash. Clone copies this reference as it is.
        /// </summary>
        public WDSUserVersion2 WDSUser
        {
            get
            {
                return m_WDSUser;
            }
            set
            {
                m_WDSUser = value;
            }
        }
        /// <summary>
        /// List_UserGuid property
        /// </summary>
        public List<string> ListUserGuid
        {
            get
            {
                return m_listUserGuid;
            }
            set
            {
                m_listUserGuid = value;
            }
        }
        /// <summary>
        /// The setter accepts null, but GetHashCode and Clone would then throw
        /// NullReferenceException when they iterate over the list.
        /// </summary>
        public List<QLDataVersion2> ListQLData
        {
            get
            {
                return m_lstQLData;
            }
            set
            {
                m_lstQLData = value;
            }
        }
        /// <summary>
        /// This property replaces the whole icon list. A null value breaks GetHashCode and Clone.
        /// </summary>
        public List<QLIconVersion2> LstQLIcon
        {
            get
            {
                return m_lstQLIcon;
            }
            set
            {
                m_lstQLIcon = value;
            }
        }
        /// <summary>
        /// This property replaces the whole image list. A null value breaks GetHashCode and Clone.
        /// </summary>
        public List<QLImageVersion2> LstQLImage
        {
            get
            {
                return m_lstQLImage;
            }
            set
            {
                m_lstQLImage = value;
            }
        }
        //-----------------------------------------------------
        // Public Methods
        //-----------------------------------------------------
        /// <summary>
        /// Constructor,initialize every member to its default value
        /// </summary>
        public UserProfileVersion2()
        {
            // New profiles start at version 2.3.
            m_uiMajorVersion = 2;
            m_uiMinorVersion = 3;

            m_objEDSUser = new EDSUserVersion2();

            m_WDSUser = new WDSUserVersion2();

            m_listUserGuid = new List<string>();

            m_lstQLData = new List<QLDataVersion2>();

            m_lstQLIcon = new List<QLIconVersion2>();

            m_lstQLImage = new List<QLImageVersion2>();
        }
     

        /// <summary>
        /// Computes a hash code from the versions, the contained users, the guids and the list entries
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            int nResult = 0;
            string strData = "";

            // The parts are joined with no separator. For example, version 2.3 with no EDS or WDS
            // part, one guid AB and empty lists gives the string 23ab, which is then hashed.
            strData += m_uiMajorVersion.ToString().ToLower();
            strData += m_uiMinorVersion.ToString().ToLower();

            // A null EDS or WDS part is skipped rather than throwing.
            if (m_objEDSUser != null)
            {
                strData += m_objEDSUser.GetHashCode().ToString().ToLower();
            }


            if (m_WDSUser != null)
            {
                strData += m_WDSUser.GetHashCode().ToString().ToLower();
            }

            foreach (string strUserGuid in m_listUserGuid)
            {
                // Guids are lowercased, so two profiles whose guids differ only in case get the
                // same hash.
                strData += strUserGuid.ToLower();
            }

            foreach (QLDataVersion2 qlObject in m_lstQLData)
            {
                strData += qlObject.GetHashCode().ToString().ToLower();
            }

            foreach (QLIconVersion2 qlIcon in m_lstQLIcon)
            {
                strData += qlIcon.GetHashCode().ToString().ToLower();
            }

            foreach (QLImageVersion2 qlImage in m_lstQLImage)
            {
                strData += qlImage.GetHashCode().ToString().ToLower();
            }

            // The result depends on string.GetHashCode, and on the GetHashCode of each contained
            // object, so it is only as stable as those values are.
            nResult = strData.GetHashCode();

            return nResult;
        }
        /// <summary>
        /// Clone a new UserProfileVersion2 object and return it to the user
        /// </summary>
        /// <returns>The new cloned object </returns>
        public Object Clone()
        {
            // The constructor first creates fresh parts and empty lists. The lines below then
            // replace or fill them.
            UserProfileVersion2 objClone = new UserProfileVersion2();

            objClone.MajorVersion = this.MajorVersion;
            objClone.MinorVersion = this.MinorVersion;

            // The EDS and WDS objects are shared with the original, not copied, so changing them
            // through the clone also changes the original.
            objClone.EDSUser = this.EDSUser;
            objClone.WDSUser = this.WDSUser;

            // Each list is new, but it holds the same element references as the original. Adding
            // or removing elements on the clone does not affect the original.
            foreach (string objUserGuid in m_listUserGuid)
            {
                objClone.m_listUserGuid.Add(objUserGuid);
            }

            foreach (QLDataVersion2 objQLData in m_lstQLData)
            {
                objClone.m_lstQLData.Add(objQLData);
            }

            foreach (QLIconVersion2 objQLIcon in m_lstQLIcon)
            {
                objClone.m_lstQLIcon.Add(objQLIcon);
            }

            foreach (QLImageVersion2 objQLImage in m_lstQLImage)
            {
                objClone.m_lstQLImage.Add(objQLImage);
            }

            // The result is returned as Object, so callers must cast it back to
            // UserProfileVersion2.
            return objClone;
        }
    }
}
