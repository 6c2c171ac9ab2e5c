/*
 * Serializable data classes for stored user profiles. They cover account and profile details with
 * int flags, a user with a list of website entries, a free-form string buffer, backup fingerprint
 * bytes, an empty template class, and a versioned collection that holds profiles in an untyped
 * ArrayList. The constructors stamp version numbers, 3.4 for the two user classes and 3.6 for the
 * collection, and set strings to empty or null. Each GetHashCode override joins lowercased field
 * text into one string and hashes it, so letter case does not change the result. Clone copies
 * fields into a fresh instance; byte arrays stay shared, while WDSUserVersion3 clones each
 * website.
 */
using System;
using System.Collections;

namespace ProfileManagement
{
	#region EDS Version
	/// <summary>
	/// Holds one user's identity, profile text, int flags, avatar bytes and sync account settings,
	/// and implements ICloneable with a field-by-field copy.
	/// </summary>
	[Serializable()]
	public class EDSUserVersion3 : ICloneable
	{
		private UInt32 m_uiMajorVersion;
		private UInt32 m_uiMinorVersion;

		private string m_strSID;
		private string m_strUserName;
		private string m_strDomainName;
		private string m_strPassword;

		/// <summary>
		/// The constructor sets the int flags below to 0. They are stored as ints rather than
		/// bools, so any int value passes through the properties unchanged.
		/// </summary>
		private int m_intIsFusEnabled;
		private int m_intIsQLEnabled;
		private int m_intIsNavEnabled;
		private int m_intIsTTLEnabled;
		private int m_intIsLaunchSiteEnabled;
		private int m_intIsLEDEnabled;
		private int m_intIsWLOEnabled;
		private int m_intIsAlwaysRememberPWDEnabled;

		private string m_strNickname;
		private string m_strFullName;
		private string m_strLocation;
		private string m_strEmail;
		private string m_strWebsite;
		private string m_strPhoneMobile;
		private string m_strCountry;
		private string m_strZIP;
		private string m_strSkypeID;

		/// <summary>
		/// The flag is kept apart from AvatarImageData; nothing in this class ties it to whether
		/// the array is null.
		/// </summary>
		private bool m_bAvatarImageIsExist;
		private byte[] m_byAvatarImageData;

		private string m_strSyncIDAccount;
		private string m_strSyncIDPassword;
		private int m_iSyncIDIsSecured;
		private int m_iSyncIDIsLogoned;
		private int m_iSyncIDIsActive;

		public UInt32 MajorVersion
		{
			get{ return m_uiMajorVersion; }
			set{ m_uiMajorVersion = value; }
		}

		public UInt32 MinorVersion
		{
			get{ return m_uiMinorVersion; }
			set{ m_uiMinorVersion = value; }
		}

		public string SID
		{
			get{ return m_strSID; }
			set{ m_strSID = value; }
		}

		public string Name
		{
			get{ return m_strUserName; }
			set{ m_strUserName = value; }
		}

		public string Domain
		{
			get{ return m_strDomainName; }
			set{ m_strDomainName = value; }
		}

		public string Password
		{
			get{ return m_strPassword; }
			set{ m_strPassword = value; }
		}

		public int IsFusEnabled
		{
			get{ return m_intIsFusEnabled; }
			set{ m_intIsFusEnabled = value; }
		}

		public int IsQLEnabled
		{
			get{ return m_intIsQLEnabled; }
			set{ m_intIsQLEnabled = value; }
		}

		public int IsNavEnabled
		{
			get{ return m_intIsNavEnabled; }
			set{ m_intIsNavEnabled = value; }
		}

		public int IsTTLEnabled
		{
			get{ return m_intIsTTLEnabled; }
			set{ m_intIsTTLEnabled = value; }
		}

		public int IsLaunchSiteEnabled
		{
			get{ return m_intIsLaunchSiteEnabled; }
			set{ m_intIsLaunchSiteEnabled = value; }
		}

		public int IsLEDEnabled
		{
			get{ return m_intIsLEDEnabled; }
			set{ m_intIsLEDEnabled = value; }
		}

		public int IsWLOEnabled
		{
			get{ return m_intIsWLOEnabled; }
			set{ m_intIsWLOEnabled = value; }
		}

		public int IsAlwaysRememberPWDEnabled
		{
			get{ return m_intIsAlwaysRememberPWDEnabled; }
			set{ m_intIsAlwaysRememberPWDEnabled = value; }
		}

		public string Nickname
		{
			get{ return m_strNickname; }
			set{ m_strNickname = value; }
		}

		public string FullName
		{
			get{ return m_strFullName; }
			set{ m_strFullName = value; }
		}

		public string Location
		{
			get{ return m_strLocation; }
			set{ m_strLocation = value; }
		}

		public string Email
		{
			get{ return m_strEmail; }
			set{ m_strEmail = value; }
		}

		public string Website
		{
			get{ return m_strWebsite; }
			set{ m_strWebsite = value; }
		}

		public string PhoneMobile
		{
			get{ return m_strPhoneMobile; }
			set{ m_strPhoneMobile = value; }
		}

		public string Country
		{
			get{ return m_strCountry; }
			set{ m_strCountry = value; }
		}

		public string ZIP
		{
			get{ return m_strZIP; }
			set{ m_strZIP = value; }
		}

		public string SkypeID
		{
			get{ return m_strSkypeID; }
			set{ m_strSkypeID = value; }
		}

		public bool IsAvatarImageExist
		{
			get{ return m_bAvatarImageIsExist; }
			set{ m_bAvatarImageIsExist = value; }
		}

		public byte[] AvatarImageData
		{
			get{ return m_byAvatarImageData; }
			set{ m_byAvatarImageData = value; }
		}

		public string SyncIDAccount
		{
			get{ return m_strSyncIDAccount; }
			set{ m_strSyncIDAccount = value; }
		}

		public string SyncIDPassword
		{
			get{ return m_strSyncIDPassword; }
			set{ m_strSyncIDPassword = value; }
		}

		public int SyncIDIsSecured
		{
			get{ return m_iSyncIDIsSecured; }
			set{ m_iSyncIDIsSecured = value; }
		}

		public int SyncIDIsLogoned
		{
			get{ return m_iSyncIDIsLogoned; }
			set{ m_iSyncIDIsLogoned = value; }
		}

		public int SyncIDIsActive
		{
			get{ return m_iSyncIDIsActive; }
			set{ m_iSyncIDIsActive = value; }
		}

		#region public methods
		/// <summary>
		/// Every new instance is stamped with version 3.4, and Clone then overwrites that with the
		/// source's version. All strings start empty except Country and ZIP, which stay null.
		/// </summary>
		public EDSUserVersion3()
		{
			m_uiMajorVersion = 3;
			m_uiMinorVersion = 4;

			m_strSID = "";
			m_strUserName = "";
			m_strDomainName = "";
			m_strPassword = "";

			m_intIsFusEnabled = 0;
			m_intIsQLEnabled = 0;
			m_intIsNavEnabled = 0;
			m_intIsTTLEnabled = 0;
			m_intIsLaunchSiteEnabled = 0;
			m_intIsLEDEnabled = 0;
			m_intIsWLOEnabled = 0;
			m_intIsAlwaysRememberPWDEnabled = 0;

			m_strNickname = "";
			m_strFullName = "";
			m_strLocation = "";
			m_strEmail = "";
			m_strWebsite = "";
			m_strPhoneMobile = "";
			m_strSkypeID = "";

			m_bAvatarImageIsExist = false;
			m_byAvatarImageData = null;

			m_strSyncIDAccount = "";
			m_strSyncIDPassword = "";
			m_iSyncIDIsSecured = 0;
			m_iSyncIDIsLogoned = 0;
			m_iSyncIDIsActive = 0;
		}

		/// <summary>
		/// Builds one string from every field in declaration order, lowercased, and hashes it. Null
		/// strings are skipped, so a null field and an empty one give the same hash. Numbers appear
		/// as text, so a new instance starts with "34" before the SID. The avatar adds the array
		/// object's own hash, not its bytes: two instances sharing one array agree, but equal bytes
		/// held in separate arrays differ.
		/// </summary>
		public override int GetHashCode()
		{
			string strTemp = "";

			strTemp += m_uiMajorVersion.ToString().ToLower();
			strTemp += m_uiMinorVersion.ToString().ToLower();
			if (m_strSID != null) strTemp += m_strSID.ToLower();
			if (m_strUserName != null) strTemp += m_strUserName.ToLower();
			if (m_strDomainName != null) strTemp += m_strDomainName.ToLower();
			if (m_strPassword != null) strTemp += m_strPassword.ToLower();
			strTemp += m_intIsFusEnabled.ToString().ToLower();
			strTemp += m_intIsQLEnabled.ToString().ToLower();
			strTemp += m_intIsNavEnabled.ToString().ToLower();
			strTemp += m_intIsTTLEnabled.ToString().ToLower();
			strTemp += m_intIsLaunchSiteEnabled.ToString().ToLower();
			strTemp += m_intIsLEDEnabled.ToString().ToLower();
			strTemp += m_intIsWLOEnabled.ToString().ToLower();
			strTemp += m_intIsAlwaysRememberPWDEnabled.ToString().ToLower();
			if (m_strNickname != null) strTemp += m_strNickname.ToLower();
			if (m_strFullName != null) strTemp += m_strFullName.ToLower();
			if (m_strLocation != null) strTemp += m_strLocation.ToLower();
			if (m_strEmail != null) strTemp += m_strEmail.ToLower();
			if (m_strWebsite != null) strTemp += m_strWebsite.ToLower();
			if (m_strPhoneMobile != null) strTemp += m_strPhoneMobile.ToLower();
			if (m_strCountry != null) strTemp += m_strCountry.ToLower();
			if (m_strZIP != null) strTemp += m_strZIP.ToLower();
			if (m_strSkypeID != null) strTemp += m_strSkypeID.ToLower();
			strTemp += m_bAvatarImageIsExist.ToString().ToLower();
			if (m_byAvatarImageData != null) strTemp += m_byAvatarImageData.GetHashCode().ToString().ToLower();
			if (m_strSyncIDAccount != null) strTemp += m_strSyncIDAccount.ToLower();
			if (m_strSyncIDPassword != null) strTemp += m_strSyncIDPassword.ToLower();
			strTemp += m_iSyncIDIsSecured.ToString().ToLower();
			strTemp += m_iSyncIDIsLogoned.ToString().ToLower();
			strTemp += m_iSyncIDIsActive.ToString().ToLower();

			return strTemp.GetHashCode();
		}

		/// <summary>
		/// Copies through the public properties, so strings and AvatarImageData keep the same
		/// references as in the source; changing a byte in one instance's array shows in the other.
		/// </summary>
		public object Clone()
		{
			EDSUserVersion3 objEDSUser;
			objEDSUser = new EDSUserVersion3();
			objEDSUser.MajorVersion = this.MajorVersion;
			objEDSUser.MinorVersion = this.MinorVersion;
			objEDSUser.SID = this.SID;
			objEDSUser.Name = this.Name;
			objEDSUser.Domain = this.Domain;
			objEDSUser.Password = this.Password;
			objEDSUser.IsFusEnabled = this.IsFusEnabled;
			objEDSUser.IsQLEnabled = this.IsQLEnabled;
			objEDSUser.IsNavEnabled = this.IsNavEnabled;
			objEDSUser.IsTTLEnabled = this.IsTTLEnabled;
			objEDSUser.IsLaunchSiteEnabled = this.IsLaunchSiteEnabled;
			objEDSUser.IsLEDEnabled = this.IsLEDEnabled;
			objEDSUser.IsWLOEnabled = this.IsWLOEnabled;
			objEDSUser.IsAlwaysRememberPWDEnabled = this.IsAlwaysRememberPWDEnabled;
			objEDSUser.Nickname = this.Nickname;
			objEDSUser.FullName = this.FullName;
			objEDSUser.Location = this.Location;
			objEDSUser.Email = this.Email;
			objEDSUser.Website = this.Website;
			objEDSUser.PhoneMobile = this.PhoneMobile;
			objEDSUser.Country = this.Country;
			objEDSUser.ZIP = this.ZIP;
			objEDSUser.SkypeID = this.SkypeID;
			objEDSUser.IsAvatarImageExist = this.IsAvatarImageExist;
			objEDSUser.AvatarImageData = this.AvatarImageData;
			objEDSUser.SyncIDAccount = this.SyncIDAccount;
			objEDSUser.SyncIDPassword = this.SyncIDPassword;
			objEDSUser.SyncIDIsSecured = this.SyncIDIsSecured;
			objEDSUser.SyncIDIsLogoned = this.SyncIDIsLogoned;
			objEDSUser.SyncIDIsActive = this.SyncIDIsActive;

			return (object)objEDSUser;
		}
		#endregion
	}
	#endregion

	#region WDS Version
	/// <summary>
	/// User record with a private list of WDSWebsiteVersion3 entries that is reachable only through
	/// the methods below. These match entries by Domain ignoring case and report success as 1 and
	/// failure as 0.
	/// </summary>
	[Serializable]
	public class WDSUserVersion3 : ICloneable
	{
		private UInt32 m_uiMajorVersion;
		private UInt32 m_uiMinorVersion;

		private string m_strSID;
		private string m_strUserName;
		private string m_strDomainName;
		private ArrayList m_lstWebsites;

		public UInt32 MajorVersion
		{
			get{ return m_uiMajorVersion; }
			set{ m_uiMajorVersion = value; }
		}

		public UInt32 MinorVersion
		{
			get{ return m_uiMinorVersion; }
			set{ m_uiMinorVersion = value; }
		}

		public string SID
		{
			get{ return m_strSID; }
			set{ m_strSID = value; }
		}

		public string Name
		{
			get{ return m_strUserName; }
			set{ m_strUserName = value; }
		}

		public string Domain
		{
			get{ return m_strDomainName; }
			set{ m_strDomainName = value; }
		}

		/// <summary>
		/// The constructor always creates the list, so a new instance reports 0 here.
		/// </summary>
		public int WebsitesCount
		{
			get {return m_lstWebsites.Count;}
		}

		#region public methods
		public WDSUserVersion3()
		{
			m_uiMajorVersion = 3;
			m_uiMinorVersion = 4;

			m_strSID = "";
			m_strUserName = "";
			m_strDomainName = "";
			m_lstWebsites = new ArrayList();
		}

		/// <summary>
		/// Adds each website's own hash in list order, so the same websites in a different order
		/// generally give a different hash.
		/// </summary>
		public override int GetHashCode()
		{
			int iHashCode = 0;
			string strTemp = "";

			strTemp += m_uiMajorVersion.ToString().ToLower();
			strTemp += m_uiMinorVersion.ToString().ToLower();
			if (m_strSID != null) strTemp += m_strSID.ToLower();
			if (m_strUserName != null) strTemp += m_strUserName.ToLower();
			if (m_strDomainName != null) strTemp += m_strDomainName.ToLower();

			foreach (WDSWebsiteVersion3 objWebsite in m_lstWebsites)
			{
				strTemp += objWebsite.GetHashCode().ToString().ToLower();
			}

			iHashCode = strTemp.GetHashCode();
			return iHashCode;
		}

		/// <summary>
		/// Unlike EDSUserVersion3, copies the website list deeply: each entry's Clone result goes
		/// into the new instance's private list, which this method can reach because both objects
		/// share the class.
		/// </summary>
		public object Clone()
		{
			WDSUserVersion3 objWDSUser = new WDSUserVersion3();
			objWDSUser.MajorVersion = this.MajorVersion;
			objWDSUser.MinorVersion = this.MinorVersion;
			objWDSUser.SID = this.SID;
			objWDSUser.Name = this.Name;
			objWDSUser.Domain = this.Domain;

			foreach (WDSWebsiteVersion3 objWebsite in m_lstWebsites)
			{
				objWDSUser.m_lstWebsites.Add(objWebsite.Clone());
			}

			return (object)objWDSUser;
		}

		/// <summary>
		/// Returns 1 and the first entry whose Domain matches strDomain ignoring case. A null or
		/// empty strDomain, or no match, returns 0 with objWebsite_out null. The entry returned is
		/// the stored object, so changes to it show in the list.
		/// </summary>
		public int GetWebsite(string strDomain, out WDSWebsiteVersion3 objWebsite_out)
		{
			int iReturn = 0;
			objWebsite_out = null;

			if ((strDomain != null) && (strDomain != ""))
			{
				foreach (WDSWebsiteVersion3 objWebsite in m_lstWebsites)
				{
					if (objWebsite.Domain.ToLower() == strDomain.ToLower())
					{
						objWebsite_out = objWebsite;
						iReturn = 1;
						break;
					}
				}
			}

			return iReturn;
		}

		/// <summary>
		/// Removes only the first matching entry. The break right after Remove is needed because an
		/// ArrayList enumerator throws on its next step once the list has changed.
		/// </summary>
		public int DeleteWebsite(string strDomain)
		{
			int iReturn = 0;

			if ((strDomain != null) && (strDomain != ""))
			{
				foreach (WDSWebsiteVersion3 objWebsite in m_lstWebsites)
				{
					if (objWebsite.Domain.ToLower() == strDomain.ToLower())
					{
						m_lstWebsites.Remove((object)objWebsite);
						iReturn = 1;
						break;
					}
				}
			}

			return iReturn;
		}

		/// <summary>
		/// Adds the object itself, not a copy, once IsValidWebsite accepts it. It does not check
		/// for an existing entry with the same Domain, so duplicates can be added, and GetWebsite
		/// then finds the earlier one.
		/// </summary>
		public int AddWebsite(WDSWebsiteVersion3 objWebsite)
		{
			int iReturn = 0;

			if (IsValidWebsite(objWebsite) == 1)
			{
				m_lstWebsites.Add(objWebsite);
				iReturn = 1;
			}

			return iReturn;
		}

		/// <summary>
		/// Copies the entry references into a new ArrayList, so the caller can add or remove
		/// entries without touching this user's list, while the entries themselves stay shared. An
		/// empty list returns 0 with an empty, non-null list.
		/// </summary>
		public int GetAllWebsites(out ArrayList lstWebsite_out)
		{
			lstWebsite_out = new ArrayList();
			int iReturn = 0;

			if (m_lstWebsites.Count > 0)
			{
				foreach (WDSWebsiteVersion3 objWebsite in m_lstWebsites)
				{
					lstWebsite_out.Add(objWebsite);
				}
				iReturn = 1;
			}

			return iReturn;
		}
		#endregion
		#region private methods
		/// <summary>
		/// Accepts a website only when it is non-null and its Domain is neither null nor empty,
		/// which is the key the lookup methods match on.
		/// </summary>
		private int IsValidWebsite(WDSWebsiteVersion3 objWDSWebsite)
		{
			int iReturn = 0;

			if ((objWDSWebsite != null) && (objWDSWebsite.Domain != null) && (objWDSWebsite.Domain != ""))
			{
				iReturn = 1;
			}

			return iReturn;
		}
		#endregion
	}
	#endregion

	#region Custom Data Version
	/// <summary>
	/// Wraps a single string in Buffer, which starts empty. GetHashCode lowercases it first, so
	/// "ABC" and "abc" hash the same.
	/// </summary>
	[Serializable()]
	public class CustomDataVersion2
	{
		private string m_strData;

		public string Buffer
		{
			get
			{
				return m_strData;
			}
			set
			{
				m_strData = value;
			}
		}

		#region public methods
		public CustomDataVersion2()
		{
			m_strData = "";
		}

		public override int GetHashCode()
		{
			return m_strData.ToLower().GetHashCode();
		}

		public object Clone()
		{
			CustomDataVersion2 objCustomData = new CustomDataVersion2();
			objCustomData.Buffer = this.Buffer;
			return (object)objCustomData;
		}
		#endregion
	}
	#endregion
	#region Backup Fingerprint Data
	/// <summary>
	/// Carries a byte array, a size and user and domain names, all starting at zero or null.
	/// FileSize is set apart from Data and is not derived from its length.
	/// </summary>
	[Serializable()]
	public class BackupFingerprintDataVersion2
	{
		private int m_nFileSize;
		private byte[] m_Data;

		private String m_strUserName;
		private String m_strDomainName;

		public int FileSize
		{
			get{ return m_nFileSize; }
			set{ m_nFileSize = value; }
		}

		public byte[] Data
		{
			get{ return m_Data; }
			set{ m_Data = value; }
		}

		public String UserName
		{
			get{ return m_strUserName; }
			set{ m_strUserName = value; }
		}

		public String DomainName
		{
			get{ return m_strDomainName; }
			set{ m_strDomainName = value; }
		}

		#region public methods
		public BackupFingerprintDataVersion2()
		{
			m_nFileSize = 0;
			m_Data = null;
			m_strUserName = null;
			m_strDomainName = null;
		}

		public override int GetHashCode()
		{
			string strTemp = "";

			strTemp += m_nFileSize.ToString().ToLower();
			// Data.ToString() gives the array's type name, not its contents, so this part of the
			// hash shows only whether Data is set.
			if (m_Data != null) strTemp += m_Data.ToString().ToLower();
			if (m_strUserName != null) strTemp += m_strUserName.ToLower();
			if (m_strDomainName != null) strTemp += m_strDomainName.ToLower();

			return strTemp.GetHashCode();
		}

		/// <summary>
		/// Copies the Data reference, so the clone and the source share one byte array.
		/// </summary>
		public object Clone()
		{
			BackupFingerprintDataVersion2 objBackupFinger = new BackupFingerprintDataVersion2();
			objBackupFinger.FileSize = this.FileSize;
			objBackupFinger.Data = this.Data;
			objBackupFinger.UserName = this.UserName;
			objBackupFinger.DomainName = this.DomainName;
			return (object)objBackupFinger;
		}
		#endregion
	}
	#endregion	
	#region Finger Template Version
	/// <summary>
	/// Has no fields or members beyond an empty constructor, so a serialized instance carries no
	/// data.
	/// </summary>
	[Serializable()]
	public class FingerTemplateVersion2
	{
		#region public methods
		public FingerTemplateVersion2()
		{
		}
		#endregion
	}
	#endregion

	#region Profile Collection Version
	/// <summary>
	/// Top-level container holding format version 3.6, several int settings, a password string and
	/// an ArrayList of profiles. The UserProfiles setter replaces the list wholesale, so the list
	/// can hold any object type or be set to null.
	/// </summary>
	[Serializable]
	public class UserProfileCollection
	{
		private UInt32 m_uiMajorVersion;
		private UInt32 m_uiMinorVersion;

		private int m_iRuntimeType;
		private int m_iBioSDKID;
		private int m_iInternal;
		private int m_iCustomID;
		private int m_iProductCode;

		private String m_strPassword;

		private ArrayList m_lstUserProfiles;

		public UInt32 MajorVersion
		{
			get{ return m_uiMajorVersion; }
			set{ m_uiMajorVersion = value; }
		}

		public UInt32 MinorVersion
		{
			get{ return m_uiMinorVersion; }
			set{ m_uiMinorVersion = value; }
		}

		public int RuntimeType
		{
			get {	return m_iRuntimeType;	}
			set {	m_iRuntimeType = value; }
		}
		public int BioSDKID
		{
			get {	return m_iBioSDKID;	}
			set {	m_iBioSDKID = value; }
		}
		public int Interanl
		{
			get {	return m_iInternal;	}
			set {	m_iInternal = value; }
		}
		public int CustomID
		{
			get {	return m_iCustomID;	}
			set {	m_iCustomID = value; }
		}
		public int ProductCode
		{
			get {	return m_iProductCode;	}
			set {	m_iProductCode = value; }
		}
		public String Password
		{
			get {	return m_strPassword;	}
			set {	m_strPassword = value; }
		}

		public ArrayList UserProfiles
		{
			get {	return m_lstUserProfiles; }
			set {	m_lstUserProfiles = value; }
		}

		// Constructor
		public UserProfileCollection()
		{
			m_uiMajorVersion = 3;
			m_uiMinorVersion = 6;
			m_iRuntimeType = 0;
			m_iBioSDKID = 0;
			m_iInternal = 0;
			m_iCustomID = 0;
			m_iProductCode = 0;
			m_strPassword = "";
			m_lstUserProfiles = new ArrayList();
		}
	}
	#endregion
}
