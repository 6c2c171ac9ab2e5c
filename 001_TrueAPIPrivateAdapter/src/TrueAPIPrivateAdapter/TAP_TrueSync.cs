/*
 * Wraps the native sync API. TAP_TrueSync.Open creates a TAP_SyncSession, which registers itself
 * in a static table under an integer key. That key is passed to TA_Sync_Open as the callback
 * context, so a native callback can be routed back to its session through Find. A session then
 * runs Analyze to obtain a native object array, Synchronize on that array, and Free to end it;
 * Dispose calls Free if the session is still open. The info, object and array classes read fields
 * straight out of native structs through the pointers held by their handle base classes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeAPI;
using TrueAPIAdapter;

namespace TrueAPIPrivateAdapter
{
    namespace TrueSync
    {
        public partial class TAP_SyncObjInfo : SyncObjInfoHandle
        {
            /// <summary>
            /// The object is built on a zeroed native block that it owns. If InitZero throws, b
            /// stays false and the finally block releases whatever the base already holds before
            /// the exception leaves the constructor.
            /// </summary>
            public TAP_SyncObjInfo() : base()
            {
                bool b = false;
                try
                {
                    InitZero();
                    b = true;
                }
                finally
                {
                    if (!b) { base.Dispose(true); }
                }
            }
            
            /// <summary>
            /// Borrows a struct owned elsewhere: passing false means Dispose and Reset never delete
            /// it.
            /// </summary>
            public unsafe TAP_SyncObjInfo(NativeAPI.TA_SyncObjInfo* pNative) : base(pNative, false)
            {}

            public unsafe TAP_SyncObjState State
            {
                // The state is the first int of the native struct, cast to the enum.
                get { return (TAP_SyncObjState)(*(int*)mpNative); }
            }

            /// <summary>
            /// Tests the bit of value 4 in Flags, while IsMissing tests the bit of value 8. For
            /// example, Flags 12 makes both true, and Flags 0 makes both false.
            /// </summary>
            public bool IsNew
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get {return (Flags & 4u) != 0;}
            }

            public bool IsMissing
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get { return (Flags & 8u) != 0; }
            }
        }

        public partial class TAP_SyncObj : SyncObjHandle
        {
            public TAP_SyncObj()
                : base()
            {
                bool b = false;
                try
                {
                    InitZero();
                    b = true;
                }
                finally
                {
                    if (!b) { base.Dispose(true); }
                }
            }

            public unsafe TAP_SyncObj(NativeAPI.TA_SyncObj* pNative)
                : base(pNative, false)
            { }

            public unsafe Int32 Id
            {
                // The id is the first int of the native object struct.
                get { return *(int*)mpNative; }
            }

            /// <summary>
            /// True for Partial and for every state whose enum value is above it, so the numeric
            /// order of TAP_SyncObjState decides the result.
            /// </summary>
            public bool NeedsResolve
            {
                [return: MarshalAs(UnmanagedType.U1)] 
                get { return Client.State >= TAP_SyncObjState.TA_SyncObjState_Partial; }
            }
        }

        public class TAP_SyncClassInfo : SyncClassInfoHandle
        {
            public unsafe TAP_SyncClass Class
            {
                // The class is the first int of the native class-info struct, cast to the enum.
                get { return (TAP_SyncClass)(*(int*)mpNative); }
            }
        }

        public partial class TAP_SyncObjArray : SyncObjArrayHandle
        {
            /// <summary>
            /// Uses the same zero-fill and failure cleanup as TAP_SyncObjInfo, with the array-sized
            /// block.
            /// </summary>
            public TAP_SyncObjArray()
                : base()
            {
                bool b = false;
                try
                {
                    InitZero();
                    b = true;
                }
                finally
                {
                    if (!b) { base.Dispose(true); }
                }
            }

            public unsafe TAP_SyncObjArray(NativeAPI.TA_SyncObjArray* pNative)
                : base(pNative, false)
            { }

            public TAP_SyncClassInfo Summary
            {
                get { return get_Info(TAP_SyncClass.TA_SyncClass_Summary); }
            }

            /// <summary>
            /// Webcards returns the info that get_Info gives for TA_SyncClass_All.
            /// </summary>
            public TAP_SyncClassInfo Webcards
            {
                get { return get_Info(TAP_SyncClass.TA_SyncClass_All); }
            }
        }

        /// <summary>
        /// Carries the callback kind and its raw parameter. The parameter is passed on unconverted.
        /// </summary>
        public class CallbackEventArgs : EventArgs
        {
            private TAP_SyncCallback mType;
            private IntPtr mParam;

            public CallbackEventArgs(TAP_SyncCallback type, IntPtr param)
            {
                mType = type;
                mParam = param;
            }

            public TAP_SyncCallback Type { get { return mType; } }
            public IntPtr Param { get { return mParam; } }
        }

        public class TAP_SyncSession : IDisposable
        {
            /// <summary>
            /// Keys come from this counter. The first session gets 0, the next 1, and so on, and a
            /// key is never handed out again after its session is freed.
            /// </summary>
            private static int mLastKey = 0;
            /// <summary>
            /// Maps each live session's Key to the session, so Find can resolve the context value
            /// that comes back from native code. Free removes the entry.
            /// </summary>
            private static readonly Dictionary<IntPtr, TAP_SyncSession> mSessions = new Dictionary<IntPtr, TAP_SyncSession>();
            /// <summary>
            /// Native session handle. A value of 0 means the session is not yet opened or already
            /// freed, and Dispose then skips Free.
            /// </summary>
            private UInt32 mSession;
            private int mKey;

            /// <summary>
            /// Registers itself before any native call, so its Key is valid as soon as the object
            /// exists. Dictionary.Add throws ArgumentException if the key is already present.
            /// </summary>
            public TAP_SyncSession(UInt32 session, CallbackEventHandler callback)
            {
                mSession = session;
                mKey = mLastKey;
                mLastKey = mLastKey + 1;
                mSessions.Add(new IntPtr(mKey), this);

                if (callback != null)
                {
                    this.Callback += callback;
                }
            }

            /// <summary>
            /// Open builds the session with handle 0 and stores the real handle here once
            /// TA_Sync_Open has succeeded.
            /// </summary>
            public void SetSession(UInt32 session)
            {
                mSession = session;
            }

            private void DisposeManaged()
            {
                // Free is called with no array, so TA_Sync_Free receives a null pointer.
                TAP_SyncObjArray objects = null;
                if (mSession != 0)
                {
                    Free(ref objects);
                }
            }

            private void DisposeUnmanaged()
            {
                TAP_SyncObjArray objects = null;
                if (mSession != 0)
                {
                    Free(ref objects);
                }
            }

            public event CallbackEventHandler Callback;

            [return: MarshalAs(UnmanagedType.U1)]
            public virtual bool OnCallback(CallbackEventArgs e)
            {
                // With no subscriber the callback reports false. With several subscribers, the
                // multicast delegate returns the last handler's result.
                return Callback != null ? Callback(this, e) : false;
            }
            
            /// <summary>
            /// Builds the native array of the objects to synchronize; the session owns it until Free.
            /// </summary>
            public unsafe TAP_SyncObjArray Analyze(TAP_SyncClass syncClass)
            {
                NativeAPI.TA_SyncObjArray* pObjects = null;
                // The native call fills pObjects. The wrapper is built without ownership, so
                // disposing it never deletes the array.
                Int16 nRetVal = NativeAPI.Module1.TA_Sync_Analyze(mSession, &pObjects, (UInt32)syncClass);
                if (nRetVal < 0)
                {
                    throw new TA_Exception(nRetVal);
                }
                return new TAP_SyncObjArray(pObjects);
            }

            [return: MarshalAs(UnmanagedType.U1)]
            public unsafe bool Synchronize(TAP_SyncObjArray objects)
            {
                bool bRetVal;
                Int16 nRetVal;
                NativeAPI.TA_SyncObjArray* pObjects = objects.GetPtr();
                
                nRetVal = NativeAPI.Module1.TA_Sync_Synchronize(mSession, pObjects);
                // The partial-failure code returns false instead of throwing. Any other negative
                // code throws, and zero or above returns true.
                if (nRetVal < 0)
                {
                    if (nRetVal == (short)TA_ErrorKinds.TA_Err_SyncPartialFailure)
                    {
                        bRetVal = false;
                    }
                    else
                    {
                        throw new TA_Exception(nRetVal);
                    }
                }
                else
                {
                    bRetVal = true;
                }

                return bRetVal;
            }

            public unsafe void Free(ref TAP_SyncObjArray objects)
            {
                Int16 nRetVal;
                // A null wrapper is sent as a null pointer.
                NativeAPI.TA_SyncObjArray* pObjects = objects != null ? objects.GetPtr() : null;

                nRetVal = NativeAPI.Module1.TA_Sync_Free(mSession, pObjects);
                // These steps run only on success: the session leaves the registry, its handle
                // becomes 0 so a later Dispose does nothing, and the caller's reference is
                // cleared. On failure, all of these stay as they were and the error is thrown.
                if (nRetVal >= 0)
                {
                    mSessions.Remove(this.Key);
                    mSession = 0;
                    objects = null;
                }
                else
                {
                    throw new TA_Exception(nRetVal);
                }
            } 

            public UInt32 ID
            {
                get { return mSession; }
            }

            public IntPtr Key
            {
                get
                {
                    return new IntPtr(mKey);
                }
            }

            /// <summary>
            /// Returns null for an unknown or already freed key instead of throwing.
            /// </summary>
            public static TAP_SyncSession Find(IntPtr key)
            {
                TAP_SyncSession retVal;
                retVal = null;
                mSessions.TryGetValue(key, out retVal);
                return retVal;
            }


            /// <summary>
            /// Both branches call Free when the session is open, so cleanup is the same for either
            /// value of disposing.
            /// </summary>
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    DisposeManaged();
                }
                else
                {
                    DisposeUnmanaged();
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }
        }
        public class TAP_TrueSync
        {
            private TAP_Identity mIdentity;

            public TAP_TrueSync(TAP_Identity identity)
            {
                mIdentity = identity;
            }

            /// <summary>
            /// Opens a sync session of the identity; the service reaches the session's Callback
            /// through Module1.DispatchSyncCallback, keyed by the session's Key.
            /// </summary>
            public unsafe TAP_SyncSession Open(CallbackEventHandler callback)
            {
                // The session is created with handle 0 so that its Key already exists to pass as
                // the callback context. The key's integer value is cast directly to the void*
                // argument, so the first session passes 0.
                TAP_SyncSession session = new TAP_SyncSession(0, callback);
                TrueAPIAdapter.NativeAPI.TA_Identity id;
                id.Handle = mIdentity.RawHandle;
                UInt32 h = 0;
                Int16 nRetVal = NativeAPI.Module1.TA_Sync_Open(&id, NativeAPI.Module1.mSyncCallbackPtr, (void*)session.Key, &h);
                if (nRetVal < 0)
                {
                    throw new TA_Exception(nRetVal);
                }
                // Reached only when the open succeeded; the native handle written into h now
                // becomes the session's ID.
                session.SetSession(h);
                return session;
            }
        }
        
        }
}
