using System.Runtime.InteropServices;

namespace NativeAPI
{
	/// <summary>
	/// State at 0, then the flags (4 new, 8 missing).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TA_SyncObjInfo
	{
		public int State;
		public uint Flags;
	}

	/// <summary>
	/// The object's id at 0, then the client's info.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct TA_SyncObj
	{
		public int Id;
		public TA_SyncObjInfo Client;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct TA_SyncClassInfo
	{
		public int Class;
		public uint Count;
		public uint Changed;
		public uint Added;
		public uint Missing;
	}

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct TA_SyncObjArray
	{
		public uint Count;
		public uint InfoCount;
		public TA_SyncObj* Objects;
		public TA_SyncClassInfo* Infos;
	}

	/// <summary>
	/// Same numbers as TAP_SyncCallback.
	/// </summary>
	public enum TA_SyncCallback
	{
		TA_SyncCallback_Object,
		TA_SyncCallback_Done
	}
}
