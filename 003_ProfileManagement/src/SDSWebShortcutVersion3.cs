using System;
using System.Xml.XPath;
using TSLogAdapter;
using System.Security;
// For Persistence
using System.Security.Cryptography;
using System.Runtime;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

// Defines a shortcut for a webpage.  Used by WDSUserVersion2.
namespace ProfileManagement
{
    /// <summary>
    /// This type is binary-serialized by field name, so renaming or retyping a field affects
    /// reading data stored earlier.
    /// </summary>
    [Serializable()]
    public class SDSWebShortcutVersion3 : ICloneable
    {
        #region "Constructor"
        public SDSWebShortcutVersion3()
        {
            m_strUrl = "";
            m_strFullAddr = "";
            m_strIconRef = "";
            m_strTip = "";
            m_strGuid = "";
            m_intIsShowed = 0;
            m_intIsPreloaded = 0;
            m_intIsLocalize = 0;
            m_uiCategoryType = 0;
            // Ratio starts at 1 and the other numbers at 0. Strings start empty, not null.
            m_uiRatio = 1;
        }
        
        #endregion

        #region "Fields"
        // internal shortcut URL
        private string m_strUrl;
        // Fill up from XML\1033, should have fully qualified string.
        private string m_strFullAddr;
        //Icon reference is used to lookup an image file.  The image file
        //should be stored on flash as a file.
        // The key should be a guid (string holding a guid.)
        private string m_strIconRef;
        private string m_strTip;
        // Used to identify the value in the 
		//WDSUserCollectionVersion2 m_lstUsers
        private string m_strGuid;
        // Used by WDS, EDS access to map to XML file to determine 
		//if WDS should show this or not.
        private int m_intIsShowed;
        // New field 
        private int m_intIsPreloaded;
        // New field
        private int m_intIsLocalize;
        // New field
        private uint m_uiCategoryType;

        private uint m_uiRatio;
        #endregion

        #region "Properties"
        public string Url
        {
            get { return m_strUrl; }
            set { m_strUrl = value; }
        }

        public string FullAddr
        {
            get { return m_strFullAddr; }
            set { m_strFullAddr = value; }
        }

        public string IconRef
        {
            get { return m_strIconRef; }
            set { m_strIconRef = value; }
        }

        public string Tip
        {
            get { return m_strTip; }
            set { m_strTip = value; }
        }

        public string Guid
        {
            get { return m_strGuid; }
            set { m_strGuid = value; }
        }

        public int IsShowed
        {
            get { return m_intIsShowed; }
            set { m_intIsShowed = value; }
        }

		public int IsPreloaded
        {
            get { return m_intIsPreloaded; }
            set { m_intIsPreloaded = value; }
        }

		public int IsLocalize
        {
            get { return m_intIsLocalize; }
            set { m_intIsLocalize = value; }
        }

		public uint CategoryType
        {
            get { return m_uiCategoryType; }
            set { m_uiCategoryType = value; }
        }

        public uint Ratio
        {
            get { return m_uiRatio; }
            set { m_uiRatio = value; }
        }
		#endregion

        /// <summary>
        /// The hash is taken over one concatenated string: lower-cased strings, with null ones
        /// skipped, then the five numbers. For example, Url "A", Tip "b", other strings empty,
        /// numbers 0,0,0,0,1 gives "ab00001". There is no separator, so Url "ab" with Tip "" hashes
        /// the same as Url "a" with Tip "b".
        /// </summary>
        public override int GetHashCode()
        {
            int iHash = 0;
            string strHashableContent = "";

            if (m_strUrl != null)
            {
                strHashableContent += m_strUrl.ToLower();
            }
            
            if (m_strFullAddr != null)
            {
                strHashableContent += m_strFullAddr.ToLower();
            }   
                
            if (m_strIconRef != null)
            {    
                strHashableContent += m_strIconRef.ToLower();
            }   
                
            if (m_strTip != null)
            {
                strHashableContent += m_strTip.ToLower();
            }   
                
            if (m_strGuid != null)
            {    
                strHashableContent += m_strGuid.ToLower();
            }

            strHashableContent += m_intIsShowed.ToString().ToLower();

            strHashableContent += m_intIsPreloaded.ToString().ToLower();

            strHashableContent += m_intIsLocalize.ToString().ToLower();

            strHashableContent += m_uiCategoryType.ToString().ToLower();

            strHashableContent += m_uiRatio.ToString().ToLower();

            // String hash codes are not guaranteed to be stable across processes or runtimes, so
            // this value should not be stored.
            iHash = strHashableContent.GetHashCode();

		    return iHash;
        }
        #region "Clone"
        /// <summary>
        /// Creates a copy of this SDSWebShortcutVersion3.
        /// </summary>
        /// <returns>A SDSWebShortcutVersion3 that is a copy of this SDSWebShortcutVersion3 object.</returns>
        public object Clone()
        {
            // Fields are copied one by one. Because strings are immutable, the copy shares nothing
            // that can change. A new field must be added here and in GetHashCode.
            SDSWebShortcutVersion3 WDSWebShortcutVersion3Clone = new SDSWebShortcutVersion3();

            WDSWebShortcutVersion3Clone.Url = (this.Url);
            WDSWebShortcutVersion3Clone.FullAddr = (this.FullAddr);
            WDSWebShortcutVersion3Clone.IconRef = (this.IconRef);
            WDSWebShortcutVersion3Clone.Tip = (this.Tip);
            WDSWebShortcutVersion3Clone.Guid = (this.Guid);
            WDSWebShortcutVersion3Clone.IsShowed = (this.IsShowed);
            WDSWebShortcutVersion3Clone.IsPreloaded = (this.IsPreloaded);
            WDSWebShortcutVersion3Clone.IsLocalize = (this.IsLocalize);
            WDSWebShortcutVersion3Clone.CategoryType = (this.CategoryType);
            WDSWebShortcutVersion3Clone.Ratio = (this.Ratio);

            return WDSWebShortcutVersion3Clone;
        }
        #endregion

        #region "implementation"
        #endregion
    }
}
