/*
 * Declares version 3 shortcut imports, overloaded for version 3 and version 2 user objects, and an
 * export by user name and domain.
 */
using System;

namespace ProfileManagement
{
	public interface IShortcutDatastoreVersion3
	{
		int ImportProfile(SDSUserVersion3 objUser);
		int ImportProfile(QLDSUserVersion2 objUser);
		int ExportProfile(String strUserName, String strDomainName,out SDSUserVersion3 objUser_out);
	}
}
