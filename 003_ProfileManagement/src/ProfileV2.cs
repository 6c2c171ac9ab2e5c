/*
 * Holds serializable version-2 profile records and the containers that own them: websites with
 * their login profiles, users with their icons, feature-package users with locked items, and user
 * collections searched by SID or by name and domain. Each container keeps its children in an
 * ArrayList, finds them by one string key ignoring case, and reports results as 1 for success or 0
 * otherwise, with found objects passed back through out parameters. Each record's GetHashCode
 * lowercases its fields, appends its children's hash codes as text, and hashes the joined string.
 * Clone builds a new object and clones child lists item by item. Calls made through
 * CShortcutDatastoreVersion2 go to one shared instance, which hands each of them to the
 * persistence manager's own shared instance.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace ProfileManagement
{
    // This class stores data for a single WDS website
    [Serializable]
    public class WDSWebsiteVersion2 : ICloneable
    {
        #region  Public Properties

        // Website name. Used for key
        public String Name
        {
            set
            {
                // Stored exactly as given; GetHashCode lowercases it, so names that differ only in
                // case hash alike.
                m_strWebsiteName = value;
            }
            get
            {
                return m_strWebsiteName;
            }
        }

        // SO profile name
        public String QLAccountName
        {
            get
            {
                // Holds the UserID of the profile that GetSOProfile returns; AddProfile,
                // DeleteProfile and SetSOProfile keep it in step with the list, but this setter
                // accepts any value without checking for a matching profile.
                return m_strQLAccountName;
            }

            set
            {
                m_strQLAccountName = value;
            }
        }

        // Profiles count
        public int ProfilesCount
        {
            get
            {
                // Counts every stored profile, duplicates included, because AddProfile does not
                // reject a UserID that is already present.
                return m_lstProfiles.Count;
            }
        }

        #endregion

        #region  Constructors

        // Default constructor
        public WDSWebsiteVersion2()
        {
            // Empty strings rather than null, so DeleteProfile and SetSOProfile can call ToLower
            // on QLAccountName on a freshly built object.
            m_strWebsiteName = "";
            m_strQLAccountName = "";
            m_lstProfiles = new ArrayList();
        }

        #endregion

        #region  ICloneable Members

        // Overrides GetHashCode
        public override int GetHashCode()
        {
            // Builds one string from the lowercased name, the lowercased SO profile name and each
            // profile's hash code in list order, then hashes that string. Values that differ only
            // in case give equal results, and reordering the profiles changes the result. Fields
            // are joined without separators, so name "ab" with account "c" hashes like name "a"
            // with account "bc".
            int iTempHashCode = 0;
            String hashCode = "";

            if(m_strWebsiteName != null)
                hashCode += m_strWebsiteName.ToLower();
            if(m_strQLAccountName != null)
                hashCode += m_strQLAccountName.ToLower();

            // Each child adds its hash as decimal text, for example -123 appends "-123"; ToLower
            // leaves digits unchanged.
            foreach (WDSProfileVersion2 profile in m_lstProfiles)
                hashCode += profile.GetHashCode().ToString().ToLower();

            iTempHashCode = hashCode.GetHashCode();

            return iTempHashCode;
        }

        // Clone this object
        public Object Clone()
        {
            // Copies both strings and clones every profile, so editing a profile in the clone does
            // not reach the original; QLAccountName is copied as it is rather than worked out
            // again.
            WDSWebsiteVersion2 websiteClone = new WDSWebsiteVersion2();
            websiteClone.Name = Name;
            websiteClone.QLAccountName = QLAccountName;

            // Profiles go straight into the private list, so AddProfile's validation and its
            // first-profile rule for QLAccountName do not run again.
            foreach (WDSProfileVersion2 profile in m_lstProfiles)
                websiteClone.m_lstProfiles.Add(profile.Clone());

            return websiteClone;
        }

        #endregion

        #region  Profiles Management

        // Retrieve a profile by its profile name
        public int GetProfile(
            String strProfileName,
            out WDSProfileVersion2 objProfile_out)
        {
            // Returns 1 and the first profile whose UserID equals the name ignoring case. A null,
            // empty or unmatched name returns 0 and leaves the out value null. The object returned
            // is the stored instance, not a copy.
            int nResult = 0;
            objProfile_out = null;

            if ((strProfileName != null) && (strProfileName != ""))
            {
                foreach (WDSProfileVersion2 profile in m_lstProfiles)
                {
                    // Both sides are lowercased before comparing, so "Alice" matches "ALICE".
                    if (profile.UserID.ToLower()
                        == strProfileName.ToLower())
                    {
                        objProfile_out = profile;
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }

        // Delete a profile by its profile name
        public int DeleteProfile(String strProfileName)
        {
            // Removes only the first profile whose UserID matches ignoring case, then repairs
            // QLAccountName so it still names a stored profile or is empty.
            int nResult = 0;

            if ((strProfileName != null) && (strProfileName != ""))
            {
                foreach (WDSProfileVersion2 profile in m_lstProfiles)
                {
                    if (profile.UserID.ToLower()
                        == strProfileName.ToLower())
                    {
                        // Leaving the loop right after Remove means the enumerator is never
                        // advanced over the changed list; ArrayList's enumerator would throw if it
                        // were.
                        m_lstProfiles.Remove(profile);
                        nResult = 1;
                        break;
                    }
                }

                if (nResult == 1)
                {
                    // Example: profiles A, B, C with B as SO profile; deleting B makes A, now
                    // first in the list, the SO profile, while deleting A leaves B in place.
                    // Deleting the last remaining profile sets the SO name to the empty string.
                    if (ProfilesCount > 0)
                    {
                        if (QLAccountName.ToLower()
                            == strProfileName.ToLower())
                        {
                            QLAccountName = ((WDSProfileVersion2)m_lstProfiles[0]).UserID;
                        }
                    }
                    else
                    {
                        QLAccountName = "";
                    }
                }
            }

            return nResult;
        }

        // Add a profile
        public int AddProfile(WDSProfileVersion2 objProfile)
        {
            // Appends any profile with a non-empty UserID, even when another profile already has
            // that UserID ignoring case; GetProfile and DeleteProfile then reach only the earlier
            // one.
            int nResult = 0;

            if (IsValidProfile(objProfile) == 1)
            {
                m_lstProfiles.Add(objProfile);
                nResult = 1;

                // A count of 1 right after adding means the list was empty, so only the first
                // profile added becomes the SO profile automatically; choosing another one needs
                // SetSOProfile.
                if (ProfilesCount == 1)
                {
                    QLAccountName = objProfile.UserID;
                }
            }

            return nResult;
        }

        // Returns all profiles
        public int GetAllProfiles(out ArrayList lstProfiles_out)
        {
            // The out list is always a new, non-null ArrayList holding the same profile objects.
            // Adding or removing entries in it does not touch this website, but changes made to a
            // profile inside it do. Returns 0 with an empty list when there are no profiles.
            lstProfiles_out = new ArrayList();
            int nResult = 0;

            if (m_lstProfiles.Count > 0)
            {
                foreach (WDSProfileVersion2 profile in m_lstProfiles)
                    lstProfiles_out.Add(profile);
                nResult = 1;
            }

            return nResult;
        }

        // Retrieve the SO profile of this site
        public int GetSOProfile(out WDSProfileVersion2 objProfile_out)
        {
            // Finds the profile named by QLAccountName, matching the way GetProfile does. Returns
            // 0 and null when the name is empty or no stored profile carries it, as after
            // QLAccountName has been set directly to an unknown name.
            int nResult = 0;
            objProfile_out = null;

            if ((QLAccountName != null) && (QLAccountName != ""))
            {
                foreach (WDSProfileVersion2 profile in m_lstProfiles)
                {
                    if (profile.UserID.ToLower()
                        == QLAccountName.ToLower())
                    {
                        objProfile_out = profile;
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }

        // Set the SO profile of this site
        public int SetSOProfile(String strQLAccountName)
        {
            // Returns 1 only when the name is non-empty, differs from the current SO name ignoring
            // case, and matches a stored UserID. Choosing the current SO profile again, in any
            // casing, returns 0 and changes nothing. The new value keeps the caller's casing, not
            // the profile's.
            int nResult = 0;

            if (strQLAccountName != null && strQLAccountName != "" && QLAccountName.ToLower() != strQLAccountName.ToLower())
            {
                foreach (WDSProfileVersion2 profile in m_lstProfiles)
                {
                    if (profile.UserID.ToLower() == strQLAccountName.ToLower())
                    {
                        QLAccountName = strQLAccountName;
                        nResult = 1;
                        break;
                    }
                }
            }
            return nResult;
        }

        private int IsValidProfile(WDSProfileVersion2 objProfile)
        {
            // Returns 1 for a non-null profile whose UserID is neither null nor empty, else 0; a
            // UserID made only of spaces passes.
            int bResult = 0;

            if ((objProfile != null) &&
                (objProfile.UserID != null) &&
                (objProfile.UserID != ""))
            {
                bResult = 1;
            }
            return (bResult);
        }

        #endregion

        #region  Private Members

        private String m_strWebsiteName;
        private String m_strQLAccountName;
        /// <summary>
        /// Every loop in this class casts its entries to WDSProfileVersion2; AddProfile and Clone
        /// are the shown code that adds to it.
        /// </summary>
        private ArrayList m_lstProfiles;

        #endregion
    }

    // This class holds WDS profiles
    [Serializable]
    public class WDSProfileVersion2 : ICloneable
    {
        #region  Public Properties

        /// <summary>
        /// Key that WDSWebsiteVersion2 uses for lookup, deletion and the SO profile, always
        /// compared ignoring case; changing it after the profile is added changes which name finds
        /// it.
        /// </summary>
        public String UserID
        {
            get
            {
                return m_strUserID;
            }

            set
            {
                m_strUserID = value;
            }
        }

        public String Password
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
        /// Kept as an int; the code shown only copies it and puts its decimal text into the hash,
        /// so any value is kept as set.
        /// </summary>
        public int IsLogInWithFP
        {
            get
            {
                return m_intIsLogInWithFP;
            }

            set
            {
                m_intIsLogInWithFP = value;
            }
        }

        public String FormId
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

        public String FullAddress
        {
            get
            {
                return m_strFullAddress;
            }

            set
            {
                m_strFullAddress = value;
            }
        }

        #endregion

        #region  Constructors

        public WDSProfileVersion2()
        {
            // A new profile has an empty UserID, so AddProfile rejects it until UserID is set.
            m_strUserID = "";
            m_strPassword = "";
            m_intIsLogInWithFP = 0;
            m_strFormId = "";
            m_strFullAddress = "";
        }

        #endregion

        #region  ICloneable Members

        // Overrides GetHashCode
        public override int GetHashCode()
        {
            // Joins the lowercased UserID and Password, the flag as decimal text, then FormId and
            // FullAddress, skipping any null string, and hashes the result. Two profiles that
            // differ only in the letter case of any field, password included, give the same value.
            String hashCode = "";

            if (m_strUserID != null)
                hashCode += m_strUserID.ToLower();
            if (m_strPassword != null)
                hashCode += m_strPassword.ToLower();

            hashCode += m_intIsLogInWithFP.ToString().ToLower();

            if (m_strFormId != null)
                hashCode += m_strFormId.ToLower();
            if (m_strFullAddress != null)
                hashCode += m_strFullAddress.ToLower();

            return hashCode.GetHashCode();
        }

        // Clone this object
        public Object Clone()
        {
            // Copies all five fields into a new profile; strings cannot be changed in place, so a
            // later assignment on either object does not affect the other.
            WDSProfileVersion2 oClone = new WDSProfileVersion2();
            oClone.UserID = UserID;
            oClone.Password= Password;
            oClone.IsLogInWithFP = IsLogInWithFP;
            oClone.FormId= m_strFormId;
            oClone.m_strFullAddress = m_strFullAddress;

            return oClone;
        }

        #endregion

        #region  Private Members

        private String m_strUserID;
        private String m_strPassword;
        private int m_intIsLogInWithFP;
        private String m_strFormId;
        private String m_strFullAddress;

        #endregion
    }

    // This class holds list of QLIcon users
    [Serializable]
    public class QLIconUsersCollectionVersion2
    {
        #region  Public Properties

        // QLIcon Database Type
        public eQLIconDataBaseTypeVersion2 QLIconDataBaseType
        {
            set
            {
                // Stored tag for the collection; adding, finding and deleting users in this class
                // never read it.
                m_objQLIconDataBaseType= value;
            }
            get
            {
                return m_objQLIconDataBaseType;
            }
        }
        #endregion

        #region  Constructors

        public QLIconUsersCollectionVersion2()
        {
            // Starts at QLIcon_DataBase_None until a caller sets the type.
            m_objQLIconDataBaseType = eQLIconDataBaseTypeVersion2.QLIcon_DataBase_None;
            m_lstUsers = new ArrayList();
        }

        #endregion

        #region Users Management

        // Retrieve a user by its user name and its domain name
        public int GetUser(
            String strUserName,
            String strDomainName,
            out QLIconUserVersion2 objUser_out)
        {
            // CAccountUtilities.IsValid first decides whether the name and domain can be used and,
            // through its out values, whether to match by SID. When it returns false, the method
            // returns 0 without scanning the list. A new CAccountUtilities is made on each call.
            objUser_out = null;
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if (objTempAccount.IsValid(strUserName, strDomainName, out bIsSIDBased, out SIDString))
            {
                bool bCheckResult = false;

                foreach (QLIconUserVersion2 user in m_lstUsers)
                {
                    bCheckResult = false;
                    // In SID mode only the SID from IsValid is compared and the given name and
                    // domain are ignored. Otherwise name and domain must both match ignoring case,
                    // so the same name in another domain is a different user.
                    if (bIsSIDBased)
                    {
                        bCheckResult = ((user.SID.ToLower() == SIDString.ToLower()));
                    }
                    else
                    {
                        bCheckResult = ((user.Name.ToLower() == strUserName.ToLower())
                            && (user.Domain.ToLower() == strDomainName.ToLower()));
                    }

                    if (bCheckResult)
                    {
                        objUser_out = user;
                        nResult = 1;
                        break;
                    }
                }
            }
            return nResult;
        }

        // Delete a user by its user name and user domain name
        public int DeleteUser(
            String strUserName,
            String strDomainName)
        {
            // Uses the same IsValid gate and the same SID or name-and-domain match as GetUser, and
            // removes only the first matching user.
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if (objTempAccount.IsValid(strUserName, strDomainName, out bIsSIDBased, out SIDString))
            {
                bool bCheckResult = false;

                foreach (QLIconUserVersion2 user in m_lstUsers)
                {
                    bCheckResult = false;
                    if (bIsSIDBased)
                    {
                        bCheckResult = ((user.SID.ToLower() == SIDString.ToLower()));
                    }
                    else
                    {
                        bCheckResult = ((user.Name.ToLower() == strUserName.ToLower())
                            && (user.Domain.ToLower() == strDomainName.ToLower()));
                    }
                    if (bCheckResult)
                    {
                        // Leaving the loop right after Remove keeps the foreach from advancing
                        // over the modified list.
                        m_lstUsers.Remove(user);
                        nResult = 1;
                        break;
                    }
                }
            }
            return nResult;
        }

        // Add a user
        public int AddUser(QLIconUserVersion2 objUser)
        {
            // Appends the user when it is non-null and IsValid accepts its Name and Domain. The
            // SID that IsValid returns is discarded, and no check is made for a user with the same
            // key, so GetUser and DeleteUser reach only the earliest of any duplicates.
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if ((objUser != null) &&
                objTempAccount.IsValid(objUser.Name, objUser.Domain, out bIsSIDBased, out SIDString))
            {
                m_lstUsers.Add(objUser);
                nResult = 1;
            }

            return nResult;
        }

        public int GetAllUsers(out ArrayList objlstUsers_out)
        {
            // Returns a new list holding the stored user objects themselves, or 0 with an empty,
            // non-null list when the collection is empty.
            objlstUsers_out = new ArrayList();
            int nResult = 0;

            if (m_lstUsers.Count > 0)
            {
                foreach (QLIconUserVersion2 user in m_lstUsers)
                    objlstUsers_out.Add(user);
                nResult = 1;
            }

            return nResult;
        }

        #endregion

        #region  Private Members

        private eQLIconDataBaseTypeVersion2 m_objQLIconDataBaseType;
        /// <summary>
        /// Each loop casts its entries to QLIconUserVersion2; AddUser is the shown code that fills
        /// it.
        /// </summary>
        private ArrayList m_lstUsers;
        #endregion
    }

    // This class holds QLIcons
    [Serializable]
    public class QLIconVersion2
    {
        #region  Public Properties

        /// <summary>
        /// Icon kind; the hash uses its enum name as text, not its number.
        /// </summary>
        public eQLIconTypeVersion2 QLIconType
        {
            set
            {
                m_objQLIconType = value;
            }
            get
            {
                return m_objQLIconType;
            }
        }

        /// <summary>
        /// Key for GetQLIcon and DeleteQLIcon in QLIconUserVersion2, compared ignoring case;
        /// AddQLIcon requires it to be non-empty.
        /// </summary>
        public String QLIconUri
        {
            set
            {
                m_strQLIconUri = value;
            }
            get
            {
                return m_strQLIconUri;
            }
        }

        public String QLIconTip
        {
            set
            {
                m_strQLIconTip = value;
            }
            get
            {
                return m_strQLIconTip;
            }
        }

        public String QLIconLaunchPath
        {
            set
            {
                m_strQLIconLaunchPath = value;
            }

            get
            {
                return m_strQLIconLaunchPath;
            }
        }

        /// <summary>
        /// Enters the hash as "true" or "false".
        /// </summary>
        public bool QLIconIsNeedSSO
        {
            get
            {
                return m_bQLIconIsNeedSSO;
            }

            set
            {
                m_bQLIconIsNeedSSO = value;
            }
        }
        #endregion

        #region  Constructors

        public QLIconVersion2()
        {
            // A new icon has an empty Uri, so AddQLIcon rejects it until QLIconUri is set.
            m_objQLIconType = eQLIconTypeVersion2.QLIcon_None;
            m_strQLIconUri = "";
            m_strQLIconTip = "";
            m_strQLIconLaunchPath = "";
            m_bQLIconIsNeedSSO = false;
        }

        #endregion

        #region  ICloneable Members

        // Overrides GetHashCode
        public override int GetHashCode()
        {
            // Joins the lowercased type name, Uri, tip and launch path, then the SSO flag text,
            // skipping any null string. There are no separators, so tip "ab" with path "c" and tip
            // "a" with path "bc" build the same string and hash alike.
            String hashCode = "";

            hashCode += m_objQLIconType.ToString().ToLower();

            if (m_strQLIconUri != null)
                hashCode += m_strQLIconUri.ToLower();
            if (m_strQLIconTip != null)
                hashCode += m_strQLIconTip.ToLower();
            if (m_strQLIconLaunchPath != null)
                hashCode += m_strQLIconLaunchPath.ToLower();

            hashCode += m_bQLIconIsNeedSSO.ToString().ToLower();

            return hashCode.GetHashCode();
        }

        // Clone this object
        public Object Clone()
        {
            // Copies all five properties; the class does not declare ICloneable, so callers use
            // Clone through the concrete type, as QLIconUserVersion2.Clone does.
            QLIconVersion2 qlIcon = new QLIconVersion2();
            qlIcon.QLIconType = QLIconType;
            qlIcon.QLIconUri = QLIconUri;
            qlIcon.QLIconTip = QLIconTip;
            qlIcon.QLIconLaunchPath = QLIconLaunchPath;
            qlIcon.QLIconIsNeedSSO = QLIconIsNeedSSO;

            return qlIcon;
        }

        #endregion

        #region  Private Members

        private eQLIconTypeVersion2 m_objQLIconType;
        private String m_strQLIconUri;
        private String m_strQLIconTip;
        private String m_strQLIconLaunchPath;
        private bool m_bQLIconIsNeedSSO;

        #endregion
    }

    // This class holds QLIcon User's settings
    [Serializable]
    public class QLIconUserVersion2 : ICloneable
    {
        #region  Public Properties

        public UInt32 MajorVersion
        {
            set
            {
                m_uiMajorVersion = value;
            }
            get
            {
                return m_uiMajorVersion;
            }
        }

        public UInt32 MinorVersion
        {
            set
            {
                m_uiMinorVersion = value;
            }
            get
            {
                return m_uiMinorVersion;
            }
        }

        // User SID
        public String SID
        {
            set
            {
                // Compared ignoring case by the user collection whenever IsValid reports a
                // SID-based lookup.
                m_strSID = value;
            }
            get
            {
                return m_strSID;
            }
        }

        // User Name
        public String Name
        {
            set
            {
                m_strUserName = value;
            }
            get
            {
                return m_strUserName;
            }
        }

        // User Domain
        public String Domain
        {
            set
            {
                m_strDomainName = value;
            }
            get
            {
                return m_strDomainName;
            }
        }

        // QLIcons count
        public int QLIconsCount
        {
            get
            {
                return m_lstQLIcons.Count;
            }
        }

        public CustomDataVersion2 CustomBuffer
        {
            set
            {
                // Replaces the stored object as a whole; GetHashCode calls GetHashCode on whatever
                // object is stored here.
                m_objCustomData = value;
            }
            get
            {
                return m_objCustomData;
            }
        }
        #endregion

        #region  Constructors

        // Default constructor
        public QLIconUserVersion2()
        {
            // A new user starts at version 2.4, and both numbers go into the hash.
            m_uiMajorVersion = 2;
            m_uiMinorVersion = 4;
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";
            m_lstQLIcons = new ArrayList();
            m_objCustomData= new CustomDataVersion2();
        }

        #endregion

        #region ICloneable Members

        // Overrides GetHashCode
        public override int GetHashCode()
        {
            // Joins the two version numbers, the lowercased SID, name and domain, each icon's hash
            // in list order and the custom data's hash, then hashes the whole string. The numbers
            // have no separator, so versions 2.41 and 24.1 both add "241".
            String hashCode = "";
            hashCode += m_uiMajorVersion.ToString().ToLower();
            hashCode += m_uiMinorVersion.ToString().ToLower();

            if(m_strSID != null)
                hashCode += m_strSID.ToLower();

            if(m_strUserName != null)
                hashCode += m_strUserName.ToLower();

            if(m_strDomainName != null)
                hashCode += m_strDomainName.ToLower();

            foreach(QLIconVersion2 qlIcon in m_lstQLIcons)
                hashCode += qlIcon.GetHashCode().ToString().ToLower();

            hashCode += m_objCustomData.GetHashCode().ToString().ToLower();

            return hashCode.GetHashCode();
        }

        // Clone this object
        public Object Clone()
        {
            // Copies the identity fields and clones each icon, but assigns CustomBuffer directly
            // rather than cloning it.
            QLIconUserVersion2 user = new QLIconUserVersion2();
            user.MajorVersion = MajorVersion;
            user.MinorVersion = MinorVersion;
            user.SID = SID;
            user.Name = Name;
            user.Domain = Domain;

            // Icons go straight into the private list, so AddQLIcon's Uri check is not run again.
            foreach (QLIconVersion2 qlIcon in m_lstQLIcons)
                user.m_lstQLIcons.Add(qlIcon.Clone());

            user.CustomBuffer = CustomBuffer;
            return user;
        }

        #endregion

        #region QLIcon Management

        // Retrieve a QLIcon by its Uri
        public int GetQLIcon(
            String strQLIconUri,
            out QLIconVersion2 objQLIcon_out)
        {
            // Returns 1 and the first stored icon whose Uri equals the argument ignoring case, or
            // 0 and null for a null, empty or unmatched Uri. The icon returned is the stored
            // instance.
            int nResult = 0;
            objQLIcon_out = null;

            if ((strQLIconUri != null) && (strQLIconUri != ""))
            {
                foreach (QLIconVersion2 qlIcon in m_lstQLIcons)
                {
                    if (qlIcon.QLIconUri.ToLower()
                        == strQLIconUri.ToLower())
                    {
                        objQLIcon_out = qlIcon;
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }

        // Delete a QLIcon by its Uri
        public int DeleteQLIcon(String strQLIconUri)
        {
            // Removes only the first icon matching the Uri ignoring case and then stops, so the
            // enumerator is not advanced after the list changes; a later duplicate with that Uri
            // stays.
            int nResult = 0;

            if ((strQLIconUri != null) && (strQLIconUri != ""))
            {
                foreach (QLIconVersion2 qlIcon in m_lstQLIcons)
                {
                    if (qlIcon.QLIconUri.ToLower()
                        == strQLIconUri.ToLower())
                    {
                        m_lstQLIcons.Remove(qlIcon);
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }

        // Add a QLIcon
        public int AddQLIcon(QLIconVersion2 objQLIcon)
        {
            // Appends any icon with a non-empty Uri, even if an icon with that Uri is already
            // stored.
            int nResult = 0;

            if (IsValidQLIcon(objQLIcon) == 1)
            {
                m_lstQLIcons.Add(objQLIcon);
                nResult = 1;
            }

            return nResult;
        }

        // Returns all QLIcons
        public int GetAllQLIcons(out ArrayList lstQLIcons_out)
        {
            // New, non-null list of the same icon objects; returns 0 with an empty list when there
            // are none.
            lstQLIcons_out = new ArrayList();
            int nResult = 0;

            if (m_lstQLIcons.Count > 0)
            {
                foreach (QLIconVersion2 qlIcon in m_lstQLIcons)
                    lstQLIcons_out.Add(qlIcon);
                nResult = 1;
            }

            return nResult;
        }

        private int IsValidQLIcon(QLIconVersion2 objQLIcon)
        {
            // Returns 1 for a non-null icon with a non-empty Uri, else 0.
            int bResult = 0;

            if ((objQLIcon != null) &&
                (objQLIcon.QLIconUri != null) &&
                (objQLIcon.QLIconUri != ""))
            {
                bResult = 1;
            }
            return (bResult);
        }

        #endregion

        #region  Private Members

        private UInt32 m_uiMajorVersion;
        private UInt32 m_uiMinorVersion;
        private String m_strSID;
        private String m_strUserName;
        private String m_strDomainName;
        private ArrayList m_lstQLIcons;
        private CustomDataVersion2 m_objCustomData;

        #endregion
    }

    // This class provides shortcut data store services
    public class CShortcutDatastoreVersion2: IShortcutDatastoreVersion2
    {
        /// <summary>
        /// Protected, so outside code obtains the object through GetInstance, while a derived class
        /// can still build its own.
        /// </summary>
        protected CShortcutDatastoreVersion2()
        {
        }

        public static CShortcutDatastoreVersion2 GetInstance()
        {
            // Created on the first call and reused on every later one.
            if (m_objDSInstance == null)
            {
                m_objDSInstance = new CShortcutDatastoreVersion2();
            }
            return m_objDSInstance;
        }

        public int GetQLIconUser(String strUserName, String strDomainName, eQLIconDataBaseTypeVersion2 QLIconDBType, out QLIconUserVersion2 objUser_export)
         {
            // Passes the request on unchanged to the persistence manager's shared instance; the
            // return code and the user come straight from it.
            return CSDSPersistenceManagerVersion2.GetInstance().GetQLIconUser(
                            strUserName,
                            strDomainName,
                            QLIconDBType,
                            out objUser_export);
         }

        public int GetQLDSUser(String strUserName, String strDomainName, out QLDSUserVersion2 objUser_export)
        {
            return CSDSPersistenceManagerVersion2.GetInstance().GetQLDSUser(
                            strUserName,
                            strDomainName,
                            out objUser_export);
        }

        public int GetAllQLImagesInfo(out QLImageCollectionVersion2 objCollection_out)
        {
            return CSDSPersistenceManagerVersion2.GetInstance().GetAllQLImagesInfo(out objCollection_out);
        }

        /// <summary>
        /// The two overloads reach the persistence manager's matching ProfileUpgrade by the type of
        /// the version-2 user passed in; both return an SDSUserVersion3 through the out parameter.
        /// </summary>
        public int ProfileUpgrade(QLIconUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3)
        {
            return CSDSPersistenceManagerVersion2.GetInstance().ProfileUpgrade(
                        ProfileV2,
                        out ProfileV3);
        }

        public int ProfileUpgrade(QLDSUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3)
        {
            return CSDSPersistenceManagerVersion2.GetInstance().ProfileUpgrade(
                        ProfileV2,
                        out ProfileV3);
        }

        #region Private Members
        /// <summary>
        /// Static, so every caller of GetInstance shares this one object.
        /// </summary>
        private static CShortcutDatastoreVersion2 m_objDSInstance;
        #endregion
    }

    // This class holds Feature Package User data
    [Serializable]
    public class FLDSUserVersion2 : ICloneable
    {
        #region  Public Properties

        public UInt32 MajorVersion
        {
            set
            {
                m_uiMajorVersion = value;
            }
            get
            {
                return m_uiMajorVersion;
            }
        }

        public UInt32 MinorVersion
        {
            set
            {
                m_uiMinorVersion = value;
            }
            get
            {
                return m_uiMinorVersion;
            }
        }

        // User SID
        public String SID
        {
            set
            {
                m_strSID = value;
            }
            get
            {
                return m_strSID;
            }
        }

        // User Name
        public String Name
        {
            set
            {
                m_strUserName = value;
            }
            get
            {
                return m_strUserName;
            }
        }

        // User Domain
        public String Domain
        {
            set
            {
                m_strDomainName = value;
            }
            get
            {
                return m_strDomainName;
            }
        }

        // Fearture Package Access (Enabled or Not)
        public bool FeatureStatus
        {
            set
            {
                // Enters the hash as "true" or "false".
                m_bFeatureStatus = value;
            }
            get
            {
                return m_bFeatureStatus;
            }
        }

        // User Guid
        public List<string> ListUserGuid
        {
            set
            {
                // Stores the caller's list reference itself, so later changes made through either
                // reference are seen by both.
                m_strListUserGuid = value;
            }
            get
            {
                return m_strListUserGuid;
            }
        }

        // Check Out Items
        public int LockedItemsCount
        {
            get
            {
                // Counts stored items, duplicates included, since AddItem does not reject a
                // repeated ItemPath.
                return m_lstLockedItems.Count;
            }
        }
        #endregion

        #region  Constructors

        // Default constructor
        public FLDSUserVersion2()
        {
            // A new user starts at version 2.2 with an empty GUID list and no locked items.
            m_uiMajorVersion = 2;
            m_uiMinorVersion = 2;
            m_strSID = "";
            m_strUserName = "";
            m_strDomainName = "";
            m_bFeatureStatus = false;
            m_strListUserGuid = new List<string>();
            m_lstLockedItems = new ArrayList();
        }

        #endregion

        #region  ICloneable Members

        // Overrides GetHashCode
        public override int GetHashCode()
        {
            // Joins the version numbers, the lowercased SID, name and domain, the feature flag
            // text, every GUID lowercased and each locked item's hash, in that order, then hashes
            // the string. GUIDs that differ only in letter case therefore hash alike.
            int iTempHashCode = 0;
            String hashCode = "";

            hashCode += m_uiMajorVersion.ToString().ToLower();
            hashCode += m_uiMinorVersion.ToString().ToLower();

            if(m_strSID != null)
                hashCode += m_strSID.ToLower();

            if(m_strUserName != null)
                hashCode += m_strUserName.ToLower();

            if(m_strDomainName != null)
                hashCode += m_strDomainName.ToLower();

            hashCode += m_bFeatureStatus.ToString().ToLower();

            foreach (string sGuid in m_strListUserGuid)
                hashCode += sGuid.ToLower();

            foreach (FLDSItemInfoVersion2 Item in m_lstLockedItems)
                hashCode += Item.GetHashCode().ToString().ToLower();

            iTempHashCode = hashCode.GetHashCode();
            return iTempHashCode;
        }

        // Clone this object
        public Object Clone()
        {
            // GUID strings are copied into the clone's own new list and each locked item is
            // cloned, so either object's lists can change without affecting the other.
            FLDSUserVersion2 oClone = new FLDSUserVersion2();
            oClone.MajorVersion = MajorVersion;
            oClone.MinorVersion = MinorVersion;
            oClone.SID = SID;
            oClone.Name = Name;
            oClone.Domain = Domain;
            oClone.FeatureStatus = FeatureStatus;
            foreach(string sGuid in m_strListUserGuid)
                oClone.m_strListUserGuid.Add(sGuid);

            foreach (FLDSItemInfoVersion2 Item in m_lstLockedItems)
                oClone.m_lstLockedItems.Add(Item.Clone());

            return oClone;
        }

        #endregion

        #region FPItemCollection Management

        // Retrieve a item by its Name
        public int GetItem(String strItemName,out FLDSItemInfoVersion2 objLockedItem_out)
        {
            // The argument is matched against each item's ItemPath ignoring case; null, empty or
            // unmatched input returns 0 and null.
            int nResult = 0;
            objLockedItem_out = null;

            if ((strItemName != null) && (strItemName != ""))
            {
                foreach (FLDSItemInfoVersion2 objLockedItem in m_lstLockedItems)
                {
                    if (objLockedItem.ItemPath.ToLower() == strItemName.ToLower())
                    {
                        objLockedItem_out = objLockedItem;
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }

        // Delete a item by its Path
        public int DeleteItem(String strItemName)
        {
            // Removes only the first item whose ItemPath matches ignoring case and then stops, so
            // the enumerator is not advanced over the changed list.
            int nResult = 0;

            if ((strItemName != null) && (strItemName != ""))
            {
                foreach (FLDSItemInfoVersion2 objLockedItem in m_lstLockedItems)
                {
                    if (objLockedItem.ItemPath.ToLower() == strItemName.ToLower())
                    {
                        m_lstLockedItems.Remove(objLockedItem);
                        nResult = 1;
                        break;
                    }
                }
            }

            return nResult;
        }
	 
        // Add a item
        public int AddItem(FLDSItemInfoVersion2 objLockedItem)
        {
            // Accepts any item with a non-empty ItemPath, without checking for one already stored
            // under that path.
            int nResult = 0;

            if (IsValidItem(objLockedItem) == 1)
            {
                m_lstLockedItems.Add(objLockedItem);
                nResult = 1;
            }

            return nResult;
        }

        // Returns all items
        public int GetAllItems(out ArrayList lstLockedItem_out)
        {
            // New, non-null list of the same item objects; returns 0 with an empty list when there
            // are none.
            lstLockedItem_out = new ArrayList();
            int nResult = 0;

            if (m_lstLockedItems.Count > 0)
            {
                foreach (FLDSItemInfoVersion2 objLockedItem in m_lstLockedItems)
                    lstLockedItem_out.Add(objLockedItem);
                nResult = 1;
            }

            return nResult;
        }

        private int IsValidItem(FLDSItemInfoVersion2 objLockedItem)
        {
            // Returns 1 for a non-null item with a non-empty ItemPath, else 0.
            int bResult = 0;

            if ((objLockedItem != null) &&(objLockedItem.ItemPath != null) &&(objLockedItem.ItemPath != ""))
            {
                bResult = 1;
            }
            return (bResult);
        }

        #endregion

        #region  Private Members

        private UInt32 m_uiMajorVersion;
        private UInt32 m_uiMinorVersion;
        private String m_strSID;
        private String m_strUserName;
        private String m_strDomainName;
        private bool m_bFeatureStatus;
        private List<string> m_strListUserGuid;
        /// <summary>
        /// Each loop casts its entries to FLDSItemInfoVersion2; AddItem and Clone are the shown
        /// code that adds to it.
        /// </summary>
        private ArrayList m_lstLockedItems;

        #endregion
    }

    // This class holds list of Feature Package users
    [Serializable]
    public class FLDSUsersCollectionVersion3
    {
        #region  Constructors

        public FLDSUsersCollectionVersion3()
        {
            // Starts empty; unlike the QLIcon user collection, it stores no database type.
            m_lstUsers = new ArrayList();
        }

        #endregion

        #region Users Management

        // Retrieve a user by its user name and its domain name
        public int GetUser(
            String strUserName,
            String strDomainName,
            out FLDSUserVersion3 objUser_out)
        {
            // Gated by CAccountUtilities.IsValid like the QLIcon user collection: a rejected name
            // or domain returns 0 and null without scanning.
            objUser_out = null;
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if (objTempAccount.IsValid(strUserName, strDomainName, out bIsSIDBased, out SIDString))
            {
                bool bCheckResult = false;

                foreach (FLDSUserVersion3 user in m_lstUsers)
                {
                    bCheckResult = false;
                    // SID mode compares only SIDs; name mode needs both name and domain to match
                    // ignoring case.
                    if (bIsSIDBased)
                    {
                        bCheckResult = ((user.SID.ToLower() == SIDString.ToLower()));
                    }
                    else
                    {
                        bCheckResult = ((user.Name.ToLower() == strUserName.ToLower())
                            && (user.Domain.ToLower() == strDomainName.ToLower()));
                    }

                    if (bCheckResult)
                    {
                        objUser_out = user;
                        nResult = 1;
                        break;
                    }
                }
            }
            return (nResult);
        }

        // Delete a user by its user name and user domain name
        public int DeleteUser(
            String strUserName,
            String strDomainName)
        {
            // Same gate and matching as GetUser; removes the first match, then leaves the loop
            // before the enumerator moves again.
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if (objTempAccount.IsValid(strUserName, strDomainName, out bIsSIDBased, out SIDString))
            {
                bool bCheckResult = false;

                foreach (FLDSUserVersion3 user in m_lstUsers)
                {
                    bCheckResult = false;
                    if (bIsSIDBased)
                    {
                        bCheckResult = ((user.SID.ToLower() == SIDString.ToLower()));
                    }
                    else
                    {
                        bCheckResult = ((user.Name.ToLower() == strUserName.ToLower())
                            && (user.Domain.ToLower() == strDomainName.ToLower()));
                    }
                    if (bCheckResult)
                    {
                        m_lstUsers.Remove(user);
                        nResult = 1;
                        break;
                    }
                }
            }
            return nResult;
        }

        // Add a user
        public int AddUser(FLDSUserVersion3 objUser)
        {
            // Appends a non-null user whose Name and Domain pass IsValid, with no duplicate check,
            // so lookups reach only the earliest of users sharing a key.
            int nResult = 0;
            bool bIsSIDBased = false;
            String SIDString = "";
            CAccountUtilities objTempAccount = new CAccountUtilities();

            if ((objUser != null) &&
                objTempAccount.IsValid(objUser.Name, objUser.Domain, out bIsSIDBased, out SIDString))
            {
                m_lstUsers.Add(objUser);
                nResult = 1;
            }

            return nResult;
        }

        public int GetAllUsers(out ArrayList objlstUsers_out)
        {
            // New, non-null list of the stored user objects; returns 0 with an empty list when
            // none are held.
            objlstUsers_out = new ArrayList();
            int nResult = 0;

            if (m_lstUsers.Count > 0)
            {
                foreach (FLDSUserVersion3 user in m_lstUsers)
                    objlstUsers_out.Add(user);
                nResult = 1;
            }

            return nResult;
        }

        #endregion

        #region Private Memebers

        /// <summary>
        /// Each loop casts its entries to FLDSUserVersion3; AddUser is the shown code that fills
        /// it.
        /// </summary>
        private ArrayList m_lstUsers;

        #endregion
    }
}
