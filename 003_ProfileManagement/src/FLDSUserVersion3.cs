using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Collections;


namespace ProfileManagement
{
	/// <summary> This class represents a user`s profile with its locked items.
    /// User`s data such as username, domain, locked items, SID, userGuid etc
    /// </summary>
    /// 

    [Serializable]
    public class FLDSUserVersion3 : ICloneable
    {
        /// <summary>
        /// Written as 3 and 1 by the constructor, and part of the hash input.
        /// </summary>
        private UInt32 m_uiMajorVersion;
        private UInt32 m_uiMinorVersion;
        private String m_strSID;
        private String m_strUserName;
        private String m_strDomainName;
        /// <summary>
        /// Each guid is lower-cased into the hash, so a null entry would throw in GetHashCode.
        /// </summary>
        private List<String> m_strListUserGuid;
        /// <summary>
        /// Holds only FLDSItemInfoVersion3 items; the foreach loops cast every element to that
        /// type.
        /// </summary>
        private ArrayList m_lstLockedItems;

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

        public List<String> ListUserGuid
        {
            get
            {
                return m_strListUserGuid;
            }
            set
            {
                m_strListUserGuid = value;
            }
        }

        public Int32 LockedItemsCount
        {
            get
            {
                // Counts every added item, including several with the same path, since AddItem
                // does not check for duplicates.
                return m_lstLockedItems.Count;
            }
        }
        #region Constructor

        /// <summary>
        /// This constructor initializes the user with default values.
        /// </summary>
        public FLDSUserVersion3()
        {
            m_uiMajorVersion = 3;
            m_uiMinorVersion = 1;
            // Empty strings rather than null, so a new user can be hashed and compared without
            // null checks.
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";
            m_strListUserGuid = new List<String>();
            m_lstLockedItems = new ArrayList();

        }
        #endregion

        /// <summary> This method create a unique hash code of this instance.
        /// </summary>
        /// <returns>Returns a 32-bits signed integer value.</returns>
        /// 
        #region GetHashCode
        public override int GetHashCode()
        {
            // Builds one lower-cased string from every field and hashes it, so two profiles that
            // differ only in letter case hash the same.
            int iValue = 0;
            String strTemp = "";

            // Values are joined with no separator, so major 3 and minor 11 give the same text as
            // major 31 and minor 1.
            strTemp += m_uiMajorVersion.ToString().ToLower();
            strTemp += m_uiMinorVersion.ToString().ToLower();

            if (m_strSID != null)
            {
                strTemp += m_strSID.ToLower();
            }
            if (m_strUserName != null)
            {
                strTemp += m_strUserName.ToLower();
            }
            if (m_strDomainName != null)
            {
                strTemp += m_strDomainName.ToLower();
            }
            foreach (String strUserGuid in m_strListUserGuid)
            {
                strTemp += strUserGuid.ToLower();
            }
            // Item order changes the hash, because each item's hash is appended in list order.
            foreach (FLDSItemInfoVersion3 objLockedItem in m_lstLockedItems)
            {
                strTemp += objLockedItem.GetHashCode().ToString().ToLower();
            }

            iValue = strTemp.GetHashCode();
            return iValue;
        }
        #endregion

        #region Clone
        public Object Clone()
        {
            // The strings are shared, and the guid list and locked items are copied one by one, so
            // changing the clone's lists leaves this instance alone.
            FLDSUserVersion3 objClone = new FLDSUserVersion3();

            objClone.MajorVersion = this.MajorVersion;
            objClone.MinorVersion = this.MinorVersion;
            objClone.SID = this.SID;
            objClone.Name = this.Name;
            objClone.Domain = this.Domain;
            foreach (String strUserGuid in m_strListUserGuid)
            {
                objClone.m_strListUserGuid.Add(strUserGuid);
            }
            foreach (FLDSItemInfoVersion3 objLockedItem in m_lstLockedItems)
            {
                // Each item is cloned, so editing an item in the clone does not touch the
                // original.
                objClone.m_lstLockedItems.Add(objLockedItem.Clone());
			}
            return objClone;
        }
        #endregion

        #region Set & Get Locked Items

        /// <summary> This method finds the specified config item for user
        /// and returns an FLDSItemInfo with the search results.
        /// </summary>
        /// <param name="strItemName">Name of Locked Item.</param>
        /// <param name="objLockedItem_out">FLDSItemInfo with the search results will be placed here.</param>
        /// <returns>Returns a Int with search status.</returns>
        public Int32 GetItem(String strItemName, out FLDSItemInfoVersion3 objLockedItem_out)
        {
            Int32 iIsFound = 0;
            objLockedItem_out = null;
            // Null or empty names never match, and 0 is returned.
            if ((strItemName != null) && (strItemName != ""))
            {
                foreach (FLDSItemInfoVersion3 objLockedItemTemp in m_lstLockedItems)    
                {
                    // Matches the path without regard to case, and stops at the first match when
                    // several items share a path.
                    if (objLockedItemTemp.ItemPath.ToLower() == strItemName.ToLower())
                    {
                        objLockedItem_out = objLockedItemTemp;
                        iIsFound = 1;
                        break;
                    }
                }
            }
            return iIsFound;
        }
        /// <summary> This method deletes the specified Locked Item 
        /// and returns an Int with the deletion results.
        /// </summary>
        /// <param name="strItemName">Name of Locked Item.</param>
        /// <returns>Returns a Int with deletion status.</returns>
        public Int32 DeleteItem(String strItemName)
        {
            Int32 iIsDeleted = 0;

            if ((strItemName != null) && (strItemName != ""))
            {
                foreach (FLDSItemInfoVersion3 objLockedItemTemp in m_lstLockedItems)
                {
                    // Removing inside the foreach is allowed only because the loop breaks at once;
                    // without the break the enumerator would throw on its next step.
                    if (objLockedItemTemp.ItemPath.ToLower() == strItemName.ToLower())
                    {
                        m_lstLockedItems.Remove(objLockedItemTemp);
                        iIsDeleted = 1;
                        break;
                    }
                }
            }
            return iIsDeleted;
        }
        /// <summary> This method adds the specified Locked Item for user
        /// if it is valid.
        /// </summary>
        /// <param name="objLockedItem">Locked Item to add.</param>
        /// <returns>Returns a Int with add status.</returns>
        public Int32 AddItem(FLDSItemInfoVersion3 objLockedItem)
        {
            Int32 iIsAdded = 0;

            // Items with a null or empty path are rejected and 0 is returned; duplicates are still
            // added.
            if (IsValidItem(objLockedItem) == 1)
            {
                m_lstLockedItems.Add(objLockedItem);
                iIsAdded = 1;
            }
            return iIsAdded;
        }
        /// <summary> This method gets All Locked Items for user
        /// and returns an ArrayList with the search results.
        /// </summary>
        /// <param name="lstLockedItem_out">ArrayList with the search results will be placed here.</param>
        /// <returns>Returns a Int with search status.</returns>
        public Int32 GetAllItems(out ArrayList lstLockedItem_out)
        {
            // The caller always gets a new list, even when there are no items and 0 is returned;
            // the items themselves are shared, not copied.
            lstLockedItem_out = new ArrayList();
            Int32 iIsFound = 0;

            if (m_lstLockedItems.Count > 0)
            {
                foreach (FLDSItemInfoVersion3 objLockedItemTemp in m_lstLockedItems)    
                {
                    lstLockedItem_out.Add(objLockedItemTemp);
                }
                iIsFound = 1;
            }
            return iIsFound;
        }
        #endregion

        /// <summary> This method verifies the specified config item.
        /// </summary>
        /// <param name="objLockedItem">FLDSItemInfo that needs to be verified,</param>
        /// <returns> 1 if valid, 0 otherwise.</returns>
        private Int32 IsValidItem(FLDSItemInfoVersion3 objLockedItem)
        {
            Int32 iIsValid = 0;

            // A valid item is one that is not null and has a non-empty ItemPath.
            if ((objLockedItem != null) && (objLockedItem.ItemPath != null) && (objLockedItem.ItemPath != ""))
            {
                iIsValid = 1;
            }

            return iIsValid;
        }
    }
}
