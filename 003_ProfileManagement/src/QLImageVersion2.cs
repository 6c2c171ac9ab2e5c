/*
 * Holds one serializable image entry: its URI, its raw bytes and an existence flag, each set
 * through a plain property. GetHashCode hashes a lowercased concatenation of these values, and
 * Clone copies each property into a new instance.
 */
using System;

namespace ProfileManagement
{
    [Serializable]
    public class QLImageVersion2
    {
        private String m_strQLImageUri;
        private Byte[] m_byQLImageData;
        private Boolean m_bQLImageIsExist;

        public String QLImageUri
        {
            get
            {
                return m_strQLImageUri;
            }
            set
            {
                m_strQLImageUri = value;
            }
        }

        public Byte[] QLImageData
        {
            get
            {
                return m_byQLImageData;
            }
            set
            {
                m_byQLImageData = value;
            }
        }

        public Boolean IsQLImageExist
        {
            get
            {
                return m_bQLImageIsExist;
            }
            set
            {
                m_bQLImageIsExist = value;
            }
        }

        #region Constructor

        /// <summary>
        /// This constructor initializes the image with default values.
        /// </summary>
        public QLImageVersion2()
        {
            m_strQLImageUri = "";
            m_byQLImageData = null;
            m_bQLImageIsExist = false;
        }

        #endregion
       
        #region GetHashCode
        public override int GetHashCode()
        {
            String strHashString = "";

            if (m_strQLImageUri != null)
            {
                // URIs that differ only in letter case contribute the same text.
                strHashString += m_strQLImageUri.ToLower();
            }
            if (m_byQLImageData != null)
            {
               // An array's ToString gives its type name, not its contents, so any non-null data
               // adds the same text; the hash only tells a null array apart from a present one.
               strHashString += m_byQLImageData.ToString().ToLower();
            }

            strHashString += m_bQLImageIsExist.ToString().ToLower();

            return strHashString.GetHashCode();
        }
        #endregion

        #region Clone
        public object Clone()
        {
            QLImageVersion2 objClone = new QLImageVersion2();
            objClone.QLImageUri = this.QLImageUri;
            // The clone gets the same array reference, so changing bytes in either instance shows
            // in both.
            objClone.QLImageData = this.QLImageData;
            objClone.IsQLImageExist = this.IsQLImageExist;
            return objClone;
        }
        #endregion
    }
}
