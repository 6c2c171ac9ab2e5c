using System;

namespace ProfileManagement
{
	/// <summary>
	/// IEnrollmentDatastore is the interface through which the routines exposed by Enrollment
	/// Datastore are routed (Version 2.0)
	/// </summary>
	public interface IEnrollmentDatastoreVersion2
	{
		int GetUser(String strUser, String strDomain, out EDSUserVersion2 objUser_out);
		/// <summary>
		/// CEnrollmentDatastoreVersion2 implements this by forwarding to the version 2 persistence
		/// manager.
		/// </summary>
		int ProfileUpgrade(EDSUserVersion2 ProfileV2, out EDSUserVersion3 ProfileV3);
	}
}
