using System;

namespace ProfileManagement
{
	/// <summary>
	/// Every member has an explicit value, so reordering members leaves the numbers unchanged.
	/// Changing a value changes what an existing int maps to.
	/// </summary>
	public enum FeaturesVersion2 : int
	{
		FileAndProgramLock = 0,
		WebSiteLogOn = 1,
		TouchControl = 2,
		LED = 3
	}
    
    /// <summary> 
    /// Enumeration exposing the status of User Profile
    /// </summary>
    public enum UserProfileStatus : int
    {
        /// <summary>
        /// This status signifies success end-result from the underlying profile
        /// management DLL
        /// </summary>
        Success = 0,
        /// <summary>
        /// The CRC Check failed for this profile
        /// </summary>
        ImportCRCCheckError = 1,
        /// <summary>
        /// Invalid paswword specified to import profile
        /// </summary>
        ImportPasswordError = 2,
        /// <summary>
        /// Unknown Profile Version is the component trying to import
        /// </summary>
        ImportUnknownProfileVersionError = 3,
        /// <summary>
        /// Missing dependent DLLs are encountered while trying to import profile  
        /// </summary>
        ImportMissReferencedDLLError = 4,
        /// <summary>
        /// Unable to create profile file
        /// </summary>
        ExportCreateFileError = 100,
        /// <summary>
        /// Exceptions while creating the profile
        /// </summary>
        Error = 99999
    }

	/// <summary>
	/// Enumeration specifying the types of version status.
	/// </summary>
	public enum VersionStatusVersion2 : int
	{
		/// <summary>
		/// An unset VersionStatusVersion2 reads as TrialInstalled, because that member is 0.
		/// </summary>
		TrialInstalled = 0,
		BeginTrial = 1,
		StarterDowngraded = 2,
		StarterInstalled = 3,
		Premium = 4
	}

	/// <summary>
	/// Enumeration specifying the types of handles in registry entry
	/// </summary>
	public enum RegistryRootKeys : int
	{
		/// <summary>
		/// These are this code's own indices, not the Win32 HKEY handle values.
		/// </summary>
		HKLM = 0,
		HKCU = 1,
		HKCR = 2
	}

	public enum eQLIconTypeVersion2 : int
	{
		/// <summary>
		/// QLIcon_None is 0, so an unset field of this type means no icon.
		/// </summary>
		QLIcon_None = 0,
		QLIcon_Internal_DataBase = 1,
		QLIcon_External_DataBase = 2,
		QLIcon_External_NoDataBase = 3
	}

	public enum eQLIconDataBaseTypeVersion2 : int
	{
		QLIcon_DataBase_None = 0,
		QLIcon_DataBase_Website = 1,
		QLIcon_DataBase_Application = 2,
		QLIcon_DataBase_CustomOEM = 3,
		QLIcon_DataBase_Action = 4
	}

	/// <summary>
	/// eFingerTypeVersion2
	/// </summary>
	public enum eFingerTypeVersion2 : int
	{
		/// <summary>
		/// The default value 0 means all fingers, not no finger.
		/// </summary>
		FINGER_ALL_FINGERS      = 0,
		FINGER_RIGHT_THUMB      = 1,
		FINGER_RIGHT_INDEX      = 2,
		FINGER_RIGHT_MIDDLE     = 3,
		FINGER_RIGHT_RING       = 4,
		FINGER_RIGHT_PINKIE     = 5,
		FINGER_LEFT_THUMB       = 6,
		FINGER_LEFT_INDEX       = 7,
		FINGER_LEFT_MIDDLE      = 8,
		FINGER_LEFT_RING        = 9,
		FINGER_LEFT_PINKIE      = 10,
		/// <summary>
		/// 11 and 12 are unnamed. Casting either yields a value Enum.IsDefined rejects, and the
		/// group values start at 13.
		/// </summary>
		FINGER_RIGHT_FOUR_FINGERS  = 13,
		FINGER_LEFT_FOUR_FINGERS   = 14,
		FINGER_TWO_THUMBS          = 15,
	}
}
