#pragma warning disable 1591

namespace TrueAPIAdapter {

	/// <summary>
	/// The properties of the API context.
	/// </summary>
	/// 
	public enum TA_API_Context_Property {
		//! const graph begin
		TA_API_Const_Begin = -1,
		/// <summary>
		/// The const group counts up from 0, starting at Version.
		/// </summary>
		TA_API_Version,

		TA_API_HasSensor,

		TA_API_LastError,
		TA_API_LastErrorStr,

		TA_API_UserEnrollmentCount,

		TA_API_UserFingerMask,

		TA_API_PbaType,

		TA_API_OTP_Type,
		TA_API_Const_End = 98,
		//! const graph end

		//! public graph begin
		TA_API_Public_Begin = 99,
		/// <summary>
		/// Public properties start at 101, so 100 is unused.
		/// </summary>
		TA_API_AllowWindowsPassword = 101,
		TA_API_VerifyTimeoutSecs,
		TA_API_ParentWindowHandle,
		TA_API_BiometricAttemptLimit,
		TA_API_PasswordAttemptLimit,
		TA_API_Keep_Dialogs_OOP,
		TA_API_ShortcutCascadeDelete,
		TA_API_SkinIndex,
		TA_API_PbaEnabled,
		TA_API_SsoEnabled,
		TA_API_CustomGUI,
		TA_API_Public_End = 999,
		//! public graph end

		//! private graph begin
		TA_API_Private_Begin = 1000,
		TA_API_Authenticated = 2001,
		/// <summary>
		/// Valued 8 though it sits in the private group; it lies inside the const range.
		/// </summary>
		TA_API_BioActive = 8,
		TA_API_Protected_Begin = 2000,
		TA_API_Protected_End = 2999,
		/// <summary>
		/// Private_End is 1999, below Protected_Begin, so the protected range does not nest in the
		/// private one.
		/// </summary>
		TA_API_Private_End = 1999
		//! private graph end
	}
	public enum TA_API_Version_Number {
		/// <summary>
		/// One byte per part: 0x010100 is major 1, minor 1, patch 0.
		/// </summary>
		TA_Vers_110 = 0x010100,
		TA_Vers_120 = 0x010200,
		TA_Vers_130 = 0x010300,
		TA_Vers_140 = 0x010400,
		TA_Vers_150 = 0x010500,
		TA_Vers_160 = 0x010600
	};


	/// <summary>
	/// The properties of an application.
	/// </summary>
	/// 
	public enum TA_App_Property {
		//! const graph begin
		TA_App_Const_Begin = 0,
		/// <summary>
		/// Name is 1 and Owner 2, following Const_Begin of 0.
		/// </summary>
		TA_App_Name,
			TA_App_Owner,
		TA_App_Const_End = 999,    

		//! public graph begin
		TA_App_Public_Begin = 3000, 
		/// <summary>
		/// The public range 3000 to 3999 sits above the protected range.
		/// </summary>
		TA_App_Public_End = 3999,  

		//! private graph begin
		TA_App_Private_Begin = 1000,
		
		//! protected graph begin
		TA_App_Protected_Begin = 1999,
		/// <summary>
		/// Image properties are 2000 to 2002, inside the protected range.
		/// </summary>
		TA_App_Image_ico = 2000,
		TA_App_Image_png = 2001,
		TA_App_Image_jpg = 2002,

		TA_App_Protected_End = 2999,
		//! protected graph end

		TA_App_Private_End = 1998
		//! private graph end
	}


	/// <summary>
	/// The card kind is the subtype of a card (which itself is a subtype of identity).
	/// </summary>
	/// 
	public enum TA_Card_Kind {
		TA_Card_Any = 0,
		TA_Card_User = 1,
		/// <summary>
		/// PaymentCard takes 2, following User.
		/// </summary>
		TA_Card_PaymentCard,
		TA_Card_AppCard = 998,
		TA_Card_WebCard = 999,
		/// <summary>
		/// Values from AppBase up are above the fixed kinds.
		/// </summary>
		TA_Card_AppBase = 1000
	}


	/// <summary>
	/// The properties of a card.
	/// </summary>
	/// 
	public enum TA_Card_Property {
		//! const graph begin
		TA_Card_Const_Begin = -1,
		/// <summary>
		/// Kind is 0 after Const_Begin of -1; Domain below is explicitly 1, so the sequence stays
		/// unbroken.
		/// </summary>
		TA_Card_Prop_Kind,
		TA_Card_Prop_Created = 2,
		TA_Card_Prop_Modified = 3,
		TA_Card_Prop_Domain = 1,
		TA_Card_Prop_RefNum = 4,		
		
		TA_Card_Prop_Image_ico = 1000,
		TA_Card_Prop_Image_png = 1001,
		TA_Card_Prop_Image_jpg = 1002,
		TA_Card_Prop_Bound = 1003,
		TA_Card_Verificaton_Bypassed = 1004,
		TA_Card_Prop_SyncId = 1005,

		/// <summary>
		/// Values from 100 to 105 sit above Const_End of 98 despite being in the const group.
		/// </summary>
		TA_Card_Prop_ShortName = 100,
		TA_Card_Prop_Description,
		TA_Card_Prop_Credential,
		TA_Card_Prop_Username,
		TA_Card_Prop_Password,
		TA_Card_Prop_URL,
		TA_Card_Const_End = 98,
		//! const graph end

		//! protected graph begin
		TA_Card_Protected_Begin = 99,

		//! public graph begin
		TA_Card_Public_Begin = 3000,
		/// <summary>
		/// Counts up from Public_Begin, so Prompt_Allowed is 3001.
		/// </summary>
		TA_Card_Prompt_Allowed,
		TA_Card_VIP_Prompt_Allowed,
		TA_Card_UsageCounter,
		TA_Card_Display_DontShow,
		TA_Card_Public_End = 3999,
		//! public graph end

		//! private graph begin
		TA_Card_Private_Begin = 2000,
		TA_Card_Macro_Activated = 2001,

		TA_Card_Protected_End = 1999,
		/// <summary>
		/// Shares the value 1999 with Protected_End, so names for 1999 are ambiguous.
		/// </summary>
		TA_Card_Prop_IsDefault = 1999,
		//! protected graph end

		TA_Card_Private_End = 2999       
		//! private graph end
	}


	/// <summary>
	/// An enum that can be used to specify one of a number of methods when asking for an Identity from a User or a Card.
	/// </summary>
	/// 
	public enum TA_Choice_Kind {
		TA_Current,
		TA_First,
		TA_Next,
		TA_Select
	}


	/// <summary>
	/// The flags for the dialogs that are not to be shown.
	/// </summary>
	/// 
	public enum TA_Display_DontShow_Kind {
		/// <summary>
		/// Flags: Verification_All is Read plus Update (1|2=3) and All is 1|2|4=7.
		/// </summary>
		TA_Display_DontShow_None = 0,
		TA_Display_DontShow_Verification_Read = 1,
		TA_Display_DontShow_Verification_Update = 2,
		TA_Display_DontShow_Verification_All = 3,
		TA_Display_DontShow_SavePassword = 4,
		TA_Display_DontShow_All = 7,
	}


    /// <summary>
    /// These are all the possible TA API error codes.  They are returned from the event
    /// callback, or they can be returned by the API when the API returns an error.
    /// </summary>
    /// 
    public enum TA_ErrorKinds {
        /// <summary>
        /// Redundant is the only positive code; every failure is negative.
        /// </summary>
        TA_Err_Success = 0,
        TA_Err_Redundant = 1,
        TA_Err_Unavailable = -1,
        TA_Err_NotInitialized = -2,
        TA_Err_AlreadyInitialized = -3,
        TA_Err_HandleInvalid = -4,
        TA_Err_NotImplemented = -5,
        TA_Err_CanceledByUser = -6,
        TA_Err_CanceledByCallback = -7,
        TA_Err_SubsystemNotFound = -8,
        TA_Err_AuthFailed = -9,
        TA_Err_DBErr = -10,
        TA_Err_BufferTooSmall = -11,
        TA_Err_PropertySizeExceeded = -12,
        TA_Err_PropertyInvalid = -13,
        TA_Err_PropertyNotWritable = -14,
        TA_Err_PropertySizeIncorrect = -15,
        TA_Err_PropertyValueInvalid = -16,
        TA_Err_NoEntry = -17,
        TA_Err_PropertyNotReadable = -18,
        TA_Err_PropertyDisabled = -19,
        TA_Err_VerifyTimeout = -20,
        TA_Err_ParameterInvalid = -21,
        TA_Err_Internal = -22,
        TA_Err_AlreadyExists = -23,
        /// <summary>
        /// Sync failures use -94 to -99, apart from the general codes.
        /// </summary>
        TA_Err_SyncMaintenance = -94,
        TA_Err_SyncAnotherClient = -95,
        TA_Err_SyncPartialFailure = -96,
        TA_Err_SyncServerError = -97,
        TA_Err_SyncResponseFormat = -98,
        TA_Err_SyncSvrNotReachable = -99,
        TA_Err_OutOfSpace = -100
    }


	/// <summary>
	/// An enum that can be used to specify a set of fingerprints when enrolling or verifying a user.  The enumeration
	/// <see cref="TA_AnyFinger"/> represents every defined finger in the enum.
	/// </summary>
	/// 
	public enum TA_Finger {
		/// <summary>
		/// One bit per finger so sets can be OR-ed; AnyFinger 1023 sets all ten bits.
		/// </summary>
		TA_LeftThumb = 1,
		TA_LeftIndex = 2,
		TA_LeftMiddle = 4,
		TA_LeftRing = 8,
		TA_LeftLittle = 16,
		TA_RightThumb = 32,
		TA_RightIndex = 64,
		TA_RightMiddle = 128,
		TA_RightRing = 256,
		TA_RightLittle = 512,
		TA_AnyFinger = 1023
	}
	
	
	/// <summary>
	/// The properties of an identity.
	/// </summary>
	/// 
	public enum TA_Identity_Property {
		//! const graph begin
		TA_Id_Const_Begin = 2000,
		/// <summary>
		/// Values 1001 to 1003 lie below Const_Begin of 2000, outside the const range.
		/// </summary>
		TA_Id_Credential_Id = 1001,
		TA_Id_Shared_Secret = 1002,
		TA_Id_User_Enrolled = 1003,
		TA_Id_Const_End = 2999,
		//! const graph end    

		//! public graph begin
		TA_Id_Public_Begin = 3000,
		/// <summary>
		/// Counts up from 3000, so Discovery_Allowed is 3001.
		/// </summary>
		TA_Id_Discovery_Allowed,
		TA_Id_VIP_Discovery_Allowed,
		TA_Id_DefaultBrowserPlugin,
		TA_Id_Public_End = 3999,
		//! public graph end 

		//! private graph begin
		TA_Id_Private_Begin = 1000,

		//! protected graph begin
		TA_Id_Protected_Begin = 0,
		/// <summary>
		/// Counts up from 0, so Nickname is 1 and SyncDataVersion is 12.
		/// </summary>
		TA_Id_Nickname,
		TA_Id_FullName,
		TA_Id_Location,
		TA_Id_Email,
		TA_Id_Website,
		TA_Id_PhoneMobile,
		TA_Id_Subscription,
		TA_Id_GUID,
		TA_Id_Country,
		TA_Id_ZIP,
		TA_Id_CustomerID,
		TA_Id_SyncDataVersion,
		/// <summary>
		/// SkypeID jumps to 20, leaving 13 to 19 unused.
		/// </summary>
		TA_Id_SkypeID = 20,
		TA_Id_Prop_OTP1 = 21,
		TA_Id_Prop_OTP2 = 22,
		TA_Id_Protected_End = 999,
		//! protected graph end

		TA_Id_Private_End = 1999      
		//! private graph end
	}


	/// <summary>
	/// The macro properties are typed as a <b>string</b>.
	/// </summary>
	/// 
	public enum TA_Macro_Property {
		//! const graph begin
		TA_Macro_Const_Begin = -1,
		/// <summary>
		/// Finger is 0; Modified follows Created as 3.
		/// </summary>
		TA_Macro_Prop_Finger,
		TA_Macro_Prop_Created = 2,
		TA_Macro_Prop_Modified,
		TA_Macro_Const_End = 98,
		//! const graph end

		//! protected graph begin
		TA_Macro_Protected_Begin = 99,
		/// <summary>
		/// Counts up from 99, so Action is 100.
		/// </summary>
		TA_Macro_Prop_Action,
		TA_Macro_Prop_CardRefNum,
		TA_Macro_Prop_LoginURL,
		TA_Macro_Protected_End = 1999,
		//! protected graph end
	}
    /// <summary>
    /// The one-time password platforms.
    /// </summary>
    public enum TA_OTP_Platforms {
        TRUE_OTP_PLATFORM_DUMMY = 0,
		TRUE_OTP_PLATFORM_INTEL_ME = 1,
		TRUE_OTP_PLATFORM_HP_WBF_VALIDITY = 2,
		TRUE_OTP_PLATFORM_HP_WBF_AUTHENTEC = 3,
		TRUE_OTP_PLATFORM_HP_WBF_EIKON = 4
    };
    /// <summary>
    /// The security levels.
    /// </summary>
    /// 
    public enum TA_Secure_Level {
        /// <summary>
        /// Steps of 10 around Medium at 0, with Always at 15 between High and Dual.
        /// </summary>
        TA_Secure_None = -20,
        TA_Secure_Low = -10,
        TA_Secure_Medium = 0,
        TA_Secure_High = 10,
        TA_Secure_Always = 15,
        TA_Secure_Dual = 20
    }


	/// <summary>
	/// The selector values that specify which kind of dialog is meant.
	/// </summary>
	/// 
	public enum TA_Selector_Value {
		/// <summary>
		/// Values start at 2, so 0 and 1 are unused.
		/// </summary>
		TA_ValidateLogonUser = 2,
		TA_DisplayVipDialog,
		TA_DisplayPluginSelector
	}

	/// <summary>
	/// The properties of a shortcut.
	/// </summary>
	/// 
	public enum TA_Shortcut_Property {
		//! const graph begin
		TA_Shortcut_Const_Begin = 0,
		TA_Shortcut_Prop_Created = 1,
		TA_Shortcut_Prop_Modified = 2,
		/// <summary>
		/// Values from 1000 up exceed Const_End of 999 despite being in the const group.
		/// </summary>
		TA_Shortcut_Prop_Name = 1000,
		TA_Shortcut_Prop_URLMain = 1002,
		TA_Shortcut_Prop_URLLogin = 1004,
		TA_Shortcut_Prop_Localize = 1007,
		TA_Shortcut_Prop_Include = 1008,
		TA_Shortcut_Prop_Exclude = 1009,
		TA_Shortcut_Prop_Preloaded = 1010,
		TA_Shortcut_Prop_UniqueID = 1020,
		TA_Shortcut_Prop_Hidden = 1021,
		TA_Shortcut_Prop_Category = 1022,
		TA_Shortcut_Prop_IconRef = 1023,
		TA_Shortcut_Prop_Ratio = 1024,
		TA_Shortcut_Prop_Frequency = 1025,
		TA_Shortcut_Prop_Index = 1026,
		TA_Shortcut_Const_End = 999,
		//! const graph end
	}


	/// <summary>
	/// The order fixes the numbers sent to the API: SInt32 is 7, Ptr 10 and UTF8 11, matching the
	/// type field at offset 4 of an option.
	/// </summary>
	public enum TA_Type_Kind {
		TA_Type_Void,
		TA_Type_Bool,
		TA_Type_UInt8,
		TA_Type_SInt8,
		TA_Type_UInt16,
		TA_Type_SInt16,
		TA_Type_UInt32,
		TA_Type_SInt32,
		TA_Type_UInt64,
		TA_Type_SInt64,
		TA_Type_Ptr,
		TA_Type_UTF8,
		TA_Type_BLOB
	}
}
