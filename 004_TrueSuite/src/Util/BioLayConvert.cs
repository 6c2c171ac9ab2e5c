/*
 * Declares the managed side of the interop with the native BioLayer library. It holds enums for
 * finger bits, callback message codes and error codes, and structs that mirror native records. It
 * also holds DllImport entry points for enrollment, settings, stored profiles, event registration,
 * hotkeys, device information and logon credentials. Strings inside structs are fixed-size UTF-16
 * buffers, and the explicit-layout structs behave as C unions whose views share offset 0.
 * Delegates handed to native code must stay referenced on the managed side while native code may
 * call them, because the marshalled function pointer does not keep them alive.
 */
using System;
using System.Runtime.InteropServices;

namespace TrueSuite.Util
{
  public class BioLayConvert
  {

    /// <summary>
    /// Each finger is one bit, so several fingers combine with bitwise OR: left thumb plus right
    /// index is 1 | 64 = 65, and TM_FINGER_ANY is the sum of all ten bits, 1 + 2 + … + 512 = 1023.
    /// </summary>
    public enum teTM_FINGER_INDEX { 

        TM_FINGER_NONE = 0,
	    TM_LH_THUMB = 1,
        TM_LH_INDEX_FINGER = 2,
        TM_LH_MIDDLE_FINGER = 4,
        TM_LH_RING_FINGER = 8,
        TM_LH_LITTLE_FINGER = 16,
        TM_RH_THUMB = 32,
        TM_RH_INDEX_FINGER = 64,
        TM_RH_MIDDLE_FINGER = 128,
        TM_RH_RING_FINGER = 256,
        TM_RH_LITTLE_FINGER = 512,
        TM_FINGER_ANY = 1023
    }

    /// <summary>
    /// Message kinds are multiples of 16; the callback's uiMessage is a uint, so compare it after
    /// casting one side.
    /// </summary>
    public enum TM_MSG
    {       
        TM_MSG_SAMPLING_DETAIL = 16,
        TM_MSG_ACTION_REQUEST = 32,
        TM_MSG_OPERATION_RESULT = 48
    }

    /// <summary>
    /// These are character counts for ByValTStr fields, so in UTF-16 a 256-char field takes 512
    /// bytes; the marshaler reserves the last char for the terminator, leaving 255 usable
    /// characters and truncating longer strings.
    /// </summary>
    public const int STRING_SIZE = 256;
    public const int STRING_PATH_SIZE = 2048;
    public const int STRING_DOMAIN_SIZE = 256;

    /* fingerprint sampling detail */
    public enum teTM_SAMPLING_DETAIL
    {
        TM_FP_GOOD_QUALITY = 0,
        TM_FP_TOO_HIGH = 1,
        TM_FP_TOO_LOW = 2,
        TM_FP_TOO_LEFT = 3,
        TM_FP_TOO_RIGHT = 4,
        TM_FP_TOO_FAST = 5,
        TM_FP_TOO_SLOW = 6,
        TM_FP_POOR_QUALITY = 7,
        TM_FP_TOO_SKEWED = 8,
        TM_FP_TOO_SHORT = 9
    }
    /* fingerprint action request */
    public enum teTM_ACTION_REQUEST
    {
        TM_ACTION_REQ_SWIPE_FINGER = 1,
        TM_ACTION_REQ_SWIPE_FINGER_AGAIN = 2,
        TM_ACTION_REQ_PLACE_FINGER = 3,
        TM_ACTION_REQ_ENROLLMENT_IN_PROGRESS = 4,
        TM_ACTION_REQ_BRIGHTNESS_CHANGED = 5,
        TM_ACTION_REQ_USER_CREDENTIAL = 6,
        TM_ACTION_REQ_GOOD_SWIPES_COUNT = 7,
        TM_ACTION_REQ_LIMITATION_WARNING = 8,
        TM_ACTION_REQ_DEVICE_ARRIVAL = 9,
        TM_ACTION_REQ_DEVICE_REMOVE = 10
    }
    /* fingerprint operation result */
    public enum teTM_BIO_OPERATION_RESULT
    {
        TM_OPT_RESULT_OPERATION_START = 1,
        TM_OPT_RESULT_ENROLLMENT_SUCCESS = 2,
        TM_OPT_RESULT_ENROLLMENT_FAILURE = 4,
        TM_OPT_RESULT_AUTHENTICATION_SUCCESS = 6,
        TM_OPT_RESULT_AUTHENTICATION_FAILURE = 8,
        TM_OPT_RESULT_MERGE_FAILURE = 10,
        TM_OPT_RESULT_ACCESS_DENIED = 11,
        TM_OPT_RESULT_DUPLICATE_ENROLLMENT = 12,
        TM_OPT_RESULT_TASK_ABORTED = 171,
        TM_OPT_RESULT_USERID_ACCEPTED = 172,
        TM_OPT_RESULT_USERID_REJECTED = 222,
        TM_OPT_RESULT_OPERATION_END = 237
    }
    public enum teTM_FUNCTION_ERROR_DETAIL
    {
        TM_ERR_FUNCTION_SUCCESS = 0,
        /// <summary>
        /// Success is 0 and the specific errors count upward from 0x100, so any nonzero return from
        /// the int-returning imports is a failure code.
        /// </summary>
        TM_ERR_FUNCTION_FAILURE = 0x100,
        TM_ERR_INVALID_ARGS = 0x101,
        TM_ERR_ACCESS_DENIED = 0x102,
        TM_ERR_OPERATION_CANCELED = 0x103,
        TM_ERR_INVALID_HANDLE = 0x104,
        TM_ERR_BUFFER_NOT_ENOUGH = 0x105,
        TM_ERR_BAD_POINTER = 0x106,
        TM_ERR_EXCEPTION_OCCURED = 0x107,
        TM_ERR_INVALID_UNIT_ID = 0x108,
        TM_ERR_DUPLICATE_FINGER_INDEX = 0x109,
        TM_ERR_DUPLICATE_TEMPLATE = 0x10A,
        TM_ERR_UNIT_ID_CHANGED = 0x10B,
        TM_ERR_NO_WINDOW_FOCUS = 0x10C,
        TM_ERR_NO_DEVICE_SELECTED = 0x10D,
        TM_ERR_BIOFUNCTION_NOT_AVAILABLE = 0x10E,      
        TM_ERR_FUNCTIONALITY_NOT_SUPPORTED = 0x10F,
        TM_ERR_OVER_MAX_ENROLL_SWIPES = 0x110,
        TM_ERR_ENROLLMENT_NOT_ALLOWED = 0x111,
        TM_ERR_BIOMETRIC_WINDOWS_LOGON_NOT_ALLOWED = 0x112,
        TM_ERR_BIOMETRIC_DOMAIN_LOGON_NOT_ALLOWED = 0x113,  
        TM_ERR_DESKTOP_SWITCHED = 0x114,
        TM_ERR_REGISTRATION_INVALID = 0x115,
        TM_ERR_NETWORK_NOT_AVAILABLE = 0x116,
        TM_ERR_OVER_MAX_CONTINUOUS_BAD_SWIPES = 0x117,
        TM_ERR_MULTI_SENSOR_FOUND = 0x119,
        // Returned to the service when the user closes the password prompt of an enrollment.
        TM_ERR_USER_CANCELLED_ENROLLMENT = 0x11A,
        TM_ERR_UNEXPECTED_ERROR = 0xF00E,
    }

    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct AppControl
    {    
        /// <summary>
        /// Without a MarshalAs attribute, bool marshals as a 4-byte Win32 BOOL, so this struct is
        /// 12 bytes in native form.
        /// </summary>
        public bool bIsLEDEnabled;
        public bool bIsWLOEnabled;
        public bool bIsAlwaysRmbPwd;
    }
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct App
    {
        /// <summary>
        /// App in native form is 2 × 512 = 1024 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szAccount;       
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szPassword;
    }
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct Web
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szAccount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szFormId;
        /// <summary>
        /// The full address gets the larger 2048-char buffer; in native form Web is 3 × 512 + 4096
        /// = 5632 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_PATH_SIZE)]
        public string szFullAddr;
    }

    [StructLayout(LayoutKind.Explicit)]
    public struct Profile
    {
        /// <summary>
        /// App and Web both start at offset 0, so App's account and password occupy the same first
        /// 1024 bytes as Web's account and password; only one view holds meaningful data at a time.
        /// </summary>
        [FieldOffset(0)]
        public App m_App;
        [FieldOffset(0)]
        public Web m_Web;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TouchControl
    {
        /// <summary>
        /// Five 4-byte BOOLs make this view 20 bytes in native form.
        /// </summary>
        public bool bIsFusEnabled;
        public bool bIsQLEnabled;
        public bool bIsNavEnabled;
        public bool bIsTTLEnabled;
        public bool bIsLaunchSiteEnable; 
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LEDControl
    {
        public bool bIsLEDEnabled;
        public bool bIsLEDDefaultColor;
        /// <summary>
        /// Like the other string fields, the colour is a fixed 256-char buffer marshalled in place,
        /// not a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szLEDColor;
    }

    /// <summary>
    /// Size sets the union to at least 2 + 256 = 258 bytes, more than either overlaid view needs
    /// (20 bytes for TouchControl, 12 for AppControl); writing through one view overwrites the
    /// leading bytes of the other.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 2 + 256)]
    public struct Setting
    {
        [FieldOffset(0)]
        public TouchControl m_TouchControl;
        [FieldOffset(0)]
        public AppControl m_AppControl;
    }
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TS_DOMAIN
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_DOMAIN_SIZE)]
        public string szDomain;
    }

    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode )]
    public struct sBIO_DEVICE_UNIT_INORMATION
    {
        /// <summary>
        /// Read from native memory by GetDeviceInfo, which fills the whole struct through its out
        /// parameter.
        /// </summary>
        public int deviceCount;

        /// <summary>
        /// 260 chars per text field, the same value as PATH_SIZE.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string driverVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string serialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string manufacturerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string deviceDescription;

        /// <summary>
        /// Kept as int rather than bool so the field stays 4 bytes; any nonzero value means true.
        /// </summary>
        public int isLedIndicatorPresent;      // Boolean
        public int isFlashMemoryUnitPresent;   // Boolean
    }

    public const int PATH_SIZE = 260;

    public enum TS_SETTING_TYPE
    {
        TS_SETTING_TOUCHCONTROL     = 1,
        TS_SETTING_APPCONTROL = 2
    };
    public enum TS_PROFILE_TYPE
    {
        TS_PROFILE_APP = 1,
        TS_PROFILE_WEB = 2
    }; 
    public enum TS_DATABASE_EVENT_TYPE
    {
        TS_DATABASE_EVENT_TYPE_PROFILE_APP = 1,
        TS_DATABASE_EVENT_TYPE_PROFILE_WEB = 2,
        TS_DATABASE_EVENT_TYPE_SETTING = 3,
        TS_DATABASE_EVENT_TYPE_SHORTCUT = 4,
        TS_DATABASE_EVENT_TYPE_HOTKEY = 5,
        TS_DATABASE_EVENT_TYPE_SYNC_SERVER = 6,
        TS_DATABASE_EVENT_TYPE_SYNC_SERVER_DONE = 7,
        TS_DATABASE_EVENT_TYPE_SYNC_SERVER_UI = 8,
        TS_DATABASE_EVENT_TYPE_SYNC_SERVER_UI_DONE = 9,
        TS_DATABASE_EVENT_TYPE_SYNC_SETTING = 10
    }; 

    public const int TS_SENSOR_EVENT_CURRENTUSER_MATCHEED = 1;

    /// <summary>
    /// With no StructLayout attribute a struct is laid out sequentially, so the int-sized Type
    /// precedes the 258-byte Setting union in the record passed by reference.
    /// </summary>
    public struct TS_SETTING
    {
        public TS_SETTING_TYPE  Type;
        public Setting m_Setting;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct TS_URL
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = STRING_SIZE)]
        public string szURL;
    }
    
    /// <summary>
    /// Type is a plain int here, so TS_PROFILE_TYPE values are cast when stored; Profile's two
    /// views overlap as described above.
    /// </summary>
    public struct TS_PROFILE
    {
        public int Type;
        public Profile m_Profile;
    }       
        
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public unsafe delegate int ConversationCallbackDelegate(IntPtr pCallbackContext, uint uiMessage, UIntPtr wParam, IntPtr lParam);

    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int CreateEnrollment(teTM_FINGER_INDEX eFingerIndex, IntPtr hWndParent, [MarshalAs(UnmanagedType.LPWStr)] string pwszPassword, ConversationCallbackDelegate pfCallback, IntPtr pCallbackContext);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int DeleteEnrollment(teTM_FINGER_INDEX eFingerIndex);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int GetEnrollment(ref int piFingerArraySize, [MarshalAs(UnmanagedType.LPArray, SizeConst = 10)] teTM_FINGER_INDEX[] paeFingerArray);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int AbortEnrollment();

    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int GetHostName(ref TS_URL ptsUrl, ref TS_DOMAIN ptsDomain);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern bool SetSetting(int SettingType, ref TS_SETTING ptsSetting);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool GetSetting(int SettingType, ref TS_SETTING ptsSetting);
    /// <summary>
    /// ptsProfile is passed as a raw IntPtr and is not marshalled, so the caller allocates, fills
    /// and frees that unmanaged buffer itself.
    /// </summary>
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool SetProfile(int ProfileType, ref TS_DOMAIN ptsDomain, IntPtr ptsProfile, int ProfileCount, bool bIsOverWrite);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool GetProfile(int ProfileType, ref TS_DOMAIN ptsDomain, IntPtr ptsProfile, int ProfileCount, out int ReturnCount);
    /// <summary>
    /// This overload takes an int where the other takes the buffer pointer; ReturnCount comes back
    /// through the out parameter in both.
    /// </summary>
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool GetProfile(int ProfileType, ref TS_DOMAIN ptsDomain, int ptsProfile, int ProfileCount, out int ReturnCount);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool GetDomain(int ProfileType, IntPtr ptsDomain, int DomainCount, out int ReturnCount);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool GetDomain(int ProfileType, int ptsDomain, int DomainCount, out int ReturnCount);

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public unsafe delegate void DatabaseEventProcDelegate(IntPtr pCallerContext, int uiType, int uiKind);
    /// <summary>
    /// The delegate registered here stays callable from native code until UnRegisterDsEventProc, so
    /// it must stay referenced until then.
    /// </summary>
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool RegisterDsEventProc(IntPtr pCallerContext, DatabaseEventProcDelegate lpEventProc);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool UnRegisterDsEventProc(); 
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern bool IsCurrentUserEnrolled();

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public unsafe delegate void SensorMonitorProcDelegate(IntPtr pCallerContext, int dwSensorEventType, int dwMatchedFingerIndex);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int UnRegisterSensorEventProc();
    /// <summary>
    /// Same lifetime rule as the database callback: keep funcEventCallBack referenced until
    /// UnRegisterSensorEventProc.
    /// </summary>
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int RegisterSensorEventProc(IntPtr EventCallbackContext, SensorMonitorProcDelegate funcEventCallBack);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int SubmitRegistration();
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int InstallDeviceConnectionHook(ConversationCallbackDelegate pfCallback, IntPtr pCallbackContext);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int RemoveDeviceConnectionHook();

    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern void OTPReadJsonFile(String strFileName);
    /// <summary>
    /// Unlike the other imports, this one uses CharSet.Ansi, so the URL is converted to a
    /// single-byte ANSI string before the call.
    /// </summary>
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
    internal static extern bool OTPSearchURL(String strURL);

    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int ActivateHotkey(uint trayIndex, uint fsModifiers, uint virtualkeyCode);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int DeactivateHotkey(uint trayIndex);
    [DllImport("BioLayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal static extern int IsHotkeyVacant(uint fsModifiers, uint virtualkeyCode, out bool pbVacant);

    /// <summary>
    /// These match the Win32 hotkey modifier flags and combine with OR, so Ctrl+Alt is 0x0002 |
    /// 0x0001 = 3.
    /// </summary>
    public const uint MOD_ALT = 0x0001;
    public const uint MOD_CONTROL = 0x0002;
    public const uint MOD_SHIFT = 0x0004;
    public const uint MOD_WIN = 0x0008;

    /// <summary>
    /// Windows matches DLL names without regard to case, so this spelling loads the same module as
    /// BioLayer.dll.
    /// </summary>
    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern uint GetDeviceInfo(out sBIO_DEVICE_UNIT_INORMATION info);
    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int FireDataBaseEvent(uint DatabaseEventType, uint DatabaseEventKind);
    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int RecordOperationTime();
    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern UInt32 SetPlainCredential(String pwszPassword);

    public enum WINBIO_CREDENTIAL_STATE
    {
        WINBIO_CREDENTIAL_NOT_SET = 1,
        WINBIO_CREDENTIAL_SET = 2
    }

    /// <summary>
    /// Declared as UInt32 so it can be compared directly with the UInt32 returned by
    /// SetPlainCredential, without a cast from a negative int.
    /// </summary>
    public const UInt32 WINBIO_E_CRED_PROV_DISABLED = 0x80098030;

    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int GetWinlogonCredentialState(out WINBIO_CREDENTIAL_STATE credState);

    [DllImport("Biolayer.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int RemovePlainCredential();

  }
}
