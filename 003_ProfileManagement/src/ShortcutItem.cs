/*
 * Holds one shortcut entry as string fields plus a numeric ratio. Each property stores its value
 * unchanged, and ShortcutItemList fills them from XML child elements of the same names.
 */
using System;

namespace ProfileManagement
{
	/// <summary>
	/// This class holds a shortcut item
	/// </summary>
	public class ShortcutItem 
	{
		// Member variables
		private String m_strLoginUri;
		private String m_strUri;
		private String m_strRegionLocked;
		private String m_strKind;
		private String m_strTitle;
		private String m_strThumbnailFileName;
		private String m_strUniqueID;
		private uint m_uiRatio;
		
		
		//Properties
		public String LoginUri 
		{
			get{return m_strLoginUri;}
			set
			{
				m_strLoginUri = value;
			}
		}


		public String Uri 
		{
			get{return m_strUri;}
			set
			{
				m_strUri = value;
			}
		}

		public String RegionLocked
		{
			get{return m_strRegionLocked;}
			set
			{
				m_strRegionLocked = value;
			}
		}


		public String Kind 
		{
			get{return m_strKind;}
			set
			{
				m_strKind = value;
			}
		}


		public String Title 
		{
			get{return m_strTitle;}
			set
			{
				m_strTitle = value;
			}
		}

		public String ThumbnailFileName 
		{
			get{return m_strThumbnailFileName;}
			set
			{
				m_strThumbnailFileName = value;
			}
		}

		public String UniqueID 
		{
			get{return m_strUniqueID;}
			set
			{
				m_strUniqueID = value;
			}
		}

		/// <summary>
		/// Ratio is unsigned, and the XML loader casts a parsed Int32 into it, so the text "-1"
		/// arrives as 4294967295.
		/// </summary>
		public uint Ratio
		{
			get{return m_uiRatio;}
			set
			{
				m_uiRatio = value;
			}
		}


		public ShortcutItem()
		{
			// Strings start empty rather than null and Ratio starts at 1, so an item read from XML
			// that lacks an element keeps these values.
			m_strLoginUri = "";
			m_strUri = "";
			m_strRegionLocked = "";
			m_strKind = "";
			m_strTitle = "";
			m_strThumbnailFileName = "";
			m_strUniqueID = "";
			m_uiRatio = 1;
		}
	
		
	}
}
