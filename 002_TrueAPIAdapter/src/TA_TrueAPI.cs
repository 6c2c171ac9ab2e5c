/*
 * Managed wrappers over the native API. TA_TrueAPI initializes the library with the global UI
 * event pointer and keeps the resulting context, CurrentIdentity asks that context for the current
 * user, and TA_Identity reads that user's properties as strings. Each call copies the stored
 * 32-bit handle into a native struct and turns a negative result into a TA_Exception.
 */
using System;
using TrueAPIAdapter.Events;

namespace TrueAPIAdapter
{
    public partial class TA_String
    {
        public static explicit operator string(TA_String ta_String)
        {
            // A null TA_String throws NullReferenceException here.
            return (ta_String.ToString());
        }
    }

    /// <summary>
    /// A handle of the API; a null handle converts to 0.
    /// </summary>
    public class TA_Handle
    {
        /// <summary>
        /// The raw handle is copied in at construction and never changed afterwards.
        /// </summary>
        protected UInt32 m_Handle;

        public TA_Handle(ref UInt32 ta_Handle)
        {
            m_Handle = ta_Handle;
        }

        public TA_Handle(TA_Handle ta_Handle)
        {
            // A null source gives a handle of 0 through the explicit conversion below.
            m_Handle = (UInt32)ta_Handle;
        }

        public UInt32 RawHandle
        {
            get { return m_Handle; }
        }

        public static explicit operator UInt32(TA_Handle ta_Handle)
        {
            return (ta_Handle != null) ? ta_Handle.m_Handle : 0;
        }
    }

    public class TA_Context : TA_Handle
    {
        public TA_Context(TA_Context ta_Context) : base(ta_Context) { }

        public TA_Context(ref UInt32 ta_Handle) : base(ref ta_Handle) { }
    }

    public class TA_Identity : TA_Handle
    {
        public TA_Identity(TA_Identity ta_Identity) : base(ta_Identity) { }

        public TA_Identity(ref UInt32 ta_Handle) : base(ref ta_Handle) { }

        /// <summary>
        /// Reads a property as UTF-8 text; a missing property throws TA_Exception (NoEntry).
        /// </summary>
        public unsafe string GetProperty(TA_Identity_Property property)
        {
            NativeAPI.TA_Identity id;
            id.Handle = m_Handle;
            int size = 0;
            // This first call passes no buffer and only asks for the size. BufferTooSmall is
            // expected here, and any other negative code throws.
            short err = NativeAPI.Module2.TA_Id_GetProperty(&id, property, null, &size);
            if (err < 0 && err != (short)TA_ErrorKinds.TA_Err_BufferTooSmall)
                throw new TA_Exception(err);
            sbyte[] value = new sbyte[size];
            // A size of 0 gives an empty array, and fixed then passes a null pointer.
            fixed (sbyte* p = value)
            {
                err = NativeAPI.Module2.TA_Id_GetProperty(&id, property, p, &size);
            }
            if (err < 0)
                throw new TA_Exception(err);
            return (string)new TA_String(value);
        }
    }

    /// <summary>
    /// Opens the API and registers the global UI event handler, so the service's dialogs reach
    /// the managed handlers.
    /// </summary>
    public class TA_TrueAPI : IDisposable
    {
        protected TA_Context mContext;

        public unsafe TA_TrueAPI()
        {
            NativeAPI.TA_Context ctx;
            ctx.Handle = 0;
            short err = NativeAPI.Module2.TA_Initialize(HandlerFactory.mGlobalEventPtr, &ctx);
            // On failure the constructor throws, so there is no object to dispose and no context
            // to terminate.
            if (err < 0)
                throw new TA_Exception(err);
            UInt32 h = ctx.Handle;
            mContext = new TA_Context(ref h);
        }

        public TA_Context Context
        {
            get { return mContext; }
        }

        /// <summary>
        /// The identity of the current user.
        /// </summary>
        public unsafe TA_Identity CurrentIdentity
        {
            get
            {
                NativeAPI.TA_Context ctx;
                ctx.Handle = mContext.RawHandle;
                NativeAPI.TA_Identity id;
                id.Handle = 0;
                // Each read asks the library again and returns a new TA_Identity; nothing is
                // cached.
                short err = NativeAPI.Module2.TA_Ctx_GetIdentity(&ctx, TA_Choice_Kind.TA_Current, &id);
                if (err < 0)
                    throw new TA_Exception(err);
                UInt32 h = id.Handle;
                return new TA_Identity(ref h);
            }
        }

        public unsafe void Dispose()
        {
            if (mContext == null)
                return;
            NativeAPI.TA_Context ctx;
            ctx.Handle = mContext.RawHandle;
            // The result of TA_Terminate is ignored. Clearing mContext makes a second Dispose
            // return at the null check, and Context returns null from then on.
            NativeAPI.Module2.TA_Terminate(&ctx);
            mContext = null;
        }
    }
}
