using System;
using System.Security.Principal;
using TSLogAdapter;

namespace ProfileManagement
{
    public class AccountProfile
    {
        #region "Properties"
        public SecurityIdentifier AccountSID
        {
            get { return m_objAccountSID; }
        }
        public NTAccount AccountNTAccount
        {
            get { return m_objAccountNTAccount; }
        }
        public String AccountUserName
        {
            get { return m_strAccountUserName; }
        }
        public String AccountDomainName
        {
            get { return m_strAccountDomainName; }
        }
        public bool IsLocalAccount
        {
            get { return m_bIsLocalAccount; }
        }
        #endregion

        #region "Public Methods"
        #endregion

        #region "Implementation"
        //Constructor
        internal AccountProfile(string sddlForm)
        {
            try
            {
                m_objAccountSID = new SecurityIdentifier(sddlForm);

                // Translate throws when the SID cannot be mapped to an account; the catch below
                // logs it and the profile keeps whatever was set so far.
                m_objAccountNTAccount = (NTAccount)m_objAccountSID.Translate(typeof(NTAccount));

                // Example: "PC01\alice" gives domain "PC01" and user "alice". A name without a
                // backslash makes index 1 throw, which the catch logs.
                m_strAccountDomainName = m_objAccountNTAccount.Value.Split('\\')[0];

                m_strAccountUserName = m_objAccountNTAccount.Value.Split('\\')[1];

                // Example: domain "PC01" and machine name "pc01" both lower to "pc01", so the
                // account counts as local.
                if (m_strAccountDomainName.ToLower() == GetMachineName().ToLower())
                {
                    m_bIsLocalAccount = true;
                }
                else
                {
                    m_bIsLocalAccount = false;
                }
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in AccountProfile::AccountProfile():",
                     Ex.Message);
            }
        }

        //Constructor
        protected internal AccountProfile()
        {

        }

        //Gets the Domain SID
        private String GetDomainSID()
        {
            string strDomainSID = "";

            try
            {
                m_objLogger.Trace("Entering AccountProfile::GetDomainSID()");

                WindowsIdentity currentidentity = WindowsIdentity.GetCurrent();

                // AccountDomainSid is the domain part of the current process user's SID, returned
                // here in its string form. On any exception the empty string is returned instead.
                strDomainSID = currentidentity.User.AccountDomainSid.ToString();
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in AccountProfile::GetDomainSID():", Ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting AccountProfile::GetDomainSID()");
            }
            return strDomainSID;
        }

        private String GetMachineName()
        {
            string strHostingMachineName = "";

            try
            {
                strHostingMachineName = System.Environment.MachineName;
            }
            catch (Exception Ex)
            {
                m_objLogger.Trace("Exception Occured in AccountProfile::GetMachineName():", Ex.Message);
            }
            return strHostingMachineName;
        }
        #endregion

        #region "Member Variables"
        private SecurityIdentifier m_objAccountSID;
        private NTAccount m_objAccountNTAccount;
        private String m_strAccountUserName;
        private String m_strAccountDomainName;
        /// <summary>
        /// Starts true, so a profile built by the parameterless constructor, or one whose
        /// constructor failed before the comparison, reports IsLocalAccount as true.
        /// </summary>
        private bool m_bIsLocalAccount = true;
        private static TSLogNet m_objLogger;
        #endregion

        # region "Log"
        /// <summary>
        /// Runs once before the class is first used. A failure creating the logger is swallowed and
        /// leaves m_objLogger null.
        /// </summary>
        static AccountProfile()
        {
            try
            {
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
