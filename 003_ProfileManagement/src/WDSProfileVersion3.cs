#region using
using System;
using System.Security.Cryptography;
#endregion

namespace ProfileManagement
{
    /// <summary>
    /// The WDSProfileVersion3 structure contains a specific username and password combination along with a website/url, form name (if applicable), and any additional data that might be needed.
    /// </summary>
    [Serializable]
    public class WDSProfileVersion3 : ICloneable
    {
        #region Member Variables

        private string m_strAccount;
        private string m_strPassword;
        private string m_strFormId;
        private string m_strFullAddr;
        private uint   m_uiOTPBound;
        private string m_strSyncGuid;
        #endregion

        #region Constructors
        /// <summary>
        /// Default WDSProfileVersion3 Constructor
        /// </summary>
        public WDSProfileVersion3()
        {
            m_strAccount = "";
            m_strPassword = "";
            m_strFormId = "";
            m_strFullAddr = "";
            // OTPBound starts at uint.MaxValue rather than zero, so a new entry is distinguishable
            // from one whose counter was set to 0.
            m_uiOTPBound = uint.MaxValue;
            m_strSyncGuid = "";
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// This member variable contains the account name associated with this Website/Password combination.
        /// </summary>
        public string Account
        {
            get 
            {
                return m_strAccount;
            }
            set 
            {
                m_strAccount = value;
            }

        }
        /// <summary>
        /// This member variable contains the password associated with this Website/Password combination.
        /// </summary>
        public string Password
        {
            get 
            {
                return m_strPassword;
            }
            set 
            {
                m_strPassword = value;
            }

        }
        /// <summary>
        /// This member variable contains the name of the form that contains account name and password text boxes
        /// </summary>
        public string FormId
        {
            get
            {
                return m_strFormId;
            }
            set
            {
                m_strFormId = value;
            }
        }
        /// <summary>
        /// This member variable contains the full URL of the loging page for the specified website.
        /// </summary>
        public string FullAddr
        {
            get
            {
                return m_strFullAddr;
            }
            set
            {
                m_strFullAddr = value;
            }
        }
        /// <summary>
        /// This member variable contains OTP counter value for given website.
        /// </summary>
 		public uint OTPBound
        {
            get
            {
                return m_uiOTPBound;
            }
            set
            {
                m_uiOTPBound = value;
            }
        }
        public string SyncGuid
        {
            get 
            {
                return m_strSyncGuid;
            }
            set 
            {
                m_strSyncGuid = value;
            }
        }
        #endregion

        #region Cloneable Override
        /// <summary>
        /// Every text field is lower-cased before hashing, so two entries differing only in letter
        /// case (including the password) give the same hash. Null fields add nothing and hash like
        /// empty ones.
        /// </summary>
        public override int GetHashCode()
        {
            String strToLowerCaseAndConcat = "";
            if (m_strAccount != null)
            {
                strToLowerCaseAndConcat += m_strAccount.ToLower();
            }
            if (m_strPassword != null)
            {
                strToLowerCaseAndConcat += m_strPassword.ToLower();
            }
            if (m_strFormId != null)
            {
                strToLowerCaseAndConcat += m_strFormId.ToLower();
            }
            if (m_strFullAddr != null)
            {
                strToLowerCaseAndConcat += m_strFullAddr.ToLower();
            }
            // The counter is appended as decimal text with no separator, so field boundaries are
            // not kept: account "ab" with password "c" hashes like account "a" with password "bc".
            strToLowerCaseAndConcat += m_uiOTPBound.ToString().ToLower();
            if (m_strSyncGuid != null)
            {
                strToLowerCaseAndConcat += m_strSyncGuid.ToLower();
            }

            // Equals is not overridden here, so this hash does not by itself make equal-looking
            // entries compare equal.
            return strToLowerCaseAndConcat.GetHashCode();
        }
        /// <summary>
        /// Implements ICloneable interface Clone() to create deep copy 
        /// of WDSProfileVersion3 object.
        /// </summary>
        public object Clone()
        {
            // Every field is a string or uint, so copying the references gives an independent
            // copy; strings are immutable.
            WDSProfileVersion3 objWDSProfile = new WDSProfileVersion3();

            objWDSProfile.Account = this.Account;
            objWDSProfile.Password = this.Password;
            objWDSProfile.FormId = this.m_strFormId;
            objWDSProfile.FullAddr = this.FullAddr;
            objWDSProfile.OTPBound = this.OTPBound;
            objWDSProfile.SyncGuid = this.SyncGuid;
            return objWDSProfile;
        }
        #endregion
    }
}
