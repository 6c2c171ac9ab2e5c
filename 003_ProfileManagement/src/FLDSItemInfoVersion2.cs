using System;
using System.Security.Cryptography;

namespace ProfileManagement
{
    /// <summary>
    /// The FLDSItemInfoVersion2 structure contains the required fields for any item (file or folder) to be displayed
    /// in the specified item format for the FLDSDataStorage stucture
    /// </summary>

    [Serializable]
    public class FLDSItemInfoVersion2 : ICloneable
    {
        #region Member Variables

        private string m_strItemPath;
        
        #endregion

        #region Constructors
        public FLDSItemInfoVersion2()
        {
            m_strItemPath = "";
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This member variable contains the path of the file or folder
        /// </summary>
        public string ItemPath
        {
            get
            {
                return m_strItemPath;
            }
            set
            {
                m_strItemPath = value;
            }
        }
        
        #endregion
       
        #region Cloneable Override
        /// <summary>
        /// Path is lower-cased before hashing, so "C:\A" and "c:\a" hash alike; a null path hashes
        /// the same as an empty one.
        /// </summary>
        public override int GetHashCode()
        {
            String strToLowerCaseAndConcat = "";
            if (m_strItemPath != null)
            {
                strToLowerCaseAndConcat += m_strItemPath.ToLower();
            }
            
            return strToLowerCaseAndConcat.GetHashCode();
        }
        /// <summary>
        /// Implements ICloneable interface Clone() to create deep copy 
        /// of FLDSItemInfoVersion2 object.
        /// </summary>
        public object Clone()
        {
            FLDSItemInfoVersion2 objItemInfo = new FLDSItemInfoVersion2();
            // A string copy is enough for a deep copy, since strings are immutable.
            objItemInfo.ItemPath = this.ItemPath;
            return objItemInfo;
        }
        #endregion
    }
}
