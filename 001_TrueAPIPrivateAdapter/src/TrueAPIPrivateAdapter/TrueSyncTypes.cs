using System;

namespace TrueAPIPrivateAdapter
{
    namespace TrueSync
    {
        /// <summary>
        /// Object: the parameter is the TA_SyncObj about to be synchronized, false refuses it.
        /// Done: the parameter is the number of objects that failed.
        /// </summary>
        public enum TAP_SyncCallback
        {
            TA_SyncCallback_Object,
            TA_SyncCallback_Done
        }

        public enum TAP_SyncClass
        {
            TA_SyncClass_Summary,
            TA_SyncClass_All
        }

        /// <summary>
        /// Partial and the states after it need resolving.
        /// </summary>
        public enum TAP_SyncObjState
        {
            TA_SyncObjState_Unchanged,
            TA_SyncObjState_Modified,
            TA_SyncObjState_Partial,
            TA_SyncObjState_Failed
        }

        public delegate bool CallbackEventHandler(object sender, CallbackEventArgs e);

        public partial class TAP_SyncObjInfo
        {
            public unsafe UInt32 Flags
            {
                get { return mpNative->Flags; }
            }
        }

        public partial class TAP_SyncObj
        {
            /// <summary>
            /// Borrowed view of the client's info inside this record.
            /// </summary>
            public unsafe TAP_SyncObjInfo Client
            {
                get { return new TAP_SyncObjInfo(&mpNative->Client); }
            }
        }

        public partial class TAP_SyncObjArray
        {
            /// <summary>
            /// An owned copy of the counts for one class, or null when the array has none.
            /// </summary>
            public unsafe TAP_SyncClassInfo get_Info(TAP_SyncClass syncClass)
            {
                for (uint i = 0; mpNative != null && i < mpNative->InfoCount; i++)
                {
                    if (mpNative->Infos[i].Class == (int)syncClass)
                    {
                        NativeAPI.TA_SyncClassInfo* ptr = (NativeAPI.TA_SyncClassInfo*)NativeAPI.Module1.@new(20uL);
                        *ptr = mpNative->Infos[i];
                        TAP_SyncClassInfo info = new TAP_SyncClassInfo();
                        info.Reset(ptr);
                        return info;
                    }
                }
                return null;
            }
        }
    }
}
