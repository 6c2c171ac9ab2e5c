/*
 * Wraps native sync structs in four handle classes that share one pattern: a raw pointer plus an
 * mbAttached flag saying whether this wrapper must delete it. Reset(ptr) deletes the current
 * struct only when attached, then stores ptr and marks it attached when it is non-null, so every
 * pointer set through Reset is owned. A pointer passed to a constructor is owned only when bAttach
 * is true. InitZero allocates a zeroed block of the struct's size and hands it to Reset, and
 * Dispose(true) releases through Reset(null), leaving a null, unattached pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace TrueAPIPrivateAdapter
{
    namespace TrueSync
    {
        public class SyncObjInfoHandle : IDisposable
        {
            protected unsafe NativeAPI.TA_SyncObjInfo* mpNative;
            /// <summary>
            /// True when Reset or Dispose must delete mpNative; false for borrowed or null
            /// pointers.
            /// </summary>
            protected bool mbAttached;

            /// <summary>
            /// bAttach decides ownership: with true the wrapper deletes ptr on Reset or Dispose,
            /// and with false it only reads it.
            /// </summary>
            public unsafe SyncObjInfoHandle(NativeAPI.TA_SyncObjInfo* ptr, [MarshalAs(UnmanagedType.U1)] bool bAttach)
            {
                this.mpNative = ptr;
                this.mbAttached = bAttach;
            }

            public unsafe SyncObjInfoHandle()
            {
                this.mpNative = null;
                this.mbAttached = false;
            }

            private void Release()
            {
                Reset();
            }

            /// <summary>
            /// For example, a wrapper made with bAttach false that is then given a fresh block
            /// leaves the borrowed struct alone and owns only the new block.
            /// </summary>
            public unsafe void Reset(NativeAPI.TA_SyncObjInfo* ptr)
            {
                if (this.mbAttached)
                {
                    NativeAPI.Module1.delete(this.mpNative);
                }
                this.mpNative = ptr;
                this.mbAttached = ptr != null;
            }

            public unsafe void Reset()
            {
                Reset(null);
            }

            /// <summary>
            /// Allocates 16 bytes, zero-fills them and takes ownership through Reset. Any struct
            /// held before is deleted first if it was owned.
            /// </summary>
            protected unsafe void InitZero()
            {
                NativeAPI.TA_SyncObjInfo* ptr = (NativeAPI.TA_SyncObjInfo*)NativeAPI.Module1.@new(16uL);
                NativeAPI.Module1.memset(ptr, 0, 16uL);
                Reset(ptr);
            }

            /// <summary>
            /// Only the true path releases anything; a call with false leaves the struct in place.
            /// </summary>
            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Follows the same ownership rules as SyncObjInfoHandle, for a 44-byte object struct.
        /// </summary>
        public class SyncObjHandle : IDisposable
        {
            protected unsafe NativeAPI.TA_SyncObj* mpNative;
            protected bool mbAttached;

            public unsafe SyncObjHandle(NativeAPI.TA_SyncObj* ptr, [MarshalAs(UnmanagedType.U1)] bool bAttach)
            {
                this.mpNative = ptr;
                this.mbAttached = bAttach;
            }

            public unsafe SyncObjHandle()
            {
                this.mpNative = null;
                this.mbAttached = false;
            }

            private void Release()
            {
                Reset();
            }

            public unsafe void Reset(NativeAPI.TA_SyncObj* ptr)
            {
                if (this.mbAttached)
                {
                    NativeAPI.Module1.delete(this.mpNative);
                }
                this.mpNative = ptr;
                this.mbAttached = ptr != null;
            }

            public unsafe void Reset()
            {
                Reset(null);
            }

            protected unsafe void InitZero()
            {
                // A freshly zeroed block of 44 bytes, owned once Reset stores it.
                NativeAPI.TA_SyncObj* ptr = (NativeAPI.TA_SyncObj*)NativeAPI.Module1.@new(44uL);
                NativeAPI.Module1.memset(ptr, 0, 44uL);
                Reset(ptr);
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Has no pointer constructor. Among this class's own members, only Reset and InitZero set
        /// a non-null pointer, and both mark it owned.
        /// </summary>
        public class SyncClassInfoHandle : IDisposable
        {
            protected unsafe NativeAPI.TA_SyncClassInfo* mpNative;
            protected bool mbAttached;
            public unsafe SyncClassInfoHandle()
            {
                this.mpNative = null;
                this.mbAttached = false;
            }

            private void Release()
            {
                Reset();
            }

            public unsafe void Reset(NativeAPI.TA_SyncClassInfo* ptr)
            {
                if (this.mbAttached)
                {
                    NativeAPI.Module1.delete(this.mpNative);
                }
                this.mpNative = ptr;
                this.mbAttached = ptr != null;
            }

            public unsafe void Reset()
            {
                Reset(null);
            }

            protected unsafe void InitZero()
            {
                // A 20-byte zeroed block, deleted by a later Reset or by Dispose.
                NativeAPI.TA_SyncClassInfo* ptr = (NativeAPI.TA_SyncClassInfo*)NativeAPI.Module1.@new(20uL);
                NativeAPI.Module1.memset(ptr, 0, 20uL);
                Reset(ptr);
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Follows the same ownership rules, for a 40-byte array struct.
        /// </summary>
        public class SyncObjArrayHandle : IDisposable
        {
            protected unsafe NativeAPI.TA_SyncObjArray* mpNative;
            protected bool mbAttached;

            public unsafe SyncObjArrayHandle(NativeAPI.TA_SyncObjArray* ptr, [MarshalAs(UnmanagedType.U1)] bool bAttach)
            {
                this.mpNative = ptr;
                this.mbAttached = bAttach;
            }

            public unsafe SyncObjArrayHandle()
            {
                this.mpNative = null;
                this.mbAttached = false;
            }

            private void Release()
            {
                Reset();
            }

            /// <summary>
            /// Returns the raw pointer without changing ownership. It stays valid only until Reset
            /// or Dispose replaces or deletes an owned struct.
            /// </summary>
            public unsafe NativeAPI.TA_SyncObjArray* GetPtr()
            {
                return this.mpNative;
            }

            public unsafe void Reset(NativeAPI.TA_SyncObjArray* ptr)
            {
                if (this.mbAttached)
                {
                    NativeAPI.Module1.delete(this.mpNative);
                }
                this.mpNative = ptr;
                this.mbAttached = ptr != null;
            }

            public unsafe void Reset()
            {
                Reset(null);
            }

            protected unsafe void InitZero()
            {
                // Allocates and zero-fills 40 bytes before Reset takes ownership of them.
                NativeAPI.TA_SyncObjArray* ptr = (NativeAPI.TA_SyncObjArray*)NativeAPI.Module1.@new(40uL);
                NativeAPI.Module1.memset(ptr, 0, 40uL);
                Reset(ptr);
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    Release();
                }
            }

            public void Dispose()
            {
                Dispose(disposing: true);
                System.GC.SuppressFinalize(this);
            }
        }
    }
}
