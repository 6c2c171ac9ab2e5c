using System;

namespace ProfileManagement
{
	/// <summary>
	/// Which parts of a user profile ImportUserProfile brings in (its iflags argument). Bit 2 also
	/// makes the web site log-on import append to what is there.
	/// </summary>
	[Flags]
	public enum ImportFlags : int
	{
		ImportUserProfile = 1,
		ImportUserShortCuts = 2
	}
}
