/*
 * Extends the adapter's API object with identity creation. The name is converted through TA_String
 * and passed to the native TA_CreateIdentity under this instance's context handle, and the native
 * handle that comes back is wrapped in a TAP_Identity.
 */
using TrueAPIAdapter;
using NativeAPI;
using System.Security;

namespace TrueAPIPrivateAdapter
{
    public class TAP_TrueAPI : TA_TrueAPI
    {
        public TAP_TrueAPI() : base()
        {}

        /// <summary>
        /// Creates an identity; the service shows its enrollment dialog through the registered
        /// handlers first.
        /// </summary>
        public unsafe TAP_Identity CreateIdentity(string name)
        {
            // The "\0" is appended so the native side receives a null-terminated signed-byte
            // string.
            sbyte[] bytes = new TA_String(name + "\0");
            TrueAPIAdapter.NativeAPI.TA_Context ctx;
            ctx.Handle = mContext.RawHandle;
            TrueAPIAdapter.NativeAPI.TA_Identity id;
            id.Handle = 0;
            short err;
            // Pinning the array stops it from moving while the native call reads it through p.
            fixed (sbyte* p = bytes)
            {
                err = NativeAPI.Module1.TA_CreateIdentity(&ctx, p, &id);
            }
            // A negative code throws, and no identity object is built.
            if (err < 0)
                throw new TA_Exception(err);
            uint h = id.Handle;
            return new TAP_Identity(ref h);
        }
    }
}
