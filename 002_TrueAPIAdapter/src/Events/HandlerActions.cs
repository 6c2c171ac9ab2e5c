/*
 * Base of the dialog event handlers. The constructor stores the context, the native event context
 * and the API's action sender, and OnAction packs a managed option into one native block and
 * passes it back through that sender together with the event context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TrueAPIAdapter.Events {
	public abstract partial class Handler {
		/// <summary>
		/// The API's action sender for this dialog.
		/// </summary>
		protected unsafe delegate* unmanaged[Cdecl]<void*, NativeAPI.tagTA_Option*, sbyte, void> mfnSendAction;

		protected unsafe Handler(UInt32 contextHandle, IntPtr eventContext, IntPtr fnSendAction) {
			mContext = new TA_Context(ref contextHandle);
			mEventContext = eventContext;
			// An IntPtr.Zero sender becomes a null function pointer, and OnAction then returns
			// without sending anything.
			mfnSendAction = (delegate* unmanaged[Cdecl]<void*, NativeAPI.tagTA_Option*, sbyte, void>)fnSendAction;
			mbRunning = false;
		}

		/// <summary>
		/// Hands an action of the dialog to the API's action sender as a native option.
		/// </summary>
		public virtual unsafe void OnAction(TA_Option option, bool terminate) {
			if (mfnSendAction == null)
				return;
			byte[] text = (option.Type == TA_Type_Kind.TA_Type_UTF8) ? Encoding.UTF8.GetBytes(option.StrValue) : new byte[0];
			// The text is copied from offset 8 and may run past the 16-byte struct. Example: "abc"
			// needs 16 + 3 + 1 = 20 bytes, with the text at 8 to 10 and its zero byte at 11.
			int size = sizeof(NativeAPI.tagTA_Option) + text.Length + 1;
			IntPtr mem = Marshal.AllocHGlobal(size);
			try {
				byte* p = (byte*)mem;
				// Zeroing the whole block leaves unused value bytes at 0 and gives the UTF-8 text
				// its terminating zero byte.
				for (int i = 0; i < size; ++i)
					p[i] = 0;
				NativeAPI.tagTA_Option* pOption = (NativeAPI.tagTA_Option*)p;
				pOption->Kind = (int)option.Option;
				pOption->Type = (int)option.Type;
				switch (option.Type) {
				case TA_Type_Kind.TA_Type_Bool:
					pOption->BoolValue = (byte)(option.BoolValue ? 1 : 0);
					break;
				case TA_Type_Kind.TA_Type_SInt32:
					// Convert.ToInt32 throws when Value cannot be converted or is out of range,
					// and then nothing is sent. Types not listed below send only Kind and Type.
					pOption->IntValue = Convert.ToInt32(option.Value);
					break;
				case TA_Type_Kind.TA_Type_Ptr:
					pOption->PtrValue = option.PtrValue;
					break;
				case TA_Type_Kind.TA_Type_UTF8:
					Marshal.Copy(text, 0, new IntPtr(p + 8), text.Length);
					break;
				}
				mfnSendAction((void*)mEventContext, pOption, terminate ? (sbyte)1 : (sbyte)0);
			} finally {
				// The block is freed as soon as the sender returns, so the native side must not
				// keep pOption after the call.
				Marshal.FreeHGlobal(mem);
			}
		}
	}
}
