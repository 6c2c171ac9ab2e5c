using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TrueAPIAdapter.Events;

#pragma warning disable 1591

namespace TrueAPIAdapter.Events {
    /// <summary>
    /// One factory per context handle, kept in a static map; a null context registers under handle
    /// 0 as the fallback factory.
    /// </summary>
    public abstract class HandlerFactory {
        public HandlerFactory(TA_Context context) {
            mContext = context;
            UInt32 h = ((UInt32)(TA_Handle) context != 0) ? context.RawHandle : 0;
            // A second factory for the same handle replaces the first in the map.
            mFactoryMap[h] = this;
        }

        /// <summary>
        /// Removes this factory so no further events are routed to it; handlers it created stay in
        /// its own map.
        /// </summary>
        public virtual void Finish() {
            UInt32 h = ((UInt32)(TA_Handle) mContext != 0) ? mContext.RawHandle : 0;
            HandlerFactory current;
            if (mFactoryMap.TryGetValue(h, out current) && current == this)
                mFactoryMap.Remove(h);
        }

        public TA_Context Context {
            get { return mContext; }
        }

        public unsafe IntPtr DefaultActionPtr {
            get { return mGlobalActionPtr; }
        }

        public abstract Handler CreateHandler(UInt32 contextHandle, IntPtr eventContext, IntPtr fnSendAction);

        public virtual bool InterceptsActions() { return false; }

        /// <summary>
        /// Native event callback: finds the factory by context handle, then the handler by event
        /// context, and returns 0 or a negative error code.
        /// </summary>
        public unsafe static Int16 GlobalEventHandler(NativeAPI.TA_Context* pContext, void* pEventContext,
                                                            NativeAPI.TA_Event_Kind eventKind, NativeAPI.tagTA_Option *pOption) {
            HandlerFactory f = null;
            Handler h = null;
            TA_Option option = null;

            f = null;
            // Get the handler factory...if we get it from this TA_Context, fine
            // but if not, then we have to try the TA_Context 0/null, and if we
            // don't get that, we can't handle event.
            if (!mFactoryMap.TryGetValue((UInt32)(*(Int32*)pContext), out f)) 
                mFactoryMap.TryGetValue(0, out f);

            if (f == null)
                return (short)TA_ErrorKinds.TA_Err_NoEntry;
    
            // We need the instance of the handler that maps to this event context.  Try to get the
            // information from the hash map keyed off the event context, and if not found on a
            // prepare event then create a handler instance and put it in the hash map.
            h = null;
            bool bIsFirstActionReceiver = false;
            IntPtr ec = new IntPtr(pEventContext);
            if (!f.mHandlerMap.TryGetValue(ec, out h)) {
                // A handler is only created on a Prepare event whose option is absent or
                // pointer-typed; any other first event gets NoEntry.
                if (eventKind == NativeAPI.TA_Event_Kind.TA_Event_Ui_Prepare && (pOption == null || *(Int32*)((System.Byte*)pOption + 4) == (Int32)TA_Type_Kind.TA_Type_Ptr)) {
                    // The pointer at offset 8 is the API's action sender for this dialog.
                    void *pfnaToSend = (pOption != null) ? *((void**)((System.Byte*)pOption + /* offset of value in option */ 8)) : null;
                    IntPtr pfnToSend = new IntPtr(pfnaToSend);
                    ec = new IntPtr(pEventContext);
                    // Only a factory that intercepts actions and got a nonzero sender swaps in the
                    // global action pointer below.
                    bIsFirstActionReceiver = f.InterceptsActions() && (pfnToSend != IntPtr.Zero) ? true : false;
                    h = f.CreateHandler((UInt32)(*(Int32*)pContext), ec, pfnToSend);
                    // Keyed by event context, so a later event on the same dialog reaches the same
                    // handler.
                    f.mHandlerMap.Add(ec, h);
                }
            }
            if (h == null) {
                return (short)TA_ErrorKinds.TA_Err_NoEntry;
            }

            try {
                option = ((pOption != null) ? new TA_Option(pOption) : null);

                // If the factory intercepts actions, the handler gets the global action handler
                // in the option in place of the API's action sender.

                if (bIsFirstActionReceiver) {
                    // Replaces the API's sender in the managed copy only; the native option keeps
                    // its value.
                    option.PtrValue = f.DefaultActionPtr;
                }
                ec = new IntPtr(pEventContext);
                
                h.OnEvent(ec, (Events.TA_Event_Kind) eventKind, option);
            } catch(TrueAPIAdapter.TA_Exception caughtTex) {
                // The handler's error code goes back to the API; state updates below are skipped
                // for this event.
                return caughtTex.Error.Code;
            }

            // Mark the handler as running once the dialog is shown.
            if (eventKind == NativeAPI.TA_Event_Kind.TA_Event_Ui_Show) 
                h.IsRunning = true;
            // When otherwise terminated, remove the associated instance from the hash.
            if (eventKind == NativeAPI.TA_Event_Kind.TA_Event_Ui_End) {
                h.IsRunning = false;
                ec = new IntPtr(pEventContext);
                // After End the event context is forgotten, so a reused address needs a new
                // Prepare.
                f.mHandlerMap.Remove(ec);
            }
            return 0;
        }       // end of global event handler

        /// <summary>
        /// Native action callback: searches every factory for the dialog's handler; actions for an
        /// unknown context are ignored.
        /// </summary>
        public unsafe static void GlobalActionHandler(void *pEventContext, NativeAPI.tagTA_Option *pOption, SByte bTerminate) { 
            Handler h = null;

            h = null;

            // Look in all the factories for the event context
            foreach (HandlerFactory hf in mFactoryMap.Values) {
                IntPtr ec = new IntPtr(pEventContext);
                if (hf.mHandlerMap.TryGetValue(ec, out h)) {
                    h.OnAction(new TA_Option(pOption), (bTerminate != 0) ? true : false);
                    break;
                }
            }
            
        }

        public System.Collections.Generic.Dictionary<IntPtr, Handler>.ValueCollection Handlers {
            get { return mHandlerMap.Values;  }
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate void ActionHandlerCallback(void* pEventContext, NativeAPI.tagTA_Option* pOption, SByte bTerminate);

        /// <summary>
        /// Static field keeps the delegate alive so the native pointer taken from it stays valid.
        /// </summary>
        private static unsafe readonly ActionHandlerCallback mActionHandler = new ActionHandlerCallback(GlobalActionHandler);
        internal static readonly IntPtr mGlobalActionPtr = Marshal.GetFunctionPointerForDelegate(mActionHandler);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate Int16 EventHandlerCallback(NativeAPI.TA_Context* pContext, void* pEventContext, NativeAPI.TA_Event_Kind eventKind, NativeAPI.tagTA_Option* pOption);

        /// <summary>
        /// Kept alive like the action handler; TA_TrueAPI registers it with the API when it opens.
        /// </summary>
        private static unsafe readonly EventHandlerCallback mEventHandler = new EventHandlerCallback(GlobalEventHandler);
        internal static readonly IntPtr mGlobalEventPtr = Marshal.GetFunctionPointerForDelegate(mEventHandler);

        protected static readonly System.Collections.Generic.Dictionary<UInt32, HandlerFactory> mFactoryMap = new Dictionary<uint, HandlerFactory>();
        protected readonly System.Collections.Generic.Dictionary<IntPtr, Handler> mHandlerMap = new Dictionary<IntPtr, Handler>();
        protected TA_Context mContext;
    }
}
