using System;
using System.Security;
using System.Xml.Serialization;

namespace ProfileManagement
{
	/// <summary>
	/// Summary description for CEnrollmentDatastoreVersion2.
	/// </summary>
	public class CEnrollmentDatastoreVersion2 : IEnrollmentDatastoreVersion2
	{
		private static CEnrollmentDatastoreVersion2 m_objDSInstance;
		
		/// <summary>
		/// Instances come only from GetInstance or from subclasses.
		/// </summary>
		protected CEnrollmentDatastoreVersion2()
		{
		}
		
		public static CEnrollmentDatastoreVersion2 GetInstance()
		{
			// The instance is created lazily on the first call, with no locking around the null
			// check.
			if (m_objDSInstance == null)
				m_objDSInstance = new CEnrollmentDatastoreVersion2();
			
			return m_objDSInstance;
		}
		/// <summary>
		/// Description: This function accesses the current Profile and obtains details regarding a particular user
		/// </summary>
		/// <param name="strUserName">This argument specifies the userName whose Profile infomation has to be obtained</param>
		/// <param name="strDomainName">This argument specifies the domainName of the user</param>
		/// <param name="objUser_export">Upon successful acccess to the user profile, this argument will contain the user object corresponding to the user specified</param>
		public int GetUser(String strUserName, String strDomainName, out EDSUserVersion2 objUser_export)
		{
			// Both methods forward to the version 2 persistence manager singleton and pass its int
			// result and out value through unchanged.
			return CEDSPersistenceManagerVersion2.GetInstance().GetUser(strUserName,strDomainName,out objUser_export);
		}

		public int ProfileUpgrade(EDSUserVersion2 ProfileV2, out EDSUserVersion3 ProfileV3)
		{
			return (CEDSPersistenceManagerVersion2.GetInstance().ProfileUpgrade(ProfileV2,out ProfileV3));
		}
	}
}
