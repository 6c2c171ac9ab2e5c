using System;
using System.Xml.Serialization;

namespace ProfileManagement
{
	/// <summary>
	/// The FLDS ItemInfo Clas is used to represent a Favorite Application Item
	/// </summary>
	[Serializable]
	public class FLDSItemInfoVersion3:System.ICloneable
	{
		private string m_strItemPath;

		/// <summary>
		/// Gets or sets the ItemPath associated with the FLDSItemInfoVersion3 object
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

		/// <summary>
		/// The constructor
		/// </summary>
		public FLDSItemInfoVersion3()
		{
			m_strItemPath = "";
		}

		/// <summary>
		/// Gets the hascode of the FLDSItemInfoVersion3
		/// </summary>
		/// <returns>the hashcode for the FLDSItemInfoVersion3 object</returns>
		public override int GetHashCode()
		{
			string strHashKey = "";

			// A null path hashes the same as an empty one.
			if(m_strItemPath != null)
			{
				strHashKey += m_strItemPath.ToLower();
			}

			return (strHashKey.GetHashCode());
		}
		/// <summary>
		/// Clones the FLDSItemInfoVersion3 object
		/// </summary>
		public object Clone()
		{
			FLDSItemInfoVersion3 objItem = new FLDSItemInfoVersion3();
			objItem.ItemPath = ItemPath;

			return objItem;
		}
	}
}
