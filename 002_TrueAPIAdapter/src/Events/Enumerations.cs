#pragma warning disable 1591



namespace TrueAPIAdapter.Events {
	/// <summary>
	/// These are the event kinds we receive in an event handling
	/// callback using the API.
	/// </summary>
	/// 
	public enum TA_Event_Kind : int {
		/// <summary>
		/// Preparation of event; used when the dialog is still hidden
		/// </summary>
		/// 
		TA_Event_Ui_Prepare,

		/// <summary>
		/// Notification that an option of the event has been changed
		/// </summary>
		/// 
		TA_Event_Ui_Set_Option,

		/// <summary>
		/// The dialog is visible; the user can take action
		/// </summary>
		/// 
		TA_Event_Ui_Show,

		/// <summary>
		/// The event triggered needs to terminate.
		/// </summary>
		/// 
		TA_Event_Ui_End,
	}


	/// <summary>
	/// The kinds of option passed with an event or an action.
	/// </summary>
	/// 
	public enum TA_Option_Kind {
        /// <summary>
        /// Values count up from 0 and must match the API's option codes; Mode is 1 and Feedback 4.
        /// </summary>
        TA_Option_Ui_Result,
        TA_Option_Ui_Mode,
        TA_Option_Ui_Password,
        TA_Option_Ui_Biometry,
        TA_Option_Ui_Feedback,
        TA_Option_Ui_Card_Entry,
        TA_Option_Ui_Card_Password,
        TA_Option_Ui_Card_DontShow,
        TA_Option_Ui_Card_Bypass,
        TA_Option_Ui_NotAgain,
        TA_Option_Ui_Later,
        TA_Option_Ui_PropertyRead,
        TA_Option_Ui_DialogHwnd,
        TA_Option_Ui_Active,
        TA_Option_Ui_Vip_Discovery,
        TA_Option_Ui_Plugin_Entry,
        TA_Option_Ui_Plugin_Name,
        TA_Option_Ui_Plugin_Description,
        TA_Option_Ui_Plugin_Icon,
        TA_Option_None = -1
    }

    /// <summary>
    /// This enumeration is a kind of list of modes in which the UI dialog can be placed to set its
    /// algorithms and strategies accordingly.
    /// </summary>
    public enum TA_Option_Mode_Kind
    {
        /// <summary>
        /// Stored in an option whose kind is Ui_Mode; values count from 0.
        /// </summary>
        TA_Option_Mode_Verify,
        TA_Option_Mode_Save_Password,
        TA_Option_Mode_Discovery,
        TA_Option_Mode_SelectPlugin,
        TA_Option_Mode_Enroll,
        TA_Option_Mode_None = -1
    }

    /// <summary>
    /// The feedback given to the user by the UI dialog.
    /// </summary>
    public enum TA_Option_Feedback_Kind {
        /// <summary>
        /// Stored in an option whose kind is Ui_Feedback; values count from 0.
        /// </summary>
        TA_Option_Feedback_PutFinger,
        TA_Option_Feedback_LiftFinger,
        TA_Option_Feedback_TooHigh,
        TA_Option_Feedback_TooLow,
        TA_Option_Feedback_TooLeft,
        TA_Option_Feedback_TooRight,
        TA_Option_Feedback_TooFast,
        TA_Option_Feedback_TooSlow,
        TA_Option_Feedback_PoorQuality,
        TA_Option_Feedback_TooSkewed,
        TA_Option_Feedback_TooShort,
        TA_Option_Feedback_NoMatch,
        TA_Option_Feedback_MergeFailure,
        TA_Option_Feedback_BadPassword,
        TA_Option_Feedback_Finished,
        TA_Option_Feedback_AlreadyEnrolled,
        TA_Option_Feedback_None = -1
    }
}
