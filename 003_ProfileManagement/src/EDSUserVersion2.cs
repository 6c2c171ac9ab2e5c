/*
 * Holds one user's Enrollment Datastore profile in format 2.9 as plain fields behind get/set
 * properties. A constructor fills in defaults, GetHashCode folds every setting into one string
 * hash, and Clone builds a copy. The version 2 datastore's GetUser hands out objects of this type,
 * and its ProfileUpgrade takes them in. No property checks or converts its value, so callers own
 * any ranges. The finger template list is created once by the constructor and has no setter, so
 * callers add or remove templates through the list itself.
 */
using System;
using System.Collections.Generic;


namespace ProfileManagement
{
    /// <summary> 
    /// This class EDSUserVersion2 is used to represent a user object for Enrollment Datastore
    /// Version 2.9
    /// </summary>
    [Serializable]
    public class EDSUserVersion2 : System.ICloneable
    {

        /// <summary>
        /// The constructor sets these to 2 and 9, and GetHashCode mixes this pair in first.
        /// </summary>
        private uint m_uiMajorVersion;
        private uint m_uiMinorVersion;
        private String m_strSID;
        private String m_strUserName;
        private String m_strDomainName;
        /// <summary>
        /// The password is kept as an ordinary String; GetHashCode folds it in lowercased and Clone
        /// copies it.
        /// </summary>
        private String m_strPassword;
        private bool b_enableAutoLogon;
        private bool b_enableFus;
        private bool b_enableQL;
        private bool m_isEnableIEToolBar;
        private int m_intIsWinLogOnActive;
        private CustomDataVersion2 m_objCustomData;
        private String m_strTileImagePath;
        private int m_nTouchControlsIndex;
        private int m_nPremiumTrialNtfWinStatus;
        private int m_iStartupFlag;
        private int m_nTouchToLaunchStatus;
        private int m_nShowStartWindowAgainStatus;
        private int m_nRunFromTTLStatus;
        private String m_strTheme;
        private String m_strSavedScreenSaver;
        /// <summary>
        /// The constructor creates this list empty, and no member replaces it afterwards;
        /// FingerCount and FingerTemplates both read this one list.
        /// </summary>
        private List<FingerTemplateVersion2> m_lstFingers;
        private Guid m_guidUserGuid;
        private int m_nQuickLaunchAddsIndex;
        private uint m_uiWBFTempFingerCount;
        private int m_iUpgradeFromOldFMA;
        private double m_nLEDPosX;
		private double m_nLEDPosY;
		private bool m_bLEDEnabled;
		private bool m_bLEDDefaultEnabled;
        /// <summary>
        /// The LED settings default to position 0,0, both flags true and an empty color string.
        /// </summary>
        private String m_strLEDColor;				

        /// <summary>
        /// Profile major version
        /// </summary>
        public uint MajorVersion
        {
            get { return m_uiMajorVersion; }
            set { m_uiMajorVersion = value; }
        }

        /// <summary>
        /// Profile minor version
        /// </summary>
        public uint MinorVersion
        {
            get { return m_uiMinorVersion; }
            set { m_uiMinorVersion = value; }
        }

        /// <summary>
        /// SID of the user
        /// </summary>
        public String SID
        {
            get { return m_strSID; }
            set { m_strSID = value; }
        }

        /// <summary>
        /// username of the user
        /// </summary>
        public String Name
        {
            get { return m_strUserName; }
            set { m_strUserName = value; }
        }

        /// <summary>
        /// Domain Name of the user
        /// </summary>
        public String Domain
        {
            get { return m_strDomainName; }
            set { m_strDomainName = value; }
        }

        /// <summary>
        /// Password of the user
        /// </summary>
        public String Password
        {
            get { return m_strPassword; }
            set { m_strPassword = value; }
        }

        /// <summary>
        /// Boolean exposing the feature status of Enable Auto Logon
        /// </summary>
        public bool EnableAutoLogon
        {
            get { return b_enableAutoLogon; }
            set { b_enableAutoLogon = value; }
        }

        /// <summary>
        /// Boolean exposing the feature status of Enable FUS
        /// </summary>
        public bool EnableFUS
        {
            get { return b_enableFus; }
            set { b_enableFus = value; }
        }

        /// <summary>
        /// Boolean exposing the feature status of Enable QuickLaunch
        /// True = QuickLaunch Enabled
        /// False = QuickLaunch Disabled
        /// </summary>
        public bool EnableQL
        {
            get { return b_enableQL; }
            set { b_enableQL = value; }
        }

        /// <summary>
        /// Boolean exposing the feature status of Enable IE ToolBar
        /// True = IE ToolBar Enabled
        /// False = IE ToolBar Disabled
        /// </summary>
        public bool IsEnableIEToolBar
        {
            get { return m_isEnableIEToolBar; }
            set { m_isEnableIEToolBar = value; }
        }

        /// <summary>
        /// Integer exposing the status of auto-logon prompt
        /// </summary>
        public int WinLogOnStatus
        {
            get { return m_intIsWinLogOnActive; }
            set { m_intIsWinLogOnActive = value; }
        }

        /// <summary>
        /// Custom Structure exposing the custom buffer(s) corresponding to this user
        /// </summary>
        public CustomDataVersion2 CustomBuffer
        {
            get { return m_objCustomData; }
            set { m_objCustomData = value; }
        }

        /// <summary>
        /// Tile Image path
        /// </summary>
        public String TileImagePath
        {
            get { return m_strTileImagePath; }
            set { m_strTileImagePath = value; }
        }

        /// <summary>
        /// Controls index
        /// </summary>
        public int TouchControlsIndex
        {
            get { return m_nTouchControlsIndex; }
            set { m_nTouchControlsIndex = value; }
        }

        /// <summary>
        /// Premium Trial notification window status
        /// </summary>
        public int PremiumTrialNtfWinStatus
        {
            get { return m_nPremiumTrialNtfWinStatus; }
            set { m_nPremiumTrialNtfWinStatus = value; }
        }

        /// <summary>
        /// StartupFlag
        /// </summary>
        public int iStartupFlag
        {
            get { return m_iStartupFlag; }
            set { m_iStartupFlag = value; }
        }

        /// <summary>
        /// Touch to Launch Status
        /// </summary>
        public int TouchToLaunchStatus
        {
            get { return m_nTouchToLaunchStatus; }
            set { m_nTouchToLaunchStatus = value; }
        }

        /// <summary>
        /// Show start window Status
        /// </summary>
        public int ShowStartWindowAgainStatus
        {
            get { return m_nShowStartWindowAgainStatus; }
            set { m_nShowStartWindowAgainStatus = value; }
        }

        /// <summary>
        /// Run from TTL status
        /// </summary>
        public int RunFromTTLStatus
        {
            get { return m_nRunFromTTLStatus; }
            set { m_nRunFromTTLStatus = value; }
        }

        /// <summary>
        /// UI Theme
        /// </summary>
        public String Theme
        {
            get { return m_strTheme; }
            set { m_strTheme = value; }
        }

        /// <summary>
        /// Saved ScreenSaver
        /// </summary>
        public String SavedScreenSaver
        {
            get { return m_strSavedScreenSaver; }
            set { m_strSavedScreenSaver = value; }
        }

        /// <summary>
        /// Number of enrolled finger templates for the given user
        /// </summary>
        public int FingerCount
        {
            // This reads the list's Count directly; the constructor always assigns the list and no
            // setter replaces it, so no null check is used.
            get { return m_lstFingers.Count; }
        }

        /// <summary>
        /// Collection of enrolled finger templates for the given user
        /// </summary>
        public List<FingerTemplateVersion2> FingerTemplates
        {
            // Returns the live list rather than a copy, so adding or removing templates through it
            // changes this profile and the count that GetHashCode uses.
            get { return m_lstFingers; }
        }

        /// <summary>
        /// Unique Identifier of the given user
        /// </summary>
        public System.Guid UserGuid
        {
            get { return m_guidUserGuid; }
            set { m_guidUserGuid = value; }
        }

        /// <summary>
        /// Get or Set the current selected index for QuickLaunch Icon
        /// </summary>
        public int QuickLaunchAddsIndex
        {
            get { return m_nQuickLaunchAddsIndex; }
            set { m_nQuickLaunchAddsIndex = value; }
        }

        /// <summary>
        /// Variable denoting the temp finger count
        /// </summary>
        public uint WBFTempFingerCount
        {
            get { return m_uiWBFTempFingerCount; }
            set { m_uiWBFTempFingerCount = value; }
        }

        /// <summary>
        /// Variable denoting that this particular profile is updated from the Older version
        /// </summary>
        public int UpgradeFromOldFMA
        {
            get { return m_iUpgradeFromOldFMA; }
            set { m_iUpgradeFromOldFMA = value; }
        }

        /// <summary>
        /// LEDPosX and LEDPosY are doubles with no range check.
        /// </summary>
        public double LEDPosX
        {
            get { return m_nLEDPosX; }
            set { m_nLEDPosX = value; }
        }

        public double LEDPosY
        {
            get { return m_nLEDPosY; }
            set { m_nLEDPosY = value; }
        }
		
        public bool LEDEnabled
        {
            get { return m_bLEDEnabled; }
            set { m_bLEDEnabled = value; }
        }

        public bool LEDDefaultEnabled
        {
            get { return m_bLEDDefaultEnabled; }
            set { m_bLEDDefaultEnabled = value; }
        }

        public String LEDColor
        {
            get { return m_strLEDColor; }
            set { m_strLEDColor = value; }
        }
		
		
        /// <summary>
        /// Constructor
        /// </summary>
        public EDSUserVersion2()
        {
            // Sets the format version to 2.9 and gives each string field empty text rather than
            // null, except Theme, which gets a fixed name; the null checks in GetHashCode
            // therefore only matter after a caller assigns null.
            m_uiMajorVersion = 2;
            m_uiMinorVersion = 9;
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";
            m_strPassword = "";
            b_enableAutoLogon = false;
            b_enableFus = false;
            b_enableQL = false;
            m_isEnableIEToolBar = false;
            // WinLogOnStatus and the startup flag start at 1, while the other integer settings
            // start at 0.
            m_intIsWinLogOnActive = 1;
            m_objCustomData = new CustomDataVersion2();
            m_strTileImagePath = "";
            m_nTouchControlsIndex = 0;
            m_iStartupFlag = 1;
            m_nTouchToLaunchStatus = 0;
            m_nShowStartWindowAgainStatus = 0;
            m_nRunFromTTLStatus = 0;
            m_strTheme = "RenviNia";
            m_strSavedScreenSaver = "";
            m_lstFingers = new List<FingerTemplateVersion2>();
            m_guidUserGuid = Guid.Empty;
            m_nQuickLaunchAddsIndex = 0;
            m_uiWBFTempFingerCount = 0;
            m_iUpgradeFromOldFMA = 0;
            m_nLEDPosX = 0;
            m_nLEDPosY = 0;
            // Both LED flags start enabled, unlike the other boolean settings, which start false.
            m_bLEDEnabled = true;
            m_bLEDDefaultEnabled = true;
            m_strLEDColor = "";
        }

        /// <summary>
        /// Builds one long string from each setting's text form, lowercased, and returns that
        /// string's hash, so two profiles that differ only in the letter case of names, SID,
        /// password, paths, theme or LED color hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            String strEDSHash = "";
            // Values are joined with no separator: a default object starts with "29", the four
            // empty strings add nothing, and the next five fields add "falsefalsefalsefalse1".
            strEDSHash += m_uiMajorVersion.ToString().ToLower();
            strEDSHash += m_uiMinorVersion.ToString().ToLower();
            // Null strings are skipped rather than dereferenced, so a null field and an empty one
            // contribute the same text.
            if (m_strSID != null)
                strEDSHash += m_strSID.ToLower();
            if (m_strUserName != null)
                strEDSHash += m_strUserName.ToLower();
            if (m_strDomainName != null)
                strEDSHash += m_strDomainName.ToLower();
            if (m_strPassword != null)
                strEDSHash += m_strPassword.ToLower();
            strEDSHash += b_enableAutoLogon.ToString().ToLower();
            strEDSHash += b_enableFus.ToString().ToLower();
            strEDSHash += b_enableQL.ToString().ToLower();
            strEDSHash += m_isEnableIEToolBar.ToString().ToLower();
            strEDSHash += m_intIsWinLogOnActive.ToString().ToLower();
            // The custom buffer enters only through its own hash code, written as decimal text.
            strEDSHash += m_objCustomData.GetHashCode().ToString().ToLower();
            if (m_strTileImagePath != null)
                strEDSHash += m_strTileImagePath.ToLower();
            strEDSHash += m_nTouchControlsIndex.ToString().ToLower();
            strEDSHash += m_iStartupFlag.ToString().ToLower();
            strEDSHash += m_nTouchToLaunchStatus.ToString().ToLower();
            strEDSHash += m_nShowStartWindowAgainStatus.ToString().ToLower();
            strEDSHash += m_nRunFromTTLStatus.ToString().ToLower();
            if (m_strTheme != null)
                strEDSHash += m_strTheme.ToLower();
            if (m_strSavedScreenSaver != null)
                strEDSHash += m_strSavedScreenSaver.ToLower();
            // Only the number of finger templates is used, so swapping one template for another
            // leaves the hash unchanged.
            strEDSHash += m_lstFingers.Count.ToString();
            // Guid text is already lowercase hex, so no ToLower is applied here.
            strEDSHash += m_guidUserGuid.ToString();
            strEDSHash += m_nQuickLaunchAddsIndex.ToString().ToLower();
            strEDSHash += m_uiWBFTempFingerCount.ToString().ToLower();
            strEDSHash += m_iUpgradeFromOldFMA.ToString().ToLower();
            strEDSHash += m_nLEDPosX.ToString().ToLower();
            strEDSHash += m_nLEDPosY.ToString().ToLower();
            strEDSHash += m_bLEDEnabled.ToString().ToLower();
            strEDSHash += m_bLEDDefaultEnabled.ToString().ToLower();
            if (m_strLEDColor != null)
                strEDSHash += m_strLEDColor.ToLower();
            
            // The result is String.GetHashCode of the joined text, not a combination of the field
            // hashes.
            return strEDSHash.GetHashCode();
        }

        /// <summary>
        /// This function, exposes the Clone routine that returns a copy of the
        /// EDSVersion2 object
        /// </summary>
        /// <returns>A copy of the EDSUserVersion2 object</returns>
        public object Clone()
        {
            // Starts from a fresh default object and copies the settings through the properties.
            EDSUserVersion2 objNewEDSUser = new EDSUserVersion2();

            objNewEDSUser.MajorVersion = this.MajorVersion;
            objNewEDSUser.MinorVersion = this.MinorVersion;
            objNewEDSUser.SID = this.SID;
            objNewEDSUser.Name = this.Name;
            objNewEDSUser.Domain = this.Domain;
            objNewEDSUser.Password = this.Password;
            objNewEDSUser.EnableAutoLogon = this.EnableAutoLogon;
            objNewEDSUser.EnableFUS = this.EnableFUS;
            objNewEDSUser.EnableQL = this.EnableQL;
            objNewEDSUser.IsEnableIEToolBar = this.IsEnableIEToolBar;
            objNewEDSUser.WinLogOnStatus = this.WinLogOnStatus;
            objNewEDSUser.CustomBuffer = this.CustomBuffer;
            objNewEDSUser.TileImagePath = this.TileImagePath;
            objNewEDSUser.TouchControlsIndex = this.TouchControlsIndex;
            objNewEDSUser.iStartupFlag = this.iStartupFlag;
            objNewEDSUser.TouchToLaunchStatus = this.TouchToLaunchStatus;
            objNewEDSUser.ShowStartWindowAgainStatus = this.ShowStartWindowAgainStatus;
            objNewEDSUser.RunFromTTLStatus = this.RunFromTTLStatus;
            objNewEDSUser.Theme = this.Theme;
            objNewEDSUser.SavedScreenSaver = this.SavedScreenSaver;
            // The finger list has no setter, so the clone keeps its own list and receives the same
            // entries in the same order; adding or removing fingers on either object does not
            // touch the other list.
            foreach (FingerTemplateVersion2 fingerTemplate in m_lstFingers)
            {
                objNewEDSUser.m_lstFingers.Add(fingerTemplate);
            }
            objNewEDSUser.UserGuid = this.UserGuid;
            objNewEDSUser.QuickLaunchAddsIndex = this.QuickLaunchAddsIndex;
            objNewEDSUser.WBFTempFingerCount = this.WBFTempFingerCount;
            objNewEDSUser.UpgradeFromOldFMA = this.UpgradeFromOldFMA;
            // The LED values are copied through the fields directly, which Clone can do because it
            // runs inside the same class.
            objNewEDSUser.m_nLEDPosX = this.m_nLEDPosX;
            objNewEDSUser.m_nLEDPosY = this.m_nLEDPosY;
            objNewEDSUser.m_bLEDEnabled = this.m_bLEDEnabled;
            objNewEDSUser.m_bLEDDefaultEnabled = this.m_bLEDDefaultEnabled;
            objNewEDSUser.m_strLEDColor = this.m_strLEDColor;
            // The copy is returned as object to match ICloneable, so callers cast it back to
            // EDSUserVersion2.
            return objNewEDSUser;
        }
    }
}
