using System;

namespace ProfileManagement
{
	/// <summary>
	/// Interface exposing the routines supported
	/// by Website LogOn Datastore (Version 2.9)
	/// </summary>
	public interface IWebsiteLogOnDatastoreVersion2
	{
		int GetUser(String strUser, String strDomain, out WDSUserVersion2 objUser_out);
		/// <summary>
		/// Returns an int status, with the upgraded version 3 user in the out argument.
		/// </summary>
		int ProfileUpgrade(WDSUserVersion2 ProfileV2, out WDSUserVersion3 ProfileV3);
	}
}
