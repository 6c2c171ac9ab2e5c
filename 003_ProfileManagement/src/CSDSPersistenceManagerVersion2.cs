/*
 * Reads three encrypted profile stores, kept as .qlds files in one folder below the Windows system
 * directory, and rebuilds their contents as the library's Version2 entity objects. It can also
 * turn a Version2 user into an SDSUserVersion3 holding web shortcuts. Each public getter calls one
 * private loader, which resolves the file path, loads the icons assembly from the install
 * directory, derives a key and IV from three credential strings fetched through BioLayer, decrypts
 * the file into an object of a type from that assembly, and copies its fields across by
 * reflection. Nothing is cached, so every call repeats the whole load and decryption. Public
 * methods return 1 on success and 0 otherwise, swallow exceptions, and write entry, exit and error
 * lines through the logger the instance creates once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using BioLayerAdapter;



namespace ProfileManagement
{
    /// <summary>
    /// Keeps no loaded data between calls; its only state is the logger and the account utility
    /// object. Because the constructor is protected, code outside the class and its subclasses gets
    /// an instance only through GetInstance.
    /// </summary>
    public class CSDSPersistenceManagerVersion2
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards; nothing in this class
        /// resets it.
        /// </summary>
        private static CSDSPersistenceManagerVersion2 m_objPersistenceMgr;

        private CAccountUtilities m_objCAccountUtilities;

        /// <summary>
        /// Every method here writes Trace lines through this logger, including from its catch and
        /// finally blocks, so those blocks depend on it being set.
        /// </summary>
        private TSLogAdapter.TSLogNet m_objLogger;

        #region singleton
        /// <summary>
        /// Any exception from either constructor call is discarded, so the instance can exist with
        /// fields left null. The logger is created second, so a failure while creating the account
        /// utilities also leaves the logger null.
        /// </summary>
        protected CSDSPersistenceManagerVersion2()
        {
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();

                m_objLogger = new TSLogAdapter.TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds the instance on the first call and returns that same object on later calls.
        /// </summary>
        public static CSDSPersistenceManagerVersion2 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CSDSPersistenceManagerVersion2();
            }

            return m_objPersistenceMgr;
        }
        #endregion

        #region public method
        /// <summary>
        /// Looks up one user in the icon store chosen by QLIconDBType. LoadQLIcon loads and
        /// decrypts the whole file on every call, and the collection is then searched by user name
        /// and domain name. The result is 1 only when the load succeeds and GetUser reports 1;
        /// objUser_out stays null when the load fails.
        /// </summary>
        public Int32 GetQLIconUser(string strUserName, string strDomainName, eQLIconDataBaseTypeVersion2 QLIconDBType, out QLIconUserVersion2 objUser_out)
        {
            Int32 iResult = 0;

            // Set first because an out parameter needs a value on every path, including the one
            // through the catch block.
            objUser_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::GetQLIconUser()");
                QLIconUsersCollectionVersion2 objUserCollection = null;

                // A failed load, including an unknown QLIconDBType that resolves to an empty file
                // path, leaves iResult at 0 and skips GetUser.
                if (LoadQLIcon(QLIconDBType, out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");

                    // Matching on name and domain happens inside GetUser; only a return of exactly
                    // 1 counts as found.
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        iResult = 1;
                    }
                }

            }
            catch (Exception ex)
            {
                // LoadQLIcon already catches its own exceptions, so exceptions that reach this
                // point come from GetUser or from the logger calls.
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::GetQLIconUser():", ex.Message);
            }
            finally
            {
                // Runs on every path and logs the final 0 or 1.
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::GetQLIconUser() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Same lookup as GetQLIconUser, but against the single data store. There is no
        /// database-type argument because GetQLDSFileName returns one fixed path.
        /// </summary>
        public Int32 GetQLDSUser(string strUserName, string strDomainName, out QLDSUserVersion2 objUser_out)
        {
            Int32 iResult = 0;

            objUser_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::GetQLDSUser()");
                QLDSUsersCollectionVersion2 objUserCollection = null;

                if (LoadQLDS(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");

                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        iResult = 1;
                    }
                }

            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::GetQLDSUser():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::GetQLDSUser() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Builds an SDSUserVersion3 from an icon-store user by copying SID, Name and Domain and
        /// turning each icon of type QLIcon_External_DataBase into a web shortcut; icons of other
        /// types are dropped. ProfileV3 is created as soon as GetAllQLIcons returns 1, so it can be
        /// non-null while the result stays 0 because no icon qualified. The result becomes 1 once
        /// the first shortcut has been added.
        /// </summary>
        public Int32 ProfileUpgrade(QLIconUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3)
        {
            Int32 iResult = 0;

            // Stays null when ProfileV2 is null or its icon list can't be read.
            ProfileV3 = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::ProfileUpgrade()");

                if (ProfileV2 != null)
                {
                    m_objLogger.Trace("Start To Upgrade SDSUser");

                    ArrayList alIcons = null;
                    SDSWebShortcutVersion3 webShortCut = null;

                    // GetAllQLIcons fills alIcons through its out parameter; any return other than
                    // 1 leaves ProfileV3 null and the result 0.
                    if (ProfileV2.GetAllQLIcons(out alIcons) == 1)
                    {
                        ProfileV3 = new SDSUserVersion3();
                        // The identity fields are copied before the icon loop, so the new profile
                        // carries SID, Name and Domain even when none of its icons qualify.
                        ProfileV3.SID = ProfileV2.SID;
                        ProfileV3.Name = ProfileV2.Name;
                        ProfileV3.Domain = ProfileV2.Domain;

                        // The foreach casts each element to QLIconVersion2. An element of another
                        // type, or an icon with a null launch path, throws here or below; the
                        // catch then leaves ProfileV3 holding the shortcuts added before that
                        // point and iResult as it stood.
                        foreach (QLIconVersion2 aIcon in alIcons)
                        {
                            if (aIcon.QLIconType == eQLIconTypeVersion2.QLIcon_External_DataBase)
                            {
                                webShortCut = new SDSWebShortcutVersion3();

                                if ((!aIcon.QLIconLaunchPath.StartsWith(@"http:\\")) && (!aIcon.QLIconLaunchPath.StartsWith("http://")) &&
                                    (!aIcon.QLIconLaunchPath.StartsWith(@"https:\\")) && (!aIcon.QLIconLaunchPath.StartsWith("https://")))
                                {
                                    webShortCut.Url = "http://" + aIcon.QLIconLaunchPath;
                                    webShortCut.FullAddr = "http://" + aIcon.QLIconLaunchPath;
                                }
                                else
                                {
                                    webShortCut.Url = aIcon.QLIconLaunchPath;
                                    webShortCut.FullAddr = aIcon.QLIconLaunchPath;
                                }

                                // Every converted icon gets these same fixed values. Only Tip
                                // comes from the source icon, and IconRef and Guid are left empty.
                                webShortCut.IconRef = "";
                                webShortCut.Tip = aIcon.QLIconTip;
                                webShortCut.Guid = "";
                                webShortCut.IsShowed = 1;
                                webShortCut.IsPreloaded = 0;
                                webShortCut.IsLocalize = 1;
                                webShortCut.CategoryType = 1;
                                webShortCut.Ratio = 1;

                                if (!webShortCut.Url.EndsWith("/"))
                                {
                                    webShortCut.Url += "/";
                                }

                                ProfileV3.AddWebShortcut(webShortCut);

                                iResult = 1;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::ProfileUpgrade():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::ProfileUpgrade() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Converts a data-store user the same way, but an item qualifies only if its type is not
        /// QLIcon_External_NoDataBase and its QLDataBaseType is QLIcon_DataBase_Website. Items of
        /// type QLIcon_Internal_DataBase are mapped through the fixed table in
        /// InternalQLDataUpgrade, and every other qualifying item has its launch path normalised as
        /// in the icon overload. The result is 1 once at least one shortcut is added, and ProfileV3
        /// can be non-null with a result of 0.
        /// </summary>
        public Int32 ProfileUpgrade(QLDSUserVersion2 ProfileV2, out SDSUserVersion3 ProfileV3)
        {
            Int32 iResult = 0;

            ProfileV3 = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::ProfileUpgrade()");

                if (ProfileV2 != null)
                {
                    m_objLogger.Trace("Start To Upgrade SDSUser");

                    ArrayList alIcons = null;
                    SDSWebShortcutVersion3 webShortCut = null;

                    // As in the icon overload, ProfileV3 is created only when the item list comes
                    // back with a return of 1.
                    if (ProfileV2.GetAllQLDatas(out alIcons) == 1)
                    {
                        ProfileV3 = new SDSUserVersion3();
                        ProfileV3.SID = ProfileV2.SID;
                        ProfileV3.Name = ProfileV2.Name;
                        ProfileV3.Domain = ProfileV2.Domain;

                        // Each element is cast to QLDataVersion2, so the list must hold only that
                        // type; anything else throws into the catch block.
                        foreach (QLDataVersion2 aIcon in alIcons)
                        {
                            // Example: an internal item whose database type is
                            // QLIcon_DataBase_Application is skipped here, as is every
                            // QLIcon_External_NoDataBase item whatever its database type.
                            if ((aIcon.QLIconType != eQLIconTypeVersion2.QLIcon_External_NoDataBase) && 
                                (aIcon.QLDataBaseType == eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Website))
                            {
                                // This object is used only by the launch-path branch; in the
                                // internal branch, the out parameter of InternalQLDataUpgrade
                                // replaces it.
                                webShortCut = new SDSWebShortcutVersion3();

                                if (aIcon.QLIconType == eQLIconTypeVersion2.QLIcon_Internal_DataBase)
                                {
                                    // An internal item whose QLIconUri matches no table entry
                                    // makes this return false and is skipped without adding
                                    // anything. Table URLs that already end in a slash pass the
                                    // check below unchanged, while one ending in a path segment
                                    // such as /news becomes /news/.
                                    if (InternalQLDataUpgrade(aIcon, out webShortCut))
                                    {
                                        if (!webShortCut.Url.EndsWith("/"))
                                        {
                                            webShortCut.Url += "/";
                                        }

                                        ProfileV3.AddWebShortcut(webShortCut);

                                        iResult = 1;
                                    }
                                }
                                else
                                {
                                    // Same prefix rule and same case-sensitive comparison as in
                                    // the icon overload. For this branch, the outcome depends only
                                    // on the launch path, not on the icon URI.
                                    if ((!aIcon.QLIconLaunchPath.StartsWith(@"http:\\")) && (!aIcon.QLIconLaunchPath.StartsWith("http://")) &&
                                        (!aIcon.QLIconLaunchPath.StartsWith(@"https:\\")) && (!aIcon.QLIconLaunchPath.StartsWith("https://")))
                                    {
                                        webShortCut.Url = "http://" + aIcon.QLIconLaunchPath;
                                        webShortCut.FullAddr = "http://" + aIcon.QLIconLaunchPath;
                                    }
                                    else
                                    {
                                        webShortCut.Url = aIcon.QLIconLaunchPath;
                                        webShortCut.FullAddr = aIcon.QLIconLaunchPath;
                                    }

                                    webShortCut.IconRef = "";
                                    webShortCut.Tip = aIcon.QLIconTip;
                                    webShortCut.Guid = "";
                                    webShortCut.IsShowed = 1;
                                    webShortCut.IsPreloaded = 0;
                                    webShortCut.IsLocalize = 1;
                                    webShortCut.CategoryType = 1;
                                    webShortCut.Ratio = 1;

                                    if (!webShortCut.Url.EndsWith("/"))
                                    {
                                        webShortCut.Url += "/";
                                    }

                                    ProfileV3.AddWebShortcut(webShortCut);

                                    iResult = 1;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::ProfileUpgrade():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::ProfileUpgrade() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Returns the whole decrypted icon store for QLIconDBType. On success the collection holds
        /// one entry per user found, which can be none. On failure it is null, because LoadQLIcon
        /// clears its out parameter on every failing path.
        /// </summary>
        public Int32 GetAllQLIconUsersInfo(eQLIconDataBaseTypeVersion2 QLIconDBType, out QLIconUsersCollectionVersion2 objUserCollection_out)
        {
            Int32 iResult = 0;

            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::GetAllQLIconUsersInfo()");

                if (LoadQLIcon(QLIconDBType, out objUserCollection_out))
                {
                    iResult = 1;
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::GetAllQLIconUsersInfo():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::GetAllQLIconUsersInfo() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Returns the whole decrypted data store, with the same null-on-failure rule as the icon
        /// variant.
        /// </summary>
        public Int32 GetAllQLDSUsersInfo(out QLDSUsersCollectionVersion2 objUserCollection_out)
        {
            Int32 iResult = 0;

            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::GetAllQLDSUsersInfo()");

                if (LoadQLDS(out objUserCollection_out))
                {
                    iResult = 1;
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::GetAllQLDSUsersInfo():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::GetAllQLDSUsersInfo() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        /// <summary>
        /// Returns every image from the decrypted image store. An empty store still gives 1 with an
        /// empty collection.
        /// </summary>
        public Int32 GetAllQLImagesInfo(out QLImageCollectionVersion2 objCollection_out)
        {
            Int32 iResult = 0;

            objCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::GetAllQLImagesInfo()");

                if (LoadQLImage(out objCollection_out))
                {
                    iResult = 1;
                }
            }
            catch (Exception ex)
            {
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::GetAllQLImagesInfo():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::GetAllQLImagesInfo() With intResult =", iResult.ToString());
            }

            return iResult;
        }
        #endregion

        #region private method
        /// <summary>
        /// Maps a database type to one of four file names in a fixed folder below the Windows
        /// system directory. For a system directory S and QLIcon_DataBase_Action, the result is
        /// S\wocaffe\dmjadafq\ followed by the Action file name. Any other enum value gives an
        /// empty string, which makes LoadQLIcon skip loading and return false.
        /// </summary>
        private string GetQLIconFileName(eQLIconDataBaseTypeVersion2 QLIconDBType)
        {
            string loadPath = "";

            string SystemPath = "";

            string FilePath = "";

            // SpecialFolder.System resolves to the system directory of the running Windows
            // installation. The two folder names are appended with explicit backslashes, so the
            // path ends with a separator before the file name is added.
            SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

            loadPath = SystemPath + "\\wocaffe";

            loadPath += "\\dmjadafq\\";


            switch (QLIconDBType)
            {
                // The four stores share one folder and differ only in file name. A new database
                // type needs both a case here and a file at the resulting path; otherwise it falls
                // to the default and loads nothing.
                case eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Website:
                    FilePath = loadPath + "TrueSuite.Web.qlds";
                    break;
                case eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Application:
                    FilePath = loadPath + "TrueSuite.App.qlds";
                    break;
                case eQLIconDataBaseTypeVersion2.QLIcon_DataBase_CustomOEM:
                    FilePath = loadPath + "TrueSuite.OEM.qlds";
                    break;
                case eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Action:
                    FilePath = loadPath + "TrueSuite.Action.qlds";
                    break;
                default:
                    FilePath = "";
                    break;
            }

            return FilePath;
        }
        /// <summary>
        /// Returns the single data store path in the same folder as the icon stores. Unlike
        /// GetQLIconFileName, it never returns an empty string.
        /// </summary>
        private string GetQLDSFileName()
        {
            string loadPath = "";

            string SystemPath = "";

            string FilePath = "";

            SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

            loadPath = SystemPath + "\\wocaffe";

            loadPath += "\\dmjadafq\\";

            FilePath = loadPath + "TrueSuite.qlds";


            return FilePath;
        }
        /// <summary>
        /// Returns the image store path in that same folder; LoadQLImage is the method that reads
        /// it.
        /// </summary>
        private string GetQLImageFileName()
        {
            string loadPath = "";

            string SystemPath = "";

            string FilePath = "";

            SystemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);

            loadPath = SystemPath + "\\wocaffe";

            loadPath += "\\dmjadafq\\";

            FilePath = loadPath + "TrueSuite.Image.qlds";


            return FilePath;
        }
        /// <summary>
        /// Maps a built-in item to a shortcut with a preset Url and FullAddr, found by an exact,
        /// case-sensitive match of QLIconUri against a fixed list of resource paths. FullAddr
        /// differs from Url for some entries. The out shortcut is a new object even when false is
        /// returned. False also covers items whose type is not QLIcon_Internal_DataBase, although
        /// ProfileUpgrade calls this only for internal items.
        /// </summary>
        private bool InternalQLDataUpgrade(QLDataVersion2 QLData, out SDSWebShortcutVersion3 SDSWebShortcut)
        {
            bool bReturn = false;

            SDSWebShortcut = new SDSWebShortcutVersion3();

            if (QLData.QLIconType == eQLIconTypeVersion2.QLIcon_Internal_DataBase)
            {
                
                // Every branch sets the same fixed flag values that ProfileUpgrade uses for
                // converted launch paths and takes only Tip from the source item; the branches
                // differ only in Url and FullAddr.
                if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Aim.ico")
                {
                    SDSWebShortcut.Url = @"http://www.aim.com/";
                    SDSWebShortcut.FullAddr = @"http://www.aim.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Ask.ico")
                {
                    SDSWebShortcut.Url = @"http://www.ask.com/";
                    SDSWebShortcut.FullAddr = @"http://www.ask.com/jsignin?o=0&l=dir";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Bebo.ico")
                {
                    SDSWebShortcut.Url = @"http://www.bebo.com/";
                    SDSWebShortcut.FullAddr = @"http://www.bebo.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Delicious.ico")
                {
                    SDSWebShortcut.Url = @"http://www.delicious.com/";
                    SDSWebShortcut.FullAddr = @"https://secure.delicious.com/login?jump=ub";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Digg 1.ico")
                {
                    // This entry's Url ends in a path segment without a trailing slash, so
                    // ProfileUpgrade appends one before adding the shortcut.
                    SDSWebShortcut.Url = @"http://digg.com/news";
                    SDSWebShortcut.FullAddr = @"http://digg.com/news";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Friend-feed.ico")
                {
                    SDSWebShortcut.Url = @"http://friendfeed.com/";
                    SDSWebShortcut.FullAddr = @"http://friendfeed.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/LastFm.ico")
                {
                    SDSWebShortcut.Url = @"http://www.last.fm/";
                    SDSWebShortcut.FullAddr = @"https://www.last.fm/login";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Picasa.ico")
                {
                    SDSWebShortcut.Url = @"http://picasa.google.com/";
                    SDSWebShortcut.FullAddr = @"http://picasa.google.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Reddit.ico")
                {
                    SDSWebShortcut.Url = @"http://www.reddit.com/";
                    SDSWebShortcut.FullAddr = @"http://www.reddit.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Vimeo.ico")
                {
                    SDSWebShortcut.Url = @"http://www.vimeo.com/";
                    SDSWebShortcut.FullAddr = @"http://www.vimeo.com/log_in";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/Xanga 2.ico")
                {
                    SDSWebShortcut.Url = @"http://www.xanga.com/";
                    SDSWebShortcut.FullAddr = @"http://www.xanga.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/youku.png")
                {
                    SDSWebShortcut.Url = @"http://www.youku.com/";
                    SDSWebShortcut.FullAddr = @"http://www.youku.com/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
                else if (QLData.QLIconUri == @"/TrueSuite.Icons;component/ico/sina.png")
                {
                    SDSWebShortcut.Url = @"http://www.sina.com.cn/";
                    SDSWebShortcut.FullAddr = @"http://www.sina.com.cn/";
                    SDSWebShortcut.IconRef = "";
                    SDSWebShortcut.Tip = QLData.QLIconTip;
                    SDSWebShortcut.Guid = "";
                    SDSWebShortcut.IsShowed = 1;
                    SDSWebShortcut.IsPreloaded = 0;
                    SDSWebShortcut.IsLocalize = 1;
                    SDSWebShortcut.CategoryType = 1;
                    SDSWebShortcut.Ratio = 1;

                    bReturn = true;
                }
            }

            // On the false path, the out shortcut keeps its default field values, and
            // ProfileUpgrade discards it.
            return bReturn;
        }
        /// <summary>
        /// Decrypts one icon store and rebuilds it as a QLIconUsersCollectionVersion2. The steps
        /// run in order: resolve the file path, load the icons assembly, find three types and two
        /// methods by name, confirm the types can be instantiated, fetch the credential, derive key
        /// and IV, decrypt, then walk users and their icons by reflection. Every failure before
        /// decryption succeeds returns false with a null collection. After decryption, a non-1
        /// result from a source method still returns true with whatever users were added.
        /// </summary>
        private bool LoadQLIcon(eQLIconDataBaseTypeVersion2 QLIconDBType, out QLIconUsersCollectionVersion2 objUserCollection_out)
        {
            bool bReturn = false;

            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::LoadQLIcon()");
                string FilePath = GetQLIconFileName(QLIconDBType);
                string assemblyFile = "";
                CRouteServices objService = new CRouteServices();
                // The install directory comes back through the out parameter and is joined to the
                // assembly file name with no separator, so the returned path has to end with one.
                objService.GetInstallDirPath(out assemblyFile);
                assemblyFile += "TrueSuite.Icons.dll";
                // An empty path from an unknown database type skips everything below and leaves
                // bReturn false. The install-directory lookup above has already run by then.
                if (FilePath != null && FilePath != "")
                {
                    Assembly DynamiacDLL = null;
                    // Assembly.LoadFrom throws when the file can't be found or loaded, so such a
                    // failure goes to the catch block and not to the check below.
                    DynamiacDLL = Assembly.LoadFrom(assemblyFile);
                    if (DynamiacDLL == null || DynamiacDLL.FullName == null || DynamiacDLL.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");
                        return false;
                    }

                    Type UserCollectionType = null;
                    Type UserType = null;
                    Type IconType = null;

                    // The full type names, namespace included, must match those in the loaded
                    // assembly exactly. Assembly.GetType with a single string returns null for a
                    // name it can't find, and the check below turns that into a false result.
                    UserCollectionType = DynamiacDLL.GetType("TrueSuite.Icons.QLIconUsersCollection");
                    UserType = DynamiacDLL.GetType("TrueSuite.Icons.QLIconUser");
                    IconType = DynamiacDLL.GetType("TrueSuite.Icons.QLIcon");

                    if (UserCollectionType == null || UserCollectionType.FullName == null || UserCollectionType.FullName == "" ||
                        UserType == null || UserType.FullName == null || UserType.FullName == "" ||
                        IconType == null || IconType.FullName == null || IconType.FullName == "")
                    {
                        return false;
                    }

                    MethodInfo UserCollection_method = null;
                    MethodInfo User_method = null;

                    // Both methods are looked up by name plus one by-reference ArrayList
                    // parameter, which matches a ref or out ArrayList. An overload with any other
                    // parameter list is not found, and the method returns false.
                    UserCollection_method = UserCollectionType.GetMethod("UpgradeGetAllUser", new Type[] { typeof(ArrayList).MakeByRefType() });
                    User_method = UserType.GetMethod("GetAllQLIcons", new Type[] { typeof(ArrayList).MakeByRefType() });

                    if (UserCollection_method == null || UserCollection_method.Name == null || UserCollection_method.Name == "" ||
                        User_method == null || User_method.Name == null || User_method.Name == "")
                    {
                        return false;
                    }

                    Object UserCollection = null;
                    Object User = null;
                    Object Icon = null;

                    // These calls need public parameterless constructors. The collection instance
                    // is later replaced by the decrypted object through the out parameter, and the
                    // user and icon instances are overwritten by list elements in the loops.
                    UserCollection = Activator.CreateInstance(UserCollectionType);
                    User = Activator.CreateInstance(UserType);
                    Icon = Activator.CreateInstance(IconType);

                    if (UserCollection == null || User == null || Icon == null)
                    {
                        return false;
                    }


                    BioLayer bioLayer = new BioLayer();
                    BioLayerAdapter.Cert cert = new Cert();
                    // Each store has its own credential type, so each loader fetches its own Cert1
                    // to Cert3 triple. A false result skips decryption and leaves bReturn false.
                    bReturn = bioLayer.GetCredential(CERTType.CERT_SDS_QLICON_DATABASE, ref cert);


                    if (bReturn)
                    {
                        m_objLogger.Trace("Get Credential Success");
                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                        // The key text is the 16-byte MD5 hash of Cert1 followed by the hash of
                        // Cert2, each turned into 16 characters by ASCII decoding, for 32
                        // characters in all. The hash function, the encoding and the order of the
                        // two parts all determine the key string passed to DecryptObjectFromFile,
                        // so changing any of them changes the key.
                        string strKey = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert1)));
                        strKey += Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert2)));
                        // The IV is built the same way from Cert3 and is always 16 characters
                        // long. It must stay separate from the key text because
                        // DecryptObjectFromFile takes the two as different arguments.
                        string strIV = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert3)));

                        CAESEncrypt objEncrypt = new CAESEncrypt();
                        // On success, the out object is the deserialized collection. If its
                        // runtime type is not the type found above, invoking the collection method
                        // on it throws, and the catch returns false with a null collection.
                        bReturn = objEncrypt.DecryptObjectFromFile(FilePath, strKey, strIV, out UserCollection);
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("QLIcon Decrypt Success");
                        // Reset so that a null decrypted object ends as false; the output
                        // collection is created only when there is an object to read from.
                        bReturn = false;
                        if (UserCollection != null)
                        {
                            m_objLogger.Trace("Construct QLIconUsersCollection Successfully");
                            objUserCollection_out = new QLIconUsersCollectionVersion2();
                            bReturn = true;
                        }
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("Start To Construct QLIconUser List");

                        ArrayList alUsers = null;
                        Object[] oArgument = null;

                        ArrayList alIcons = null;
                        Object[] oArgument2 = null;

                        int Result = -1;

                        alUsers = new ArrayList();
                        // After the call, Invoke writes the by-reference parameter's final value
                        // back into the argument array. That is why the list is read from
                        // oArgument[0] and not from alUsers, which the callee may have replaced.
                        oArgument = new Object[1] { alUsers };

                        // The return value is unboxed to Int32, so the method must return int.
                        // Only 1 counts as success; any other value leaves the collection empty
                        // while this method still returns true.
                        Result = (Int32)UserCollection_method.Invoke(UserCollection, oArgument);

                        if (Result == 1)
                        {
                            m_objLogger.Trace("Construct QLIconUser List Successfully");
                            alUsers = (ArrayList)oArgument[0];

                            if (alUsers.Count > 0)
                            {
                                QLIconUserVersion2 objUserEntity = null;
                                QLIconVersion2 objIconEntity = null;

                                PropertyInfo UserProperty = null;

                                for (int i = 0; i < alUsers.Count; i++)
                                {
                                    // The properties of UserType are read from each element, so
                                    // every element must be an instance of that type, or GetValue
                                    // throws into the catch block.
                                    User = alUsers[i];
                                    objUserEntity = new QLIconUserVersion2();

                                    UserProperty = null;
                                    // MajorVersion and MinorVersion fall back to 0 when the
                                    // property is missing. The cast unboxes, so the property must
                                    // be of type uint, or an InvalidCastException ends the whole
                                    // load in the catch block.
                                    UserProperty = UserType.GetProperty("MajorVersion");
                                    if (UserProperty != null && "MajorVersion" == UserProperty.Name)
                                    {
                                        objUserEntity.MajorVersion = (UInt32)UserProperty.GetValue(User, null);
                                    }
                                    else
                                    {
                                        objUserEntity.MajorVersion = 0;
                                    }

                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("MinorVersion");
                                    if (UserProperty != null && "MinorVersion" == UserProperty.Name)
                                    {
                                        objUserEntity.MinorVersion = (UInt32)UserProperty.GetValue(User, null);
                                    }
                                    else
                                    {
                                        objUserEntity.MinorVersion = 0;
                                    }

                                    UserProperty = null;
                                    // When the SID, Name or Domain property is missing, the field
                                    // keeps whatever default QLIconUserVersion2 gives it; a null
                                    // value is copied as null.
                                    UserProperty = UserType.GetProperty("SID");
                                    if (UserProperty != null && "SID" == UserProperty.Name)
                                    {
                                        objUserEntity.SID = (String)UserProperty.GetValue(User, null);
                                    }
                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("Name");
                                    if (UserProperty != null && "Name" == UserProperty.Name)
                                    {
                                        objUserEntity.Name = (String)UserProperty.GetValue(User, null);
                                    }
                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("Domain");
                                    if (UserProperty != null && "Domain" == UserProperty.Name)
                                    {
                                        objUserEntity.Domain = (String)UserProperty.GetValue(User, null);
                                    }

                                    // A fresh list is passed for every user, so one user's icons
                                    // can't carry over to the next.
                                    alIcons = new ArrayList();
                                    oArgument2 = new Object[1] { alIcons };

                                    // When the per-user method returns anything but 1, the user is
                                    // still added below, only without icons.
                                    Result = (Int32)User_method.Invoke(User, oArgument2);


                                    if (Result == 1)
                                    {
                                        m_objLogger.Trace("Construct QLIcons Successfully");
                                        alIcons = (ArrayList)oArgument2[0];

                                        if (alIcons.Count > 0)
                                        {
                                            for (int j = 0; j < alIcons.Count; j++)
                                            {
                                                Icon = alIcons[j];
                                                objIconEntity = new QLIconVersion2();

                                                // Each icon property is copied only when present.
                                                // The unboxing cast to eQLIconTypeVersion2 succeeds
                                                // only when the boxed value is an enum or integer
                                                // with the same underlying type.
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconType");
                                                if (UserProperty != null && "QLIconType" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconType = (eQLIconTypeVersion2)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconUri");
                                                if (UserProperty != null && "QLIconUri" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconUri = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconTip");
                                                if (UserProperty != null && "QLIconTip" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconTip = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconLaunchPath");
                                                if (UserProperty != null && "QLIconLaunchPath" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconLaunchPath = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                // QLIconIsNeedSSO is unboxed to Boolean, so the
                                                // source property has to be bool.
                                                UserProperty = IconType.GetProperty("QLIconIsNeedSSO");
                                                if (UserProperty != null && "QLIconIsNeedSSO" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconIsNeedSSO = (Boolean)UserProperty.GetValue(Icon, null);
                                                }

                                                objUserEntity.AddQLIcon(objIconEntity);
                                            }
                                        }
                                    }


                                    // Users are added in the order the source method returned
                                    // them, each after all of its icons have been copied.
                                    objUserCollection_out.AddUser(objUserEntity);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a cast failure partway through the user loop, discards
                // the partly built collection, so callers get either a complete store or null.
                bReturn = false;
                objUserCollection_out = null;
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::LoadQLIcon():", ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns inside the try block, so those
                // paths log a false result as well.
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::LoadQLIcon() With bRet =", bReturn.ToString());
            }

            return bReturn;
        }
        /// <summary>
        /// Runs the same sequence as LoadQLIcon against the single data store file, the QLDS types
        /// of the icons assembly and the per-user GetAllQLDatas method, using its own credential
        /// type. Each item also carries QLDataFingerType and QLDataBaseType, and the second decides
        /// whether ProfileUpgrade converts the item at all.
        /// </summary>
        private bool LoadQLDS(out QLDSUsersCollectionVersion2 objUserCollection_out)
        {
            bool bReturn = false;

            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::LoadQLDS()");
                // GetQLDSFileName never returns an empty string, so the path check below passes on
                // every call here.
                string FilePath = GetQLDSFileName();
                string assemblyFile = "";
                CRouteServices objService = new CRouteServices();
                objService.GetInstallDirPath(out assemblyFile);
                assemblyFile += "TrueSuite.Icons.dll";
                if (FilePath != null && FilePath != "")
                {
                    Assembly DynamiacDLL = null;
                    DynamiacDLL = Assembly.LoadFrom(assemblyFile);
                    if (DynamiacDLL == null || DynamiacDLL.FullName == null || DynamiacDLL.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");
                        return false;
                    }

                    Type UserCollectionType = null;
                    Type UserType = null;
                    Type IconType = null;

                    UserCollectionType = DynamiacDLL.GetType("TrueSuite.Icons.QLDSUsersCollection");
                    UserType = DynamiacDLL.GetType("TrueSuite.Icons.QLDSUser");
                    IconType = DynamiacDLL.GetType("TrueSuite.Icons.QLData");

                    if (UserCollectionType == null || UserCollectionType.FullName == null || UserCollectionType.FullName == "" ||
                        UserType == null || UserType.FullName == null || UserType.FullName == "" ||
                        IconType == null || IconType.FullName == null || IconType.FullName == "")
                    {
                        return false;
                    }

                    MethodInfo UserCollection_method = null;
                    MethodInfo User_method = null;

                    UserCollection_method = UserCollectionType.GetMethod("UpgradeGetAllUser", new Type[] { typeof(ArrayList).MakeByRefType() });
                    User_method = UserType.GetMethod("GetAllQLDatas", new Type[] { typeof(ArrayList).MakeByRefType() });

                    if (UserCollection_method == null || UserCollection_method.Name == null || UserCollection_method.Name == "" ||
                        User_method == null || User_method.Name == null || User_method.Name == "")
                    {
                        return false;
                    }

                    Object UserCollection = null;
                    Object User = null;
                    Object Icon = null;

                    UserCollection = Activator.CreateInstance(UserCollectionType);
                    User = Activator.CreateInstance(UserType);
                    Icon = Activator.CreateInstance(IconType);

                    if (UserCollection == null || User == null || Icon == null)
                    {
                        return false;
                    }


                    BioLayer bioLayer = new BioLayer();
                    BioLayerAdapter.Cert cert = new Cert();
                    // Uses the data store's own credential type, so its key and IV come from a
                    // different triple than the icon stores'.
                    bReturn = bioLayer.GetCredential(CERTType.CERT_SDS_QLDATA_DATABASE, ref cert);


                    if (bReturn)
                    {
                        m_objLogger.Trace("Get Credential Success");
                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                        string strKey = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert1)));
                        strKey += Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert2)));
                        string strIV = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert3)));

                        CAESEncrypt objEncrypt = new CAESEncrypt();
                        bReturn = objEncrypt.DecryptObjectFromFile(FilePath, strKey, strIV, out UserCollection);
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("QLDS Decrypt Success");
                        bReturn = false;

                        if (UserCollection != null)
                        {
                            m_objLogger.Trace("Construct QLDSUsersCollection Successfully");
                            objUserCollection_out = new QLDSUsersCollectionVersion2();
                            bReturn = true;
                        }
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("Start To Construct QLDSUser List");

                        ArrayList alUsers = null;
                        Object[] oArgument = null;

                        ArrayList alIcons = null;
                        Object[] oArgument2 = null;

                        int Result = -1;

                        alUsers = new ArrayList();
                        oArgument = new Object[1] { alUsers };

                        // Result is reused below for each user's GetAllQLDatas call; only this
                        // first value decides whether any users are read.
                        Result = (Int32)UserCollection_method.Invoke(UserCollection, oArgument);

                        if (Result == 1)
                        {
                            m_objLogger.Trace("Construct QLDSUser List Successfully");
                            alUsers = (ArrayList)oArgument[0];

                            if (alUsers.Count > 0)
                            {
                                QLDSUserVersion2 objUserEntity = null;
                                QLDataVersion2 objIconEntity = null;

                                PropertyInfo UserProperty = null;

                                for (int i = 0; i < alUsers.Count; i++)
                                {
                                    User = alUsers[i];
                                    objUserEntity = new QLDSUserVersion2();

                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("MajorVersion");
                                    if (UserProperty != null && "MajorVersion" == UserProperty.Name)
                                    {
                                        objUserEntity.MajorVersion = (UInt32)UserProperty.GetValue(User, null);
                                    }
                                    else
                                    {
                                        objUserEntity.MajorVersion = 0;
                                    }

                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("MinorVersion");
                                    if (UserProperty != null && "MinorVersion" == UserProperty.Name)
                                    {
                                        objUserEntity.MinorVersion = (UInt32)UserProperty.GetValue(User, null);
                                    }
                                    else
                                    {
                                        objUserEntity.MinorVersion = 0;
                                    }

                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("SID");
                                    if (UserProperty != null && "SID" == UserProperty.Name)
                                    {
                                        objUserEntity.SID = (String)UserProperty.GetValue(User, null);
                                    }
                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("Name");
                                    if (UserProperty != null && "Name" == UserProperty.Name)
                                    {
                                        objUserEntity.Name = (String)UserProperty.GetValue(User, null);
                                    }
                                    UserProperty = null;
                                    UserProperty = UserType.GetProperty("Domain");
                                    if (UserProperty != null && "Domain" == UserProperty.Name)
                                    {
                                        objUserEntity.Domain = (String)UserProperty.GetValue(User, null);
                                    }

                                    alIcons = new ArrayList();
                                    oArgument2 = new Object[1] { alIcons };

                                    Result = (Int32)User_method.Invoke(User, oArgument2);


                                    if (Result == 1)
                                    {
                                        m_objLogger.Trace("Construct QLDatas Successfully");

                                        alIcons = (ArrayList)oArgument2[0];

                                        if (alIcons.Count > 0)
                                        {
                                            for (int j = 0; j < alIcons.Count; j++)
                                            {
                                                Icon = alIcons[j];
                                                objIconEntity = new QLDataVersion2();

                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconType");
                                                if (UserProperty != null && "QLIconType" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconType = (eQLIconTypeVersion2)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconUri");
                                                if (UserProperty != null && "QLIconUri" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconUri = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconTip");
                                                if (UserProperty != null && "QLIconTip" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconTip = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconLaunchPath");
                                                if (UserProperty != null && "QLIconLaunchPath" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconLaunchPath = (String)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLIconIsNeedSSO");
                                                if (UserProperty != null && "QLIconIsNeedSSO" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLIconIsNeedSSO = (Boolean)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                // If the source type lacks QLDataBaseType, the field
                                                // keeps its default, and ProfileUpgrade converts the
                                                // item only when that default equals
                                                // QLIcon_DataBase_Website.
                                                UserProperty = IconType.GetProperty("QLDataFingerType");
                                                if (UserProperty != null && "QLDataFingerType" == UserProperty.Name)
                                                {
                                                    // The unboxing cast to eFingerTypeVersion2 needs a
                                                    // boxed value with the same underlying type, just
                                                    // like the other enum casts here.
                                                    objIconEntity.QLDataFingerType = (eFingerTypeVersion2)UserProperty.GetValue(Icon, null);
                                                }
                                                UserProperty = null;
                                                UserProperty = IconType.GetProperty("QLDataBaseType");
                                                if (UserProperty != null && "QLDataBaseType" == UserProperty.Name)
                                                {
                                                    objIconEntity.QLDataBaseType = (eQLIconDataBaseTypeVersion2)UserProperty.GetValue(Icon, null);
                                                }

                                                objUserEntity.AddQLData(objIconEntity);
                                            }
                                        }
                                    }

                                    objUserCollection_out.AddUser(objUserEntity);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The same all-or-nothing rule as in LoadQLIcon: a partly filled collection is
                // never handed back.
                bReturn = false;
                objUserCollection_out = null;
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::LoadQLDS():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::LoadQLDS() With bRet =", bReturn.ToString());
            }

            return bReturn;
        }
        /// <summary>
        /// Decrypts the image store with its own credential type and copies each image's URI, raw
        /// bytes and existence flag. Unlike the user loaders, there is no per-user level: the
        /// collection's GetAllQLImages method returns the image objects directly, so only two types
        /// and one method are looked up.
        /// </summary>
        private bool LoadQLImage(out QLImageCollectionVersion2 objUserCollection_out)
        {
            bool bReturn = false;

            objUserCollection_out = null;

            try
            {
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion2::LoadQLImage()");

                string FilePath = GetQLImageFileName();

                string assemblyFile = "";

                CRouteServices objService = new CRouteServices();

                objService.GetInstallDirPath(out assemblyFile);

                assemblyFile += "TrueSuite.Icons.dll";

                if (FilePath != null && FilePath != "")
                {
                    Assembly DynamiacDLL = null;

                    DynamiacDLL = Assembly.LoadFrom(assemblyFile);

                    if (DynamiacDLL == null || DynamiacDLL.FullName == null || DynamiacDLL.FullName == "")
                    {
                        m_objLogger.Trace("Load Assembly Failed");

                        return false;
                    }

                    Type UserCollectionType = null;

                    Type ImageType = null;

                    UserCollectionType = DynamiacDLL.GetType("TrueSuite.Icons.QLImageCollection");

                    ImageType = DynamiacDLL.GetType("TrueSuite.Icons.QLImage");

                    if (UserCollectionType == null || UserCollectionType.FullName == null || 
                        UserCollectionType.FullName == "" || ImageType == null || 
                        ImageType.FullName == null || ImageType.FullName == "")
                    {
                        return false;
                    }

                    MethodInfo UserCollection_method = null;

                    UserCollection_method = UserCollectionType.GetMethod("GetAllQLImages", new Type[] { typeof(ArrayList).MakeByRefType() });

                    if (UserCollection_method == null || UserCollection_method.Name == null || UserCollection_method.Name == "")
                    {
                        return false;
                    }

                    Object UserCollection = null;

                    Object Image = null;

                    // The image instance only shows that the type has a public parameterless
                    // constructor; the loop overwrites it with each list element.
                    UserCollection = Activator.CreateInstance(UserCollectionType);

                    Image = Activator.CreateInstance(ImageType);

                    if (UserCollection == null || Image == null)
                    {
                        return false;
                    }


                    BioLayer bioLayer = new BioLayer();

                    BioLayerAdapter.Cert cert = new Cert();

                    bReturn = bioLayer.GetCredential(CERTType.CERT_SDS_QLIMAGE_DATABASE, ref cert);


                    if (bReturn)
                    {
                        m_objLogger.Trace("Get Credential Success");

                        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

                        string strKey = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert1)));

                        strKey += Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert2)));

                        string strIV = Encoding.ASCII.GetString(md5.ComputeHash(Encoding.ASCII.GetBytes(cert.Cert3)));

                        CAESEncrypt objEncrypt = new CAESEncrypt();

                        bReturn = objEncrypt.DecryptObjectFromFile(FilePath, strKey, strIV, out UserCollection);
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("QLImage Decrypt Success");

                        bReturn = false;

                        if (UserCollection != null)
                        {
                            m_objLogger.Trace("Construct QLDSUsersCollection Successfully");

                            objUserCollection_out = new QLImageCollectionVersion2();

                            bReturn = true;
                        }
                    }

                    if (bReturn)
                    {
                        m_objLogger.Trace("Start To Construct QLImage List");

                        ArrayList alImages = null;

                        Object[] oArgument = null;

                        int Result = -1;

                        alImages = new ArrayList();

                        oArgument = new Object[1] { alImages };

                        // As in the other loaders, the list is read back from oArgument[0], and
                        // only a return of 1 leads to images being copied.
                        Result = (Int32)UserCollection_method.Invoke(UserCollection, oArgument);

                        if (Result == 1)
                        {
                            m_objLogger.Trace("Construct QLImage List Successfully");

                            alImages = (ArrayList)oArgument[0];

                            if (alImages.Count > 0)
                            {
                                QLImageVersion2 objImageEntity = null;

                                PropertyInfo ImageProperty = null;

                                for (int i = 0; i < alImages.Count; i++)
                                {
                                    Image = alImages[i];

                                    objImageEntity = new QLImageVersion2();

                                    ImageProperty = null;

                                    ImageProperty = ImageType.GetProperty("QLImageUri");

                                    if (ImageProperty != null && ImageProperty.Name == "QLImageUri")
                                    {
                                        objImageEntity.QLImageUri = (string)ImageProperty.GetValue(Image, null);
                                    }

                                    ImageProperty = null;

                                    ImageProperty = ImageType.GetProperty("QLImageData");

                                    if (ImageProperty != null && ImageProperty.Name == "QLImageData")
                                    {
                                        // The cast requires the property to be of type byte[]; a
                                        // null value is stored as null.
                                        objImageEntity.QLImageData = (byte[])ImageProperty.GetValue(Image, null);
                                    }

                                    ImageProperty = null;

                                    ImageProperty = ImageType.GetProperty("IsQLImageExist");

                                    if (ImageProperty != null && ImageProperty.Name == "IsQLImageExist")
                                    {
                                        // IsQLImageExist must be a bool property. The flag is
                                        // copied as stored, and the image bytes are copied whether
                                        // or not it is set.
                                        objImageEntity.IsQLImageExist = (bool)ImageProperty.GetValue(Image, null);
                                    }

                                    // Images are added in list order; an empty list yields an
                                    // empty collection and a true result.
                                    objUserCollection_out.AddQLImage(objImageEntity);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception during the image copy discards the partial collection, as in the
                // user loaders.
                bReturn = false;
                objUserCollection_out = null;
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion2::LoadQLImage():", ex.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion2::LoadQLImage() With bRet =", bReturn.ToString());
            }

            return bReturn;
        }
        #endregion
    }
}
