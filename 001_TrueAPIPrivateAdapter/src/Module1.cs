/*
 * Declares the native entry points of TA-SharedLib.dll for sync sessions, import and export, and
 * identity creation, deletion and properties, all Cdecl with short return codes. Native sync
 * events come back through one static callback pointer. The dispatcher maps each event to a
 * managed session using the context pointer the native side passes along. The remaining helpers
 * allocate, free and fill buffers on the process heap in a native style for these calls.
 */
using NativeAPI;
using System;
using System.Runtime.InteropServices;
using System.Security;
using TrueAPIAdapter;
using TrueAPIPrivateAdapter.TrueSync;
using TA_Context = TrueAPIAdapter.NativeAPI.TA_Context;
using TA_Identity = TrueAPIAdapter.NativeAPI.TA_Identity;

namespace NativeAPI;

internal class Module1
{
	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_GetDataVersion")]
	public static extern unsafe short TA_Sync_GetDataVersion(uint p0, sbyte* p1, sbyte* p2);

	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_CreateUser")]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe short TA_Sync_CreateUser(uint p0, sbyte* p1, sbyte* p2, sbyte* p3);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_Free")]
	public static extern unsafe short TA_Sync_Free(uint p0, TA_SyncObjArray* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_Synchronize")]
	public static extern unsafe short TA_Sync_Synchronize(uint p0, TA_SyncObjArray* p1);

	/// <summary>
	/// Opens a sync session of an identity; the service calls p1 with p2 as its context.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_Open")]
	public static extern unsafe short TA_Sync_Open(TA_Identity* p0, IntPtr p1, void* p2, uint* p3);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Sync_Analyze")]
	public static extern unsafe short TA_Sync_Analyze(uint p0, TA_SyncObjArray** p1, uint p2);

	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Import")]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe short TA_Import(sbyte* p0, sbyte* p1);

	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Export")]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe short TA_Export(sbyte* p0, sbyte* p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_CreateIdentity")]
	public static extern unsafe short TA_CreateIdentity(TA_Context* p0, sbyte* p1, TA_Identity* p2);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Id_Delete")]
	public static extern unsafe short TA_Id_Delete(TA_Identity* p0);

	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Id_DeleteProperty")]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe short TA_Id_DeleteProperty(TA_Identity* p0, TA_Identity_Property p1);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("TA-SharedLib.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = false, EntryPoint = "C_TA_Id_SetProperty")]
	public static extern unsafe short TA_Id_SetProperty(TA_Identity* p0, TA_Secure_Level p1, TA_Identity_Property p2, void* p3, int p4);

	/// <summary>
	/// Every native sync callback arrives here. pContext is the context value given to TA_Sync_Open
	/// and serves only as the lookup key for the session. The native type is cast to the managed
	/// callback kind, and pParam is passed on unchanged as an IntPtr.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool DispatchSyncCallback(TA_SyncCallback type, void* pParam, void* pContext)
	{
		TAP_SyncSession session = TAP_SyncSession.Find(new IntPtr(pContext));
		if (session != null)
		{
			return session.OnCallback(new CallbackEventArgs((TAP_SyncCallback)type, new IntPtr(pParam)));
		}
		// When no session matches the context, the native side still gets true back.
		return true;
	}

	/// <summary>
	/// This must match the native callback layout exactly: Cdecl, and a one-byte bool return
	/// through U1 instead of the default four-byte bool marshalling.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	[return: MarshalAs(UnmanagedType.U1)]
	private unsafe delegate bool SyncCallback(TA_SyncCallback type, void* pParam, void* pContext);

	/// <summary>
	/// Static field keeps the delegate alive while the native side holds its pointer.
	/// </summary>
	private static unsafe readonly SyncCallback mSyncCallback = new SyncCallback(DispatchSyncCallback);
	/// <summary>
	/// Static initializers run in textual order, so mSyncCallback already exists here. Moving this
	/// line above it would pass null and make the class fail on first use. The resulting pointer
	/// fits the IntPtr callback parameter of TA_Sync_Open.
	/// </summary>
	internal static readonly IntPtr mSyncCallbackPtr = Marshal.GetFunctionPointerForDelegate(mSyncCallback);

	/// <summary>
	/// Native-style allocation over the process heap; delete and memset accept null.
	/// </summary>
	internal static unsafe void* @new(ulong size)
	{
		// The block is not zeroed, so call memset when its contents matter, and release it only
		// through delete.
		return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer();
	}

	internal static unsafe void delete(void* p)
	{
		if (p != null)
		{
			Marshal.FreeHGlobal(new IntPtr(p));
		}
	}

	internal static unsafe void memset(void* p, int value, ulong size)
	{
		byte* b = (byte*)p;
		// The null check in the loop condition makes a null pointer a no-op. value is cut to its
		// low byte, so memset(p, 0x1FF, 2) writes 0xFF into both bytes.
		for (ulong i = 0; b != null && i < size; i++)
		{
			b[i] = (byte)value;
		}
	}
}
