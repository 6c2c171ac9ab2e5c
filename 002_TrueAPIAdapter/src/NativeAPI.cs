/*
 * Interop declarations for the shared native library. Blittable structs mirror the library's
 * context, identity and option layouts, the enums carry its event and error numbers, and the cdecl
 * entry points let TA_TrueAPI open and close the API, get the current identity and read that
 * identity's properties.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

#pragma warning disable 1591

namespace TrueAPIAdapter.NativeAPI
{
    /// <summary>
    /// Native API context: the 32-bit handle is its first field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TA_Context
    {
        /// <summary>
        /// The struct holds only this handle, so a pointer to it can be passed wherever the library
        /// expects its context.
        /// </summary>
        public uint Handle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TA_Identity
    {
        public uint Handle;
    }

    /// <summary>
    /// The members are numbered 0 to 3 in declaration order, and these numbers must match the ones
    /// the native side sends, so the order must not change.
    /// </summary>
    public enum TA_Event_Kind : int
    {
        TA_Event_Ui_Prepare,
        TA_Event_Ui_Set_Option,
        TA_Event_Ui_Show,
        TA_Event_Ui_End,
    }

    /// <summary>
    /// Kind at 0, type at 4, value from 8: a byte for bool, an int32, a pointer, or UTF-8 text
    /// stored inline (then the option runs past this size).
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct tagTA_Option
    {
        /// <summary>
        /// Kind and Type hold the numbers of TA_Option.Option and TA_Type_Kind, as Handler.OnAction
        /// fills them.
        /// </summary>
        [FieldOffset(0)] public int Kind;
        [FieldOffset(4)] public int Type;
        /// <summary>
        /// BoolValue, IntValue and PtrValue share offset 8, so only the one that matches Type is
        /// meaningful.
        /// </summary>
        [FieldOffset(8)] public byte BoolValue;
        [FieldOffset(8)] public int IntValue;
        [FieldOffset(8)] public IntPtr PtrValue;
    }

    /// <summary>
    /// The native error codes; the same numbers as TrueAPIAdapter.TA_ErrorKinds.
    /// </summary>
    public enum TA_ErrorKinds
    {
        /// <summary>
        /// Negative codes are failures, while Success and Redundant are not. Callers only test err
        /// &lt; 0, so Redundant passes as success. The Sync codes (-94 to -99) and OutOfSpace
        /// (-100) sit apart from the general range 0 to -23.
        /// </summary>
        TA_Err_Success = 0, TA_Err_Redundant = 1, TA_Err_Unavailable = -1, TA_Err_NotInitialized = -2,
        TA_Err_AlreadyInitialized = -3, TA_Err_HandleInvalid = -4, TA_Err_NotImplemented = -5, TA_Err_CanceledByUser = -6,
        TA_Err_CanceledByCallback = -7, TA_Err_SubsystemNotFound = -8, TA_Err_AuthFailed = -9, TA_Err_DBErr = -10,
        TA_Err_BufferTooSmall = -11, TA_Err_PropertySizeExceeded = -12, TA_Err_PropertyInvalid = -13,
        TA_Err_PropertyNotWritable = -14, TA_Err_PropertySizeIncorrect = -15, TA_Err_PropertyValueInvalid = -16,
        TA_Err_NoEntry = -17, TA_Err_PropertyNotReadable = -18, TA_Err_PropertyDisabled = -19, TA_Err_VerifyTimeout = -20,
        TA_Err_ParameterInvalid = -21, TA_Err_Internal = -22, TA_Err_AlreadyExists = -23, TA_Err_SyncMaintenance = -94,
        TA_Err_SyncAnotherClient = -95, TA_Err_SyncPartialFailure = -96, TA_Err_SyncServerError = -97,
        TA_Err_SyncResponseFormat = -98, TA_Err_SyncSvrNotReachable = -99, TA_Err_OutOfSpace = -100
    }

    /// <summary>
    /// The public entry points of TA-SharedLib.dll that this adapter calls.
    /// </summary>
    internal class Module2
    {
        /// <summary>
        /// Each entry point returns its error code as a short and writes its results through its
        /// pointer arguments.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Initialize")]
        public static extern unsafe short TA_Initialize(IntPtr p0, TA_Context* p1);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Terminate")]
        public static extern unsafe short TA_Terminate(TA_Context* p0);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Ctx_GetIdentity")]
        public static extern unsafe short TA_Ctx_GetIdentity(TA_Context* p0, TA_Choice_Kind p1, TA_Identity* p2);

        /// <summary>
        /// TA_Identity.GetProperty calls this twice. The first call passes a null buffer to get the
        /// needed size in p3, and the second passes a buffer of that size.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Id_GetProperty")]
        public static extern unsafe short TA_Id_GetProperty(TA_Identity* p0, TA_Identity_Property p1, sbyte* p2, int* p3);
    }
}
