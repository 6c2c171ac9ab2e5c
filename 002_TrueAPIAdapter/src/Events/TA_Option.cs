/*
 * Wraps one option passed with an event or action, built either from a kind and a managed value,
 * with the wire type taken from the value's runtime type, or by reading a native option record.
 * The typed accessors cast the stored object, and AnyValueAsString formats it by the recorded type
 * for ToString.
 */
using System;

#pragma warning disable 649		// Disable warning about fields never assigned

namespace TrueAPIAdapter.Events {
    public class TA_Option {
		TA_Option_Kind mOption;
		TA_Type_Kind mType;
		Object mValue;

		public TA_Option(TA_Option_Kind option, Object value) {
			mOption = option;
			mValue = value;
			// Value must not be null, since GetType is called on it. Any enum is recorded as
			// SInt32, and other types such as long throw ParameterInvalid.
			Type t = value.GetType();
			if (t == typeof(System.Int32) || t.IsEnum)
				mType = TA_Type_Kind.TA_Type_SInt32;
			else if (t == typeof(System.Boolean))
				mType = TA_Type_Kind.TA_Type_Bool;
			else if (t == typeof(System.String))
				mType = TA_Type_Kind.TA_Type_UTF8;
			else if (t == typeof(System.IntPtr)) 
				mType = TA_Type_Kind.TA_Type_Ptr;
			else
				throw new TA_Exception((TA_Error)TA_ErrorKinds.TA_Err_ParameterInvalid);
		
		}
		/// <summary>
		/// Reads the kind as a 32-bit integer at offset 0, the type code at offset 4 and the value
		/// from offset 8; pOption must not be null.
		/// </summary>
		public unsafe TA_Option(NativeAPI.tagTA_Option* pOption) { 
			mOption = (TA_Option_Kind) (*(Int32*)pOption);
			mType = (TA_Type_Kind) (*(Int32*)((byte*)pOption + 4));

			switch (mType) {
			case TA_Type_Kind.TA_Type_Bool:
				// Only the single byte at offset 8 is tested, so any nonzero byte gives true.
				mValue = (*((byte*)pOption + 8) != 0) ? true : false;
				break;
			case TA_Type_Kind.TA_Type_SInt32:
				// The option kind is typed as a TA_Option_Kind, but for some options the integer
				// value is a TA_Option_Mode_Kind or a TA_Option_Feedback_Kind; otherwise it stays
				// a plain integer.
				switch (mOption) {
				case TA_Option_Kind.TA_Option_Ui_Mode:
					mValue = (TA_Option_Mode_Kind) (*(Int32*) ((byte*) pOption + 8));
					break;
				case TA_Option_Kind.TA_Option_Ui_Feedback:
					mValue = (TA_Option_Feedback_Kind)(*(Int32*)((byte*)pOption + 8));
					break;
				default:
					mValue = *(Int32*) ((byte*) pOption + 8);
					break;
				}
				break;
			case TA_Type_Kind.TA_Type_Ptr:
				// The full pointer is read, as wide as the process.
				mValue = *(IntPtr*)((Byte*)pOption + 8);
				break;
			case TA_Type_Kind.TA_Type_UTF8:
				// The address of offset 8 itself is handed to TA_String, so the text is read from
				// inside the record.
				sbyte* p2 = (sbyte*)((Byte*)pOption + 8);
				mValue = new TA_String(p2).ToString();
				break;
			default:
				throw new TA_Exception((TA_Error)TA_ErrorKinds.TA_Err_ParameterInvalid);

			}
		}

		public override string ToString() {
			return String.Format("{0}/{1} ({2})", Option, Type, AnyValueAsString);
		}

		public TA_Option_Kind Option { 
			get { return mOption; } 
		}
		public TA_Type_Kind Type {
			get { return mType; }
		}
		public Object Value {
			get { return mValue; } 
		}
		/// <summary>
		/// The setters leave Type unchanged, so the stored value should match it; each getter casts
		/// and throws InvalidCastException on a mismatch.
		/// </summary>
		public int IntValue { 
			get {return (int)mValue; }
			set { mValue = value;  }
		}
		public bool BoolValue { 
			get { return (bool)mValue;    }
			set { mValue = value; }
		}
		public string StrValue { 
			get { return (string)mValue; }
			set { mValue = value; }
		}
		public IntPtr PtrValue {
			get { return (IntPtr) mValue; }
			set { mValue = value; }
		}
		public String AnyValueAsString { 
			get {
				switch (mType) {
				case TA_Type_Kind.TA_Type_Bool:
					return BoolValue ? "true" : "false";
				case TA_Type_Kind.TA_Type_SInt32:
					// Mode and feedback values print by name, such as TA_Option_Mode_Verify
					// instead of 0.
					if (mValue.GetType().IsEnum)
						return Enum.GetName(mValue.GetType(), mValue);
					return IntValue.ToString();
				case TA_Type_Kind.TA_Type_Ptr:
					// A pointer of 0x1A2B prints as "1A2B".
					return String.Format("{0:X}", (long)this.PtrValue);
				case TA_Type_Kind.TA_Type_UTF8:
					return StrValue;
				}
				
				throw new TA_Exception((TA_Error) TA_ErrorKinds.TA_Err_Internal);
			}
		}
    }


}
