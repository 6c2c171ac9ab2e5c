/*
 * Declares version 2 shortcut datastore reads for QLIcon users, QLDS users and all QL images, plus
 * two ProfileUpgrade overloads that turn either user kind into a version 3 SDS user.
 */
using System;

namespace ProfileManagement
{
	public interface IShortcutDatastoreVersion2
	{
		int GetQLIconUser(String strUser, String strDomain, eQLIconDataBaseTypeVersion2 QLIconDBType, out QLIconUserVersion2 objUser_out);
		int GetQLDSUser(String strUser, String strDomain, out QLDSUserVersion2 objUser_out);
		int GetAllQLImagesInfo(out QLImageCollectionVersion2 objCollection_out);
		int ProfileUpgrade(QLIconUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3);
		int ProfileUpgrade(QLDSUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3);
	}
}
