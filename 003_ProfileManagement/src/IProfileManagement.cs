/*
 * Declares profile file operations that take a password and file name: import with flags,
 * returning the effective flags; export; and SyncID lookup. It also declares a parameterless
 * upgrade that returns a bool.
 */
using System;
using BioLayerAdapter;

namespace ProfileManagement
{
	public interface IProfileManagement
	{
        UserProfileStatus ImportUserProfile( String strpassword, String strfilename, int iflags, out int ieffectiveflags  );
        UserProfileStatus ExportUserProfile( String strpassword, String strfilename  );
        UserProfileStatus GetSyncIDFromUserProfile( String strpassword, String strfilename, out SyncID objSyncID );
		bool UpgradeUserProfile();
	}
}
