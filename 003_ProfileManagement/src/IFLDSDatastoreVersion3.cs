using System;

namespace ProfileManagement
{
	/// <summary>
	/// Summary description for IFLDSDatastoreVersion3.
	/// </summary>
	public interface IFLDSDatastoreVersion3
	{
		int ImportProfile(FLDSUserVersion3 objUser);
		/// <summary>
		/// Export selects by user and domain name, while import takes the whole user.
		/// </summary>
		int ExportProfile(String strUserName,String strDomainName, out FLDSUserVersion3 objUser_out);
	}
}
