// Stand-in for the managed face of the native BioLayer data and sensor layer (BioLayerAdapter): the record
// types and enums that BioLayer takes and gives back, with the members its callers use.
using System;

namespace BioLayerAdapter
{
    public enum CERTType
    {
        EdsFileCert = 0,
        CERT_TYPE_FPLOAD = 1,
        CERT_SDS_QLICON_DATABASE = 2,
        CERT_SDS_QLDATA_DATABASE = 3,
        CERT_SDS_QLIMAGE_DATABASE = 4,
        CERT_WDS_DATABASE = 5
    }

    public enum FVType
    {
        UserGuidOS = 0,
        FilesOS = 1
    }

    public enum ProfileType
    {
        PROFILE_WEB_WITHOUTEXT = 0
    }

    public enum OTPSTATUSType : uint
    {
        NONE_FP_OTP = 0
    }

    /// <summary>Same numbers as the shortcut categories of the program (Personal 0 .. VeriSignVIP 7).</summary>
    public enum SHORTCUTCATEGORYType : uint
    {
        SHORTCUT_CATEGORY_PERSONAL = 0,
        SHORTCUT_CATEGORY_GAMES = 1,
        SHORTCUT_CATEGORY_NEWSMEDIA = 2,
        SHORTCUT_CATEGORY_FINANCE = 3,
        SHORTCUT_CATEGORY_SERVICEPROVIDER = 4,
        SHORTCUT_CATEGORY_SHOPPING = 5,
        SHORTCUT_CATEGORY_SOCIAL = 6,
        SHORTCUT_CATEGORY_VERISIGNVIP = 7
    }

    /// <summary>Finger slots per hand: thumb 0, index 1, middle 2, ring 3, little finger 4.</summary>
    public enum FingerType
    {
        FINGER_UNKNOWN = 0,
        FINGER_LEFT_SLOT0,
        FINGER_LEFT_SLOT1,
        FINGER_LEFT_SLOT2,
        FINGER_LEFT_SLOT3,
        FINGER_LEFT_SLOT4,
        FINGER_RIGHT_SLOT0,
        FINGER_RIGHT_SLOT1,
        FINGER_RIGHT_SLOT2,
        FINGER_RIGHT_SLOT3,
        FINGER_RIGHT_SLOT4
    }

    /// <summary>Filled shows the one-time-password option of a site, IntegratedVerified hides it.</summary>
    public enum AuthenticationDisplayType
    {
        Filled = 0,
        IntegratedVerified = 1,
        AUTH_DISPLAY_TYPE_ALL = 2
    }

    public enum LoginType : uint
    {
        Lock = 0
    }

    public enum ScreenType : uint
    {
        Login = 0
    }

    [Serializable]
    public class SyncID
    {
        public string Account { get; set; } = "";
        public string Password { get; set; } = "";
        public int IsSecured { get; set; }
        public int IsLogoned { get; set; }
        public int IsActive { get; set; }
    }

    [Serializable]
    public class TouchControlSetting
    {
        public int IsFusEnabled { get; set; }
        public int IsQLEnabled { get; set; }
        public int IsNavEnabled { get; set; }
        public int IsTTLEnabled { get; set; }
        public int IsLaunchSiteEnabled { get; set; }
    }

    [Serializable]
    public class APPControlSetting
    {
        public int IsLEDEnabled { get; set; }
        public int IsWLOEnabled { get; set; }
        public int IsAlwaysRememberPWDEnabled { get; set; }
    }

    [Serializable]
    public class vCard
    {
        public vCard()
            : this("", "", "", "", "", "", "", "", "")
        {
        }

        public vCard(string nickname, string fullName, string location, string email, string website,
                     string phoneMobile, string country, string zip, string skypeID)
        {
            Nickname = nickname;
            FullName = fullName;
            Location = location;
            Email = email;
            Website = website;
            PhoneMobile = phoneMobile;
            Country = country;
            ZIP = zip;
            SkypeID = skypeID;
        }

        public string Nickname { get; set; }
        public string FullName { get; set; }
        public string Location { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string PhoneMobile { get; set; }
        public string Country { get; set; }
        public string ZIP { get; set; }
        public string SkypeID { get; set; }
    }

    [Serializable]
    public class Cert
    {
        public string Cert1 { get; set; } = "";
        public string Cert2 { get; set; } = "";
        public string Cert3 { get; set; } = "";
    }

    /// <summary>What website and application logons share, so the store keeps both alike.</summary>
    internal interface ILogonProfile
    {
        string Account { get; set; }
        ILogonProfile Copy();
    }

    [Serializable]
    public class WEBProfile : ILogonProfile
    {
        public string Account { get; set; } = "";
        public string Password { get; set; } = "";
        public string FormId { get; set; } = "";
        public string FullAddr { get; set; } = "";
        public string SyncGuid { get; set; } = "";
        public OTPSTATUSType OTPType { get; set; }

        internal WEBProfile Copy()
        {
            return (WEBProfile)MemberwiseClone();
        }

        ILogonProfile ILogonProfile.Copy() { return Copy(); }
    }

    [Serializable]
    public class APPProfile : ILogonProfile
    {
        public string Account { get; set; } = "";
        public string Password { get; set; } = "";

        internal APPProfile Copy()
        {
            return (APPProfile)MemberwiseClone();
        }

        ILogonProfile ILogonProfile.Copy() { return Copy(); }
    }

    [Serializable]
    public class WEBShortcut
    {
        public string Url { get; set; } = "";
        public string FullAddr { get; set; } = "";
        public string IconRef { get; set; } = "";
        public string Tip { get; set; } = "";
        public string Guid { get; set; } = "";
        public int IsShowed { get; set; }
        public int IsPreloaded { get; set; }
        public int IsLocalize { get; set; }
        public SHORTCUTCATEGORYType CategoryType { get; set; }
        public uint Ratio { get; set; } = 1;

        internal WEBShortcut Copy()
        {
            return (WEBShortcut)MemberwiseClone();
        }
    }

    [Serializable]
    public class WEBQL
    {
        public string Url { get; set; } = "";
        public string FullAddr { get; set; } = "";
    }
}
