using System;

namespace ProfileManagement
{
	/// <summary>
	/// Interface exposing the routines supported
	/// by Website LogOn Datastore (Version 3.6)
	/// </summary>
	public interface IWebsiteLogOnDatastoreVersion3
	{
		/// <summary>
		/// Unlike the file-lock and shortcut imports, this one takes an overwrite argument.
		/// </summary>
		int ImportProfile(WDSUserVersion3 objUser, int iIsOverWrite);
		int ExportProfile(String strUserName,String strDomainName, out WDSUserVersion3 objUser_out);
	}
}
