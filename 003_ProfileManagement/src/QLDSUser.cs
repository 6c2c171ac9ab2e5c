using System;
using System.Collections;
using System.Xml.Serialization;

namespace ProfileManagement
{
	/// <summary>
	/// This class is used to transport QL data between QLDS and SPM Service
	/// </summary>
	[Serializable]
	public class QLDataVersion2:QLIconVersion2
	{
		eFingerTypeVersion2 m_objQLDataFingerType;
		eQLIconDataBaseTypeVersion2 m_objQLDataBaseType;
		public eFingerTypeVersion2 QLDataFingerType
		{
			get
			{
				return m_objQLDataFingerType;
			}
			set
			{
				m_objQLDataFingerType = value;
			}
		}

		public eQLIconDataBaseTypeVersion2 QLDataBaseType
		{
			get
			{
				return m_objQLDataBaseType;
			}
			set
			{
				m_objQLDataBaseType = value;
			}
		}

		public QLDataVersion2()
		{
			m_objQLDataFingerType = eFingerTypeVersion2.FINGER_ALL_FINGERS;
			m_objQLDataBaseType = eQLIconDataBaseTypeVersion2.QLIcon_DataBase_None;
		}
		public override int GetHashCode()
		{
			string strHashKey = "";

			// The base hash is turned into a string and combined with the finger and database
			// types, so any change to one of them changes the hash.
			strHashKey += base.GetHashCode().ToString().ToLower();
			strHashKey += m_objQLDataFingerType.ToString().ToLower();
			strHashKey += m_objQLDataBaseType.ToString().ToLower();
			return (strHashKey.GetHashCode());
		}
		/// <summary>
		/// Does not implement ICloneable itself. It is a copy of the fields that
		/// QLDSUserVersion2.Clone calls directly.
		/// </summary>
		public object Clone()
		{
			QLDataVersion2 objQLData = new QLDataVersion2();

			objQLData.QLIconType		= this.QLIconType;
			objQLData.QLIconUri			= this.QLIconUri;
			objQLData.QLIconTip			= this.QLIconTip;
			objQLData.QLIconLaunchPath	= this.QLIconLaunchPath;
			objQLData.QLIconIsNeedSSO	= this.QLIconIsNeedSSO;
			objQLData.QLDataFingerType  = this.QLDataFingerType;
			objQLData.QLDataBaseType	= this.QLDataBaseType;
			return objQLData;
		}
	}

	/// <summary>
	/// This class is used to Maintain all of QLData. 
	/// </summary>
	[Serializable]
	public class QLDSUserVersion2:System.ICloneable
	{
		private uint m_uiMajorVersion;
		private uint m_uiMinorVersion;
		private string m_strSID;
		private string m_strUserName;
		private string m_strDomainName;

		private ArrayList m_lstQLDatas;
		private CustomDataVersion2 m_objCustomData;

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
				m_strUserName = value;;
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

		public int QLDatasCount
		{
			get
			{
				return m_lstQLDatas.Count;
			}
		}

		public CustomDataVersion2 CustomBuffer
		{
			get
			{
				return m_objCustomData;
			}
			set
			{
				m_objCustomData = value;
			}
		}

		/// <summary>
		/// Ctor
		/// </summary>
		public QLDSUserVersion2()
		{
			// The defaults mark a new object as data version 2.4.
			m_uiMajorVersion = 2;
			m_uiMinorVersion = 4;
			m_strSID = "";
			m_strUserName = "";
			m_strDomainName = "";
			m_lstQLDatas = new ArrayList();
			m_objCustomData = new CustomDataVersion2();
		}
		public override int GetHashCode()
		{
			string strHashKey = "";

			strHashKey += m_uiMajorVersion.ToString().ToLower();
			strHashKey += m_uiMinorVersion.ToString().ToLower();
			if(m_strSID != null)
			{
				strHashKey += m_strSID.ToLower();
			}
			if(m_strUserName != null)
			{
				strHashKey += m_strUserName.ToLower();
			}
			if(m_strDomainName != null)
			{
				strHashKey += m_strDomainName.ToLower();
			}
			// The hash depends on the order of the QL entries, so the same entries in another
			// order hash differently.
			foreach(QLDataVersion2 objQLData in m_lstQLDatas)
			{
				strHashKey += objQLData.GetHashCode().ToString().ToLower();
			}
			strHashKey += m_objCustomData.GetHashCode().ToString().ToLower();

			return (strHashKey.GetHashCode());
		}
		public object Clone()
		{
			QLDSUserVersion2 objQLDatas = new QLDSUserVersion2();

			objQLDatas.MajorVersion	= this.MajorVersion;
			objQLDatas.MinorVersion	= this.MinorVersion;
			objQLDatas.SID			= this.SID;
			objQLDatas.Name			= this.Name;
			objQLDatas.Domain		= this.Domain;

			foreach(QLDataVersion2 objQLData in m_lstQLDatas)
			{
				objQLDatas.m_lstQLDatas.Add(objQLData.Clone());
			}
			// The entries are cloned, but the custom buffer is shared by reference with the
			// original.
			objQLDatas.CustomBuffer	= this.CustomBuffer;
			return objQLDatas;
		}

		/// <summary>
		/// Get a QLData object by QLDataUri pass a string.
		/// </summary>
		/// <param name="strQLDataUri">The specified QLData Uri.</param>
		/// <param name="objQLData_out">The specified QLData object.</param>
		/// <returns>It returns intResult(0 or 1) to  indicate that if  the method can return a valid bool 
		/// value correctly(intResult =1) or not(intResult =0).
		/// </returns>
		public int GetQLData(string strQLDataUri, out QLDataVersion2 objQLData_out)
		{
			int intResult = 0;

			objQLData_out = null;
			// Null or empty URIs never match. The match ignores case and returns only the first
			// entry found.
			if (strQLDataUri != null && strQLDataUri != "")
			{
				foreach(QLDataVersion2 objQLData in m_lstQLDatas)
				{
					if (objQLData.QLIconUri.ToLower() == strQLDataUri.ToLower())
					{
						objQLData_out = objQLData;
						intResult = 1;
						break;
					}
				}
			}
			return intResult;
		}

		/// <summary>
		/// Delete a QLData by QLDataUri pass a string.
		/// </summary>
		/// <param name="strQLDataUri">The specified QLData Uri.</param>
		/// <returns>It returns intResult(0 or 1) to  indicate that if the method can return a valid bool 
		/// value correctly(intResult =1) or not(intResult =0).
		/// </returns>
		public int DeleteQLData(string strQLDataUri)
		{
			int intResult = 0;
			if (strQLDataUri != null && strQLDataUri != "")
			{
				foreach(QLDataVersion2 objQLData in m_lstQLDatas)
				{
					// The loop breaks straight after Remove, so only the first matching entry is
					// deleted and the enumerator never sees the changed list.
					if (objQLData.QLIconUri.ToLower() == strQLDataUri.ToLower())
					{
						m_lstQLDatas.Remove(objQLData);
						intResult = 1;
						break;
					}
				}
			}
			return intResult;
		}

		/// <summary>
		/// Add a QLData by object.
		/// </summary>
		/// <param name="objQLData">The QLData obeject.</param>
		/// <returns>It returns intResult(0 or 1) to  indicate that if the method can return a valid bool 
		/// value correctly(intResult =1) or not(intResult =0).
		/// </returns>
		public int AddQLData(QLDataVersion2 objQLData)
		{
			int intResult = 0;
			// Entries with no URI are refused, because GetQLData and DeleteQLData look entries up
			// by URI. Duplicate URIs are still accepted.
			if (IsValidQLData(objQLData) == 1)
			{
				m_lstQLDatas.Add(objQLData);
				intResult = 1;
			}
			return intResult;
		}

		/// <summary>
		/// Get all QLDatas object.
		/// </summary>
		/// <param name="lstQLDatas_out">The QLData Object</param>
		/// <returns>It returns intResult (0 or 1) to indicate that if the method can return a valid bool 
		/// value correctly(intResult =1) or not(intResult = 0).
		/// </returns>
		public int GetAllQLDatas(out ArrayList lstQLDatas_out)
		{
			// A new list of the same entry objects. An empty store returns an empty list, with 0.
			lstQLDatas_out = new ArrayList();
			int intResult = 0;
			if (m_lstQLDatas.Count > 0)
			{
				foreach(QLDataVersion2 objQLData in m_lstQLDatas)
				{
					lstQLDatas_out.Add(objQLData);
				}
				intResult = 1;
			}

			return intResult;
		}

		/// <summary>
		/// Check if the Input of QLData  is valid.
		/// </summary>
		/// <param name="objQLData">The QLData object.</param>
		/// <returns>It returns intResult(0 or 1) to  indicate that if the method can return a valid bool 
		/// value correctly(intResult =1) or not(intResult = 0).
		/// </returns>
		private int IsValidQLData(QLDataVersion2 objQLData)
		{
			int intResult = 0;
			if (objQLData != null &&
				objQLData.QLIconUri != null &&
				objQLData.QLIconUri != "")
			{
				intResult = 1;
			}
			return intResult;
		}
	}
}
