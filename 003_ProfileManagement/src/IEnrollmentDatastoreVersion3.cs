/*
 * Declares the version 3 Enrollment Datastore calls to import or export a user profile and read
 * its SyncID.
 */
using System;
using BioLayerAdapter;

namespace ProfileManagement
{
	public interface IEnrollmentDatastoreVersion3
	{
		int ImportProfile(EDSUserVersion3 objUser, int iflags);
		int GetSyncID(EDSUserVersion3 objUser, out SyncID objSyncID);
		int ExportProfile(String strUserName, String strDomainName, out EDSUserVersion3 objUser_out);
	}
}
