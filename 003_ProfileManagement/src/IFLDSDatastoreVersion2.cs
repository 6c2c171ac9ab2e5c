/*
 * Declares the version 2 FLDS calls to read one user by name and domain and to upgrade that
 * profile to version 3.
 */
using System;

namespace ProfileManagement
{
	public interface IFLDSDatastoreVersion2
	{
		int GetUser(String strUser, String strDomain, out FLDSUserVersion2 objUser_out);
		int ProfileUpgrade(FLDSUserVersion2 ProfileV2, out FLDSUserVersion3 ProfileV3);
	}
}
