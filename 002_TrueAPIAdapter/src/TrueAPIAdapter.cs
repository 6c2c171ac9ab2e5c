/*
 * Wraps native text and error codes for managed callers. TA_String keeps text as a signed-byte
 * UTF-8 buffer, built from a .NET string, an existing sbyte array or a zero-terminated native
 * pointer, and decodes it back in ToString; implicit conversions let strings and sbyte arrays be
 * passed where a TA_String is expected. TA_Error holds a short code that can be read as a
 * TA_ErrorKinds value, as its enum name, or as a bool. TA_Exception uses that name as its message
 * and keeps the error together with a handled flag that callers can set.
 */
using System;
using System.Text;
using System.Data;
using System.Runtime.InteropServices;
using TrueAPIAdapter.NativeAPI;

namespace TrueAPIAdapter
{
    public partial class TA_String
    {            
        /// <summary>
        /// Holds the UTF-8 bytes reinterpreted as sbyte, with no trailing zero stored.
        /// </summary>
        public sbyte[] m_TA_String;

        public TA_String(string ta_String)
        {
            byte[] utf8StringBytes = null;
            System.Text.UTF8Encoding encoding = null;
            utf8StringBytes = null;
            encoding = new System.Text.UTF8Encoding();
            utf8StringBytes = encoding.GetBytes(ta_String);
            int byteCount = 0;
            // Each byte is cast to sbyte, so bytes above 127 become negative: 0xC3 is stored as
            // -61. ToString casts it back to 0xC3 before decoding.
            m_TA_String = new sbyte[utf8StringBytes.Length];
            foreach (byte aByte in utf8StringBytes)
            {
                m_TA_String[byteCount] = (sbyte)aByte;
                ++byteCount;
            }
        }
        
        /// <summary>
        /// Keeps the caller's array itself, so later changes to that array show up in this string.
        /// </summary>
        public TA_String(sbyte[] ta_String)
        {
            m_TA_String = ta_String;
        }

        public TA_String(TA_String ta_String)
        {
            // The sbyte[] conversion returns the other instance's field, so both instances share
            // one array.
            m_TA_String = (sbyte[]) ta_String;
        }

        unsafe public TA_String(sbyte* utf8String)
        {
            int byteCount = 0;

            // The pointer must address a zero-terminated buffer. The terminator is not copied, so
            // the bytes "ab\0" give a two-byte array.
            while (*(utf8String + byteCount) != 0)
            {
                ++byteCount;
            }
            m_TA_String = new sbyte[byteCount];
            for (int counter=0; counter<byteCount; ++counter)
            {
                m_TA_String[counter] = *(utf8String + counter);
            }
        }

        override public string ToString()
        {
            byte[] stringBytes = null;
            string utf16String = null;
            // An empty buffer returns "" directly instead of being decoded.
            if (m_TA_String.Length == 0)
            {
                utf16String = "";
            }
            else
            {
                stringBytes = new byte[m_TA_String.Length];      
                for (int counter=0; counter< m_TA_String.Length; ++counter )
                {
                    stringBytes[counter] = (byte)m_TA_String[counter];
                }            
                System.Text.UTF8Encoding  encoding = new System.Text.UTF8Encoding();            
                utf16String = encoding.GetString(stringBytes, 0, stringBytes.Length);
            }
            return (utf16String);
        }

        public static TA_String operator +(TA_String ta_left, TA_String ta_right)
        {
            return new TA_String((string)ta_left + (string) ta_right);
        }

        public static implicit operator sbyte[](TA_String ta_String)
        {
            return (ta_String.m_TA_String);
        }

        public static implicit operator TA_String(string ta_String)
        {
            return new TA_String(ta_String);
        }

        public static implicit operator TA_String(sbyte[] ta_String)
        {
            return new TA_String(ta_String);
        }
    }

    public class TA_Error
    {
        protected short m_TA_Error;

        public TA_Error(ref short ta_Error)
        {
            m_TA_Error = ta_Error;
        }

        public TA_Error(TA_Error ta_Error)
        {
            m_TA_Error = (short) ta_Error; 
        }

        public short Code
        {
            get {return(m_TA_Error);}
        }

        public TA_ErrorKinds Kind
        {
            get
            {
                // The cast succeeds even for codes that have no named TA_ErrorKinds member.
                return((TA_ErrorKinds) m_TA_Error);
            }
        }

        public static implicit operator TA_Error(TA_ErrorKinds ta_ErrorKind)
        {
            // A local copy is needed because the constructor takes the code by ref.
            short code = (short) ta_ErrorKind;
            return (new TA_Error(ref code));
        }
        public static implicit operator TA_Error(NativeAPI.TA_ErrorKinds ta_ErrorKind)
        {
            short code = (short) ta_ErrorKind;
            return (new TA_Error(ref code));
        }
        public static implicit operator short (TA_Error ta_Error)
        {
            return (ta_Error.m_TA_Error);
        }
        /// <summary>
        /// This is an ordinary static method named like the operator, and it takes a ref parameter;
        /// TA_Exception calls it explicitly.
        /// </summary>
        public static TA_Error op_Implicit(ref short ta_Error)
        {
            return (new TA_Error(ref ta_Error));
        }
        public static implicit operator string (TA_Error ta_Error)
        {
            TA_ErrorKinds ta_ErrorKind = (TA_ErrorKinds)ta_Error.m_TA_Error;
            // GetName returns null for a code with no named member, so the resulting string can be
            // null.
            return  System.Enum.GetName(ta_ErrorKind.GetType(), ta_ErrorKind);
        }
        [return : MarshalAs(UnmanagedType.U1)]
        public static implicit operator bool (TA_Error ta_Error)
        {
            // Zero is read as false. Any other code, positive or negative, is read as true.
            return (ta_Error.m_TA_Error != 0);
        }
    }
    
    public class TA_Exception : Exception
    {
        protected TA_Error mError;
        protected bool mbHandled;

        /// <summary>
        /// The exception message is the enum name of the code, taken through the string conversion.
        /// </summary>
        public TA_Exception(short err):base((string)new TA_Error(ref err))
        {
            mError = TA_Error.op_Implicit(ref err);
            mbHandled = false;
        }

        public TA_Exception(TA_Error err):base((string)err)
        {
            mError = err;
            mbHandled = false;
        }

        public TA_Error Error
        {
            get
            {
                return mError;
            }
        }

        public bool Handled
        {
            // Handled starts as false in both constructors, and only callers change it.
            [return : MarshalAs(UnmanagedType.U1)]
            get
            {
                return mbHandled;
            }
        
            [param : MarshalAs(UnmanagedType.U1)]
            set
            {
                mbHandled = value;
            }
        }        
    }
}
