/*
 * Wraps the native BioLayConvert fingerprint layer for the UI: it starts and cancels enrollments,
 * removes enrolled fingers, reports which fingers are enrolled and checks whether a sensor is
 * attached. The static constructor stores the conversation and database callbacks in static fields
 * and registers the database one, so the first use of any member sets that up. DoEnrolment passes
 * ConversationCallback to CreateEnrollment. The native side then calls it with swipe quality,
 * action requests and operation results, which become static events, a progress percentage and, on
 * a credential request, a password dialog run through the WPF dispatcher. Static fields carry
 * state between these calls: the swipe message, the good swipe count, the last percent, the
 * password handoff and the cached enrolled-finger list.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TrueSuite.Util
{
    static class Enrollment
    {
        static private System.Windows.Forms.Timer UnRegisterEventCallbackTimer = new System.Windows.Forms.Timer();

        // Define the delegate and event
        public delegate void EnrollmentStarted();
        /// <summary>
        /// Raised from ConversationCallback when the native layer reports that the operation has
        /// started; handlers run on the thread that calls ConversationCallback.
        /// </summary>
        public static event EnrollmentStarted OnEnrollmentStarted;

        public delegate void EnrollmentProgress(int percent, string status);
        public static event EnrollmentProgress OnEnrollmentProgress;

        public delegate void EnrollmentCompleted(EnrollReslt success);
        /// <summary>
        /// Raised from three places: ConversationCallback on enrollment success,
        /// ConversationCallback on operation end with a mapped result, and CancelEnrollment with
        /// Cancelled.
        /// </summary>
        public static event EnrollmentCompleted OnEnrollmentCompleted;

        public delegate void ShortcutListChanged();
        /// <summary>
        /// Raised by DSEventCallback for shortcut-type database events.
        /// </summary>
        public static event ShortcutListChanged OnShortcutListChanged;

        public enum EnrollReslt
        {
            Success = 0,
            Cancelled = 1,
            Duplicate = 2,
            Failed = 3,
            ThreeBadSwipes = 4,
            BiometricNotAllowed = 5
        }

        static private int EnrollResult = 0;
        static private int _BadSwipe = 0;
        static public IntPtr _pVid = IntPtr.Zero;

        /// <summary>
        /// Held in static fields so the delegates handed to native code stay reachable and are not
        /// collected while the native layer may still call them.
        /// </summary>
        static BioLayConvert.ConversationCallbackDelegate _enrollCallback;
        /// <summary>
        /// Cache of enrolled finger indexes filled by IsFingerEnrolled; its ten slots are also the
        /// capacity passed to GetEnrollment.
        /// </summary>
        static BioLayConvert.teTM_FINGER_INDEX[] m_FingerIndex = new BioLayConvert.teTM_FINGER_INDEX[10];
        /// <summary>
        /// Number of valid entries in m_FingerIndex, as reported by the last GetEnrollment read.
        /// </summary>
        static private int m_FingerCount = 0;
        static private BioLayConvert.DatabaseEventProcDelegate dsCallback;

        /// <summary>
        /// IsEmptyWindowsPassword calls this with an empty password and takes a return of 0 to mean
        /// that password was accepted.
        /// </summary>
        [DllImport("EnumWindowsUsers.dll")]
        static extern int VerifyLocalWindowsUserPassword(
        [MarshalAs(UnmanagedType.LPWStr)] string userName,
        [MarshalAs(UnmanagedType.LPWStr)] string password);

        /// <summary>
        /// Runs once before the first access to any member of the class, so the database event
        /// handler is registered before any enrollment begins; the registration passes a null
        /// caller context.
        /// </summary>
        static Enrollment()
        {
            _enrollCallback = ConversationCallback;

            dsCallback= DSEventCallback;
            BioLayConvert.RegisterDsEventProc(IntPtr.Zero, dsCallback);
        }

        /// <summary>
        /// Only shortcut events are forwarded, as OnShortcutListChanged; the caller context, uiKind
        /// and every other event type are ignored.
        /// </summary>
        public static void DSEventCallback(IntPtr pCallerContext, int uiType, int uiKind)
        {
            switch (uiType)
            {
                case (int)BioLayConvert.TS_DATABASE_EVENT_TYPE.TS_DATABASE_EVENT_TYPE_SHORTCUT:
                    if (OnShortcutListChanged != null)
                        OnShortcutListChanged();
                    break;
            }
        }
        //to Unregister callback 
         public static void Destroy()
        {
            // CancelEnrollment leaves _pVid at zero; when it is zero, Destroy removes the database
            // handler registered by the static constructor and aborts any enrollment in progress.
            if (_pVid != IntPtr.Zero)
            {
                bool hr=true;
                if( hr)
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("CancelEventCallback() return true",hr));
                if ( hr) 
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("UnRegisterEventCallback() return true", hr)); 
            }
            else
            {
                BioLayConvert.UnRegisterDsEventProc();
                BioLayConvert.AbortEnrollment();
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("Enrollment::Destroy()"));
        }
        
        static public bool UnenrollFinger(TrueSuite.Controls.Hand.FingerType finger)
        {
            bool ret = true;
            // FingerType is cast straight to the native finger index, so both enumerations must
            // use the same number for a finger.
            int result = BioLayConvert.DeleteEnrollment((BioLayConvert.teTM_FINGER_INDEX)finger);
            // The enrolled-finger cache is read again on the next IsFingerEnrolled.
            _firstTime = true;
            // Any code other than success returns false, but the cache flag above is reset either
            // way.
            if (result != (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS)
            {
                ret = false;
            }
            return ret;
        }

        static public void CancelEnrollment()
        {
            // Listeners are told Cancelled before the native enrollment is aborted, so they see
            // the cancel whether or not the native side later reports its own end.
            if (OnEnrollmentCompleted != null)
                OnEnrollmentCompleted(EnrollReslt.Cancelled);
            if (_pVid != IntPtr.Zero)
            {
                bool hr=true;
                if(hr)
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("CancelEventCallback return true"));
                if (hr)
                {
                    _pVid = IntPtr.Zero;
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("UnRegisterEventCallback return true"));
                }
            }
            // The abort is requested whatever _pVid held.
            BioLayConvert.AbortEnrollment();

            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("Finish CancelEnrollment()"));
        }

        static public bool _firstTime = true;
        /// <summary>
        /// The finger list is read from the service once and then cached in m_FingerIndex.
        /// DoEnrolment and UnenrollFinger set _firstTime again, so the next call after either reads it again.
        /// </summary>
        static public bool IsFingerEnrolled(TrueSuite.Controls.Hand.FingerType finger)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "IsFingerEnrolled() entered");

            bool ret = false;
            // count goes in as the array's capacity and comes back as the number of fingers the
            // service wrote.
            int count = 10;

            if (_firstTime)
            {
                // Entries past the returned count would otherwise keep fingers from an older read.
                Array.Clear(m_FingerIndex, 0, m_FingerIndex.Length);
                int result = BioLayConvert.GetEnrollment(ref count, m_FingerIndex);
                m_FingerCount = count;

                _firstTime = false;

                LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("GetEnrollment() function returned {0}", result));
            }

            // Math.Min keeps the loop inside the ten slots if the service reports a larger count;
            // with a count of 3, only entries 0 to 2 are compared.
            for (int j = 0; j < Math.Min(m_FingerCount, m_FingerIndex.Length); j++)
            {
                BioLayConvert.teTM_FINGER_INDEX i = m_FingerIndex[j];
                // The two enums are different types, so both are compared as unsigned numbers; a
                // match needs equal values.
                if ((UInt32)i == (UInt32)finger)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        static public int GetEnrollmentCount()
        {
            int count = 10;
            // A local array shadows the cache field, so this count query never changes what
            // IsFingerEnrolled has cached or its _firstTime flag.
            BioLayConvert.teTM_FINGER_INDEX[] m_FingerIndex = new BioLayConvert.teTM_FINGER_INDEX[10];

            BioLayConvert.GetEnrollment(ref count, m_FingerIndex);

            return count;
        }

        /// <summary>
        /// Text sent with the next progress update; DoEnrolment sets a starting hint, and each
        /// sampling detail replaces it with feedback on the last swipe.
        /// </summary>
        private static string _swipeStatusMessage;


        /// <summary>
        /// Good-quality swipes in the current enrollment, counted in ConversationCallback and used
        /// to compute progress.
        /// </summary>
        static private int _goodSwipeCount = 0;

        #region Enrollment

        delegate void PasswordUI();

        /// <summary>
        /// Returns the result of the native CreateEnrollment call mapped to EnrollReslt, while
        /// swipe feedback and completion arrive separately through ConversationCallback and the
        /// static events. It first sets the cache flag and clears the good swipe count. Any
        /// exception thrown inside leaves the result at Failed.
        /// </summary>
        static public EnrollReslt DoEnrolment(TrueSuite.Controls.Hand.FingerType finger)
        {
            EnrollReslt ret = Enrollment.EnrollReslt.Failed;
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "+DoEnrolment");
            try
            {
                _firstTime = true;
                _goodSwipeCount = 0;
                // The first hint depends on the main window: in the first-enrollment view with
                // _DefaultFingerIndex set it uses txtSwipeRightIndex; in every other case it uses
                // txtSlideTheSelectedFinger.
                if (((MainWindow)Application.Current.MainWindow).View == MainWindow.ViewState.FirstEnrollment)
                {
                    if (((MainWindow)Application.Current.MainWindow)._DefaultFingerIndex)
                        _swipeStatusMessage = TrueSuite.Properties.Resources.txtSwipeRightIndex + "\n\n" + TrueSuite.Properties.Resources.txtSwipeHint;
                    else
                        _swipeStatusMessage = TrueSuite.Properties.Resources.txtSlideTheSelectedFinger + "\n\n" + TrueSuite.Properties.Resources.txtSwipeHint;
                }
                else
                    _swipeStatusMessage = TrueSuite.Properties.Resources.txtSlideTheSelectedFinger + "\n\n" + TrueSuite.Properties.Resources.txtSwipeHint;

                TrueSuite.Controls.Hand.FingerControl fc;
                // If quick launch is off and the chosen finger's control already has a post-enroll
                // shortcut, quick launch is turned on and saved, and the hint becomes the
                // quick-launch message.
                if (!TrueSuite.Properties.Settings.Default.QuickLaunch)
                {
                    fc = ((MainWindow)Application.Current.MainWindow)._QuickLaunchEnrollment._HandControl.GetFingerControl(finger);
                    if (fc != null && fc.IsPostEnrollShortcutItemSet())
                    {
                        TrueSuite.Properties.Settings.Default.QuickLaunch = true;
                        TrueSuite.Properties.Settings.Default.Save();
                        _swipeStatusMessage = TrueSuite.Properties.Resources.txtQuickLaunchEnabledEnroll;
                    }
                }

                int result;

                
                // Both branches make the same CreateEnrollment call and map codes the same way;
                // the branch only changes what is logged.
                if ( BioLayConvert.IsCurrentUserEnrolled())
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Create enrollment, more than one finger");
                    result = BioLayConvert.CreateEnrollment((BioLayConvert.teTM_FINGER_INDEX)finger, IntPtr.Zero, null, _enrollCallback, IntPtr.Zero);
                    if (result == (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS)
                        ret = EnrollReslt.Success;
                    switch (result)
                    {
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS:
                            ret = EnrollReslt.Success;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_DUPLICATE_TEMPLATE:
                            ret = EnrollReslt.Failed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_USER_CANCELLED_ENROLLMENT:
                            ret = Enrollment.EnrollReslt.Failed;
                            break;
                        // The codes 270 and 273 both count as biometrics not allowed. A
                        // duplicate or a user-cancelled result is reported as Failed, not as
                        // Duplicate or Cancelled.
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_BIOFUNCTION_NOT_AVAILABLE:
                            ret = Enrollment.EnrollReslt.BiometricNotAllowed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_ENROLLMENT_NOT_ALLOWED:
                            ret = Enrollment.EnrollReslt.BiometricNotAllowed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_OPERATION_CANCELED:
                            ret = Enrollment.EnrollReslt.Cancelled;
                            break;
                        default:
                            ret = EnrollReslt.Failed;
                            break;
                    }
                }
                else
                {
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Create enrollment, first finger");
                    result = BioLayConvert.CreateEnrollment((BioLayConvert.teTM_FINGER_INDEX)finger, IntPtr.Zero, null, _enrollCallback, IntPtr.Zero);
                    LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("returned {0}", result));
                    if (result == (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_DUPLICATE_TEMPLATE)
                        ret = EnrollReslt.Failed;
                    else if (result == (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS)
                        ret = EnrollReslt.Success;
                    // Same mapping as in the first branch: success, the two not-allowed codes and
                    // operation-cancelled get their own results, and every other code gives
                    // Failed.
                    switch (result)
                    {
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS:
                            ret = EnrollReslt.Success;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_DUPLICATE_TEMPLATE:
                            ret = EnrollReslt.Failed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_USER_CANCELLED_ENROLLMENT:
                            ret = Enrollment.EnrollReslt.Failed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_BIOFUNCTION_NOT_AVAILABLE:
                            ret = Enrollment.EnrollReslt.BiometricNotAllowed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_ENROLLMENT_NOT_ALLOWED:
                            ret = Enrollment.EnrollReslt.BiometricNotAllowed;
                            break;
                        case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_OPERATION_CANCELED:
                            ret = Enrollment.EnrollReslt.Cancelled;
                            break;
                        default:
                            ret = EnrollReslt.Failed;
                            break;
                    }

                }

            }
            catch (Exception ex)
            {

            }

            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "-DoEnrolment");

            return ret;

        }

        /// <summary>
        /// Raises OnEnrollmentProgress only when it has subscribers.
        /// </summary>
        static private void UpdateEnrollmentStatus(int progress, string message)
        {
            if (OnEnrollmentProgress != null)
                OnEnrollmentProgress(progress, message);
        }

        /// <summary>
        /// Last percent sent, used as the base once more than two good swipes have been seen.
        /// </summary>
        static int _currentPercent = 0;

        /// <summary>
        /// DialogResult and pwdValue hand the password dialog's outcome from DelegatePasswordUI
        /// back to ConversationCallback.
        /// </summary>
        static bool DialogResult = false;

        static string pwdValue = String.Empty;

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It asks the user to create a password when
        /// the account's password is empty and to enter it otherwise, and it stores the typed value
        /// only when the dialog result is true.
        /// </summary>
        static private void DelegatePasswordUI()
        {
            TrueSuite.Dialogs.Password dlg = new TrueSuite.Dialogs.Password();
            if (IsEmptyWindowsPassword())
            {
                dlg.ShowCreatePassword = true;
                dlg._PasswordHintText.Text = TrueSuite.Properties.Resources.txtCreatePasswordHint;
            }
            else
            {
                dlg.ShowCreatePassword = false;
                dlg._PasswordHintText.Text = TrueSuite.Properties.Resources.txtEnterPasswordHint;
            }

            dlg.ShowDialog();

            if (dlg.DialogResult == true)
            {
                pwdValue = dlg.PasswordValue;
            }

            DialogResult = dlg.DialogResult.Value;
        }

        static public int ConversationCallback(IntPtr pCallbackContext, uint uiMessage, UIntPtr wParam, IntPtr lParam)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, string.Format("ConversationCallback (uiMessage,wParam,lParam) {0} {1} {2}", uiMessage, wParam, lParam));
            EnrollReslt result;
            switch (uiMessage)
            {
                case (uint)BioLayConvert.TM_MSG.TM_MSG_SAMPLING_DETAIL:
                    switch (wParam.ToUInt32())
                    {
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_GOOD_QUALITY:
                            _goodSwipeCount++;
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtGoodSwipe;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_HIGH:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeTooHigh;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_LOW:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeTooLow;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_LEFT:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeFarLeft;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_RIGHT:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeFarRight;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_FAST:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeTooFast;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_SLOW:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeTooSlow;
                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_POOR_QUALITY:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeDefault;

                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_SKEWED:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeDefault;

                            break;
                        case (uint)BioLayConvert.teTM_SAMPLING_DETAIL.TM_FP_TOO_SHORT:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeTooShort;
                            break;
                        default:
                            _swipeStatusMessage = TrueSuite.Properties.Resources.txtErrorSwipeDefault;
                            break;

                    }
                    break;
                case (uint)BioLayConvert.TM_MSG.TM_MSG_ACTION_REQUEST:
                    switch (wParam.ToUInt32())
                    {
                        case (uint)BioLayConvert.teTM_ACTION_REQUEST.TM_ACTION_REQ_GOOD_SWIPES_COUNT:
                        case (uint)BioLayConvert.teTM_ACTION_REQUEST.TM_ACTION_REQ_SWIPE_FINGER_AGAIN:
                            int progress = 0;
                            // Good swipe counts of 0, 1 and 2 give 0, 33 and 66 percent from the
                            // count alone. After that, each request adds half of the remaining gap
                            // to the last percent: 66 becomes 83, then 91, 95, 97, 98 and 99, and
                            // it stays at 99 because (int)(0.5) is 0.
                            if (_goodSwipeCount > 2)
                                progress = _currentPercent + (int)((100 - _currentPercent) / 2.0);
                            else
                                progress = (int)((_goodSwipeCount / 3.0) * 100);
                            UpdateEnrollmentStatus(progress, _swipeStatusMessage);
                            _currentPercent = progress;

                            break;

                        case (uint)BioLayConvert.teTM_ACTION_REQUEST.TM_ACTION_REQ_USER_CREDENTIAL:
                            {
                                pwdValue = String.Empty;
                                
                                // Dispatcher.Invoke blocks this thread until DelegatePasswordUI
                                // has closed the dialog, so DialogResult and pwdValue are current
                                // when checked below.
                                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new PasswordUI(DelegatePasswordUI));

                                if (DialogResult == false)
                                {
                                    // A declined dialog is reported back to the native layer as a
                                    // user-cancelled enrollment.
                                    return (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_USER_CANCELLED_ENROLLMENT;
                                }
                                else
                                {
                                    // Copies pwdValue.Length UTF-16 characters into the buffer at
                                    // lParam, which must hold at least that many; no terminating
                                    // null is written here. The static copy and the dialog flag
                                    // are then cleared.
                                    System.Runtime.InteropServices.Marshal.Copy(pwdValue.ToCharArray(), 0, lParam, pwdValue.Length);
                                    pwdValue = String.Empty;
                                    DialogResult = false;
                                }
                            }

                            return (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS;
                    }
                    break;

                case (uint)BioLayConvert.TM_MSG.TM_MSG_OPERATION_RESULT:
                    switch (wParam.ToUInt32())
                    {
                        case (uint)BioLayConvert.teTM_BIO_OPERATION_RESULT.TM_OPT_RESULT_OPERATION_START:
                            // Operation start raises OnEnrollmentStarted, and enrollment success
                            // raises OnEnrollmentCompleted with Success.
                            if (OnEnrollmentStarted != null)
                                OnEnrollmentStarted();
                            break;
                        case (uint)BioLayConvert.teTM_BIO_OPERATION_RESULT.TM_OPT_RESULT_ENROLLMENT_SUCCESS:
                            if (OnEnrollmentCompleted != null)
                                OnEnrollmentCompleted(EnrollReslt.Success);
                            break;
                        case (uint)BioLayConvert.teTM_BIO_OPERATION_RESULT.TM_OPT_RESULT_OPERATION_END:

                            // For the END event, lParam carries the service's result code. The
                            // code 266 maps to Duplicate.
                            switch (lParam.ToInt32())
                            {
                                case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_DUPLICATE_TEMPLATE:
                                    result = EnrollReslt.Duplicate;
                                    break;
                                case (int)TrueSuite.Util.BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_USER_CANCELLED_ENROLLMENT:
                                case (int)TrueSuite.Util.BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_OPERATION_CANCELED:
                                    result = EnrollReslt.Cancelled;
                                    break;
                                // Too many bad swipes in a row is reported as Failed, and the
                                // registration-invalid code joins the two not-allowed codes as
                                // BiometricNotAllowed.
                                case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_OVER_MAX_CONTINUOUS_BAD_SWIPES:
                                    result = EnrollReslt.Failed;
                                    break;
                                case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_ENROLLMENT_NOT_ALLOWED:
                                case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_BIOFUNCTION_NOT_AVAILABLE:
                                case (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_REGISTRATION_INVALID:
                                    result = EnrollReslt.BiometricNotAllowed;
                                    break;
                                default:
                                    result = EnrollReslt.Failed;
                                    break;
                            }
                            if (OnEnrollmentCompleted != null)
                                OnEnrollmentCompleted(result);
                            break;
                    }
                    break;

            }
            // Every message not returned from above, including unknown message types and progress
            // requests, is answered with success.
            return (int)BioLayConvert.teTM_FUNCTION_ERROR_DETAIL.TM_ERR_FUNCTION_SUCCESS;
        }

        public static bool IsEmptyWindowsPassword()
        {
            bool ret = false;
            // The native check runs only when the user's domain name equals the machine name,
            // compared without case, as it does for a local account; otherwise the password is
            // treated as not empty.
            if (Environment.MachineName.ToUpper().Equals(Environment.UserDomainName.ToUpper()))
            {
                ret =  VerifyLocalWindowsUserPassword(Environment.UserName, String.Empty)==0?true:false;
            }
            return ret;
        }
        #endregion
        static public bool CheckIsSensorConnected()
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "+CheckIsSensorConnected");

            bool ret = false;
            try
            {
                BioLayConvert.sBIO_DEVICE_UNIT_INORMATION deviceInfo;
                uint hr = BioLayConvert.GetDeviceInfo(out deviceInfo);
                // Connected means GetDeviceInfo returned 0 and reported at least one device; any
                // exception or other result gives false.
                if (hr == 0 && deviceInfo.deviceCount > 0)
                {
                    // sensor connected
                    ret = true;
                }
            }
            catch (System.Exception ex)
            {
            }
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "-CheckIsSensorConnected");
            return ret;
        }
    }
}
