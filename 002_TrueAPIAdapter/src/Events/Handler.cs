#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;


namespace TrueAPIAdapter.Events {
	/// <summary>
	/// abstract base class for user specified event handler functions.  The event
	/// handlers will typically be a standard in event accepter that must be one of
	/// the plug-ins in one of the sub systems, for example <see cref="MatchOnCard.CardVerifier"/>.
	/// </summary>
	/// 
	public abstract partial class Handler {
        protected TA_Context mContext;
        protected IntPtr mEventContext;
        protected bool mbRunning; 

		/// <summary>
		/// Called for each UI event of the dialog this handler serves; a TA_Exception thrown here
		/// becomes the error code returned to the API.
		/// </summary>
		public abstract void OnEvent(IntPtr eventContext, TA_Event_Kind eventKind, TA_Option option);

		/// <summary>
		/// The <see cref="TA_Context"/> of this handler.
		/// </summary>
		/// 
		public TA_Context Context { get { return mContext; } }

		public IntPtr EventContext { get { return mEventContext; } }

        public bool IsRunning { get { return mbRunning; }  set { mbRunning = value; } }

        /// <summary>
        /// True when no action sender was given or it equals the global action handler, meaning
        /// actions reach managed code before the API.
        /// </summary>
        public unsafe bool IsFirstActionReceiver { 
            get {
                return ((mfnSendAction == null || new IntPtr((void*)mfnSendAction) == HandlerFactory.mGlobalActionPtr) ? true : false);
             }
        }

    }
}
