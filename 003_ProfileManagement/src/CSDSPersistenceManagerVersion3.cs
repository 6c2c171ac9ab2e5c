/*
 * Reads and writes the current Windows account's web shortcuts and quick-launch entries through
 * BioLayer, and presents them as a user collection. Load builds a one-user collection from
 * Environment.UserName, Environment.UserDomainName, the account SID and the shortcuts BioLayer
 * returns. GetUser, GetAllUsersInfo and DeleteUser all read through Load. Save takes a collection
 * back, picks out the current account, rebuilds preloaded shortcuts from ShortcutsIconRef.xml in
 * the route service's shortcut directory, and writes the list with SetShortcuts.
 * Commit(QLDSUserVersion2) converts version 2 quick-launch records into per-finger WEBQL entries,
 * and each public method reports 1 for success and 0 otherwise, logging exceptions instead of
 * throwing them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections;
using TSLogAdapter;
using BioLayerAdapter;
using System.Collections.Generic;

namespace ProfileManagement
{
    /// <summary>
    /// Single shared instance. The constructor is protected, so callers outside a subclass reach
    /// the instance only through GetInstance.
    /// </summary>
    public class CSDSPersistenceManagerVersion3
    {
        
        /// <summary>
        /// Holds the one instance that GetInstance creates on its first call.
        /// </summary>
        static private CSDSPersistenceManagerVersion3 m_objPersistenceMgr;
        /// <summary>
        /// Supplies the SID that Load attaches to the user it builds.
        /// </summary>
        private CAccountUtilities m_objCAccountUtilities;
        /// <summary>
        /// Gives Save the directory in which ShortcutsIconRef.xml and the preload thumbnails are
        /// looked up.
        /// </summary>
        private CRouteServices m_objCRouteServices = null;
        /// <summary>
        /// Every method here except InternalQLDataUpgrade traces its entry, its exit with the
        /// result, and any exception message through this logger.
        /// </summary>
        private TSLogNet m_objLogger;

        /// <summary>
        /// The helpers are created in order, so if one constructor throws, the later fields stay
        /// unset, and the exception does not reach GetInstance.
        /// </summary>
        protected CSDSPersistenceManagerVersion3()
        {
            try
            {
                this.m_objCAccountUtilities = new CAccountUtilities();
                this.m_objCRouteServices = new CRouteServices();
                this.m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static CSDSPersistenceManagerVersion3 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CSDSPersistenceManagerVersion3();
            }
            return m_objPersistenceMgr;
        }

        /// <summary>
        /// Returns 1 only when Load succeeds and the collection's GetUser returns 1; otherwise it
        /// returns 0. The collection searched holds just the current Windows account that Load
        /// builds.
        /// </summary>
        public int GetUser(string strUserName, string strDomainName, out SDSUserVersion3 objUser_out)
        {
            int retValue = 0;
            // An out parameter must be assigned on every path, including the exception path, so it
            // is cleared before the try.
            objUser_out = null;

            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::GetUser()");

                // get UserCollection
                SDSUserCollectionVersion3 objUserCollection;
                // Load returns false only when it throws; a failed BioLayer read still produces a
                // collection holding the user.
                if (this.Load(out objUserCollection)) // load users info
                {
                    // log
                    m_objLogger.Trace("Load Successfully");

                    // search for specific user
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        retValue = 1;
                    }
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::GetUser():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::GetUser() With intResult =", retValue.ToString());
            }
            return retValue;
        }

        /// <summary>
        /// Returns 1 whenever Load succeeds, even when the user has no shortcuts because the
        /// BioLayer read failed.
        /// </summary>
        public int GetAllUsersInfo(out SDSUserCollectionVersion3 objUserCollection_out)
        {
            int retValue = 0;
            objUserCollection_out = null;

            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::GetAllUsersInfo()");

                if (this.Load(out objUserCollection_out))
                {
                    retValue = 1;
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::GetAllUsersInfo():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::GetAllUsersInfo() With intResult =", retValue.ToString());
            }
            return retValue;
        }


        /// <summary>
        /// Reads the current state, removes the user from that in-memory collection, and writes the
        /// result back with Save. It returns 1 only when all three steps succeed.
        /// </summary>
        public int DeleteUser(string strUserName, string strDomainName)
        {
            int retValue = 0;
            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::DeleteUser()");

                SDSUserCollectionVersion3 objUserCollection;
                if (this.GetAllUsersInfo(out objUserCollection) == 1)
                {
                    if(1 ==  objUserCollection.DeleteUser(strUserName, strDomainName))
                    {
                        // Save writes only the shortcuts of the collection entry that matches the
                        // current Windows account, so the outcome depends on what the collection
                        // still holds after the deletion.
                        if (this.Save(objUserCollection))
                        {
                            retValue = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::DeleteUser():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::DeleteUser() With intResult =", retValue.ToString());
            }
            return retValue;
        }


        /// <summary>
        /// Wraps the single user in a fresh collection so that Save can be reused. Save writes only
        /// if the collection's GetUser finds the current Windows account in it and that account has
        /// at least one shortcut.
        /// </summary>
        public int Commit(SDSUserVersion3 objUser)
        {
            int retValue = 0;
            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::Commit(SDSUserVersion3)");

                // A null user returns 0 without touching BioLayer.
                if (null != objUser)
                {
                    SDSUserCollectionVersion3 objUserCollection = new SDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);

                    if (this.Save(objUserCollection))
                    {
                        retValue = 1;
                    }
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::Commit(SDSUserVersion3):", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::Commit(SDSUserVersion3) With intResult =", retValue.ToString());
            }
            return retValue;
        }
        
        /// <summary>
        /// Converts version 2 quick-launch records into WEBQL entries. A record is stored only if
        /// its icon type is not external-without-database, its database type is website, and its
        /// finger maps to a version 3 slot. Each stored record goes to SetQL as a one-element list
        /// for its finger, so records for the same finger are written one after another in list
        /// order. Ret becomes 1 after the first stored record and is never reset.
        /// </summary>
        public int Commit(QLDSUserVersion2 objUser)
        {
            int Ret = 0;

            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::Commit(QLDSUserVersion2)");
                
                if (null != objUser)  // parameter checking.
                {
                    // log
                    m_objLogger.Trace("Start To Set QLs");                    

                    ArrayList QLDatas = null;
                    // Records are processed only when GetAllQLDatas returns 1; any other result
                    // leaves Ret at 0.
                    if (1 == objUser.GetAllQLDatas(out QLDatas))
                    {
                        BioLayer objBioLayer = new BioLayer();
                        List<WEBQL> QLs = new List<WEBQL>();
                        WEBQL objQL = null;
                        FingerType objFingerType = FingerType.FINGER_UNKNOWN;

                        // The foreach casts each ArrayList element to QLDataVersion2. An element
                        // of another type throws InvalidCastException, which the catch below logs,
                        // and that ends the loop with Ret unchanged.
                        foreach (QLDataVersion2 data in QLDatas)
                        {
                            if (data.QLIconType != eQLIconTypeVersion2.QLIcon_External_NoDataBase
                                 && data.QLDataBaseType == eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Website)
                            {
                                // A record whose finger has no version 3 slot is skipped without
                                // logging.
                                if (ConvertFingerType(data.QLDataFingerType, out objFingerType))
                                {
                                    // A new list is built for each record, so each SetQL call
                                    // carries only this record's entry.
                                    QLs = new List<WEBQL>();
                                    objQL = new WEBQL();

                                    // convert the internal icon
                                    if (data.QLIconType == eQLIconTypeVersion2.QLIcon_Internal_DataBase)
                                    {
                                        // Internal icons get fixed addresses, which
                                        // InternalQLDataUpgrade picks by matching QLIconUri.
                                        this.InternalQLDataUpgrade(data, out objQL);
                                    }
                                    else
                                    {
                                        if (!data.QLIconLaunchPath.StartsWith(@"http:\\") && !data.QLIconLaunchPath.StartsWith(@"http://") && !data.QLIconLaunchPath.StartsWith(@"https:\\") && !data.QLIconLaunchPath.StartsWith(@"https://"))
                                        {
                                            objQL.Url = @"http://" + data.QLIconLaunchPath;
                                            objQL.FullAddr = @"http://" + data.QLIconLaunchPath;
                                        }
                                        else
                                        {
                                            objQL.Url = data.QLIconLaunchPath;
                                            objQL.FullAddr = data.QLIconLaunchPath;
                                        }
                                    }

                                    if (!objQL.Url.EndsWith("/"))
                                    {
                                        objQL.Url = objQL.Url + @"/";
                                    }
                                    
                                    QLs.Add(objQL);

                                    // The result of SetQL is not checked, so Ret becomes 1 once
                                    // the call returns without throwing.
                                    objBioLayer.SetQL(objFingerType, QLs);

                                    Ret = 1;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::Commit(QLDSUserVersion2):", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::Commit(QLDSUserVersion2) With intResult =", Ret.ToString());
            }

            return Ret;
        }

        /// <summary>
        /// Builds the user from the account the process runs under. It returns false only when an
        /// exception occurs, and objUserCollection stays null if that happens before the collection
        /// is created.
        /// </summary>
        private bool Load(out SDSUserCollectionVersion3 objUserCollection)
        {
            bool bRet = false;
            objUserCollection = null;

            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::Load()");
	            
                SDSUserVersion3 objUser = new SDSUserVersion3();
                objUser.Name = System.Environment.UserName;
                objUser.Domain = System.Environment.UserDomainName;
                // The SID comes from CAccountUtilities for the same name and domain just set.
                objUser.SID = this.m_objCAccountUtilities.GetSID(objUser.Name, objUser.Domain);

                BioLayer objBioLayer = new BioLayer();
                List<WEBShortcut> objShortcutList = new List<WEBShortcut>();
                // bRet first records whether the BioLayer read worked; it is set to true
                // unconditionally afterwards.
                bRet = objBioLayer.GetShortcut(ref objShortcutList);

                if (bRet)
                {
                    // log
                    m_objLogger.Trace("Get WEBShortcut Successfully");

                    SDSWebShortcutVersion3 objShortcut =null;

                    foreach (WEBShortcut webShortcut in objShortcutList)
                    {
                        // A new object per shortcut copies every field. CategoryType is cast from
                        // the BioLayer enum to uint here, and Save casts it back.
                        objShortcut = new SDSWebShortcutVersion3();                         

                        objShortcut.Url = webShortcut.Url;
                        objShortcut.FullAddr = webShortcut.FullAddr;
                        objShortcut.IconRef = webShortcut.IconRef;
                        objShortcut.Tip = webShortcut.Tip;
                        objShortcut.Guid = webShortcut.Guid;
                        objShortcut.IsShowed = webShortcut.IsShowed;
                        objShortcut.IsPreloaded = webShortcut.IsPreloaded;
                        objShortcut.IsLocalize = webShortcut.IsLocalize;
                        objShortcut.CategoryType = (uint)webShortcut.CategoryType;
                        objShortcut.Ratio = webShortcut.Ratio;

                        objUser.AddWebShortcut(objShortcut);

                        // log
                        m_objLogger.Trace("WebShortcut Url Is: ", objShortcut.Url);
                    }

                    // construct output
                    objUserCollection = new SDSUserCollectionVersion3();
                    // The collection always holds exactly one user, the current account, with the
                    // shortcuts copied above.
                    objUserCollection.AddUser(objUser);
                }
                else
                {
                    // When the read fails, the user is still returned, with no shortcuts, so
                    // callers see success and an empty shortcut list.
                    objUserCollection = new SDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);
                }
                // Load reports success whatever GetShortcut returned.
                bRet = true;
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::Load():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::Load() With bRet =", bRet.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Writes the shortcuts of the current Windows account found in the collection; any other
        /// users in it are ignored. It returns true only when that account is found, has at least
        /// one shortcut, and SetShortcuts accepts the rebuilt list.
        /// </summary>
        private bool Save(SDSUserCollectionVersion3 objUserCollection)
        {
            bool bRet = false;
            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::Save()");

                // find user
                SDSUserVersion3 objUser = new SDSUserVersion3();
                // The preallocated object is replaced by whatever GetUser assigns to the out
                // parameter.
                if (objUserCollection.GetUser(System.Environment.UserName, Environment.UserDomainName, out objUser) == 1)
                {
                    // log
                    m_objLogger.Trace("GetUser Successfully");

                    ArrayList objShortcutList = new ArrayList();
                    // With zero shortcuts, nothing is written and Save returns false, so an
                    // emptied shortcut list never reaches BioLayer through this path.
                    if (objUser.GetAllWebShortcuts(out objShortcutList) > 0)
                    {
                        // log
                        m_objLogger.Trace("WebShortcuts Count Is ", objShortcutList.Count.ToString());

                        // write back
                        BioLayer objBioLayer = new BioLayer();
                        List<WEBShortcut> webShortcutList = new List<WEBShortcut>();
                        WEBShortcut objWebShortcut = null;

                        ShortcutItemList preloadShortcutList = new ShortcutItemList();
                        ArrayList objPreloadShortcutList = new ArrayList();
                        string strDirPath = "";
                        // The return value of GetShortcutDirPath is not checked. An empty
                        // strDirPath still forms the XML path below and turns off the thumbnail
                        // substitution further down.
                        m_objCRouteServices.GetShortcutDirPath(out strDirPath); 

                        // Supplies the ShortcutItem entries that preloaded shortcuts are matched
                        // against by UniqueID.
                        preloadShortcutList.LoadShortcutItemListFromXml(strDirPath + "\\ShortcutsIconRef.xml", out objPreloadShortcutList);

                        foreach (SDSWebShortcutVersion3 objShortcut in objShortcutList) 
                        {
                            // log
                            m_objLogger.Trace("WebShortcut Url Is ", objShortcut.Url);

                            // Each shortcut gets its own WEBShortcut, and exactly one of the two
                            // branches below adds it to the list.
                            objWebShortcut = new WEBShortcut();

                            // A preloaded shortcut is rebuilt from the ShortcutsIconRef.xml entry
                            // whose UniqueID matches its Guid, taking Url, FullAddr and Ratio from
                            // that entry. A preloaded shortcut with no match is written with its
                            // stored values.
                            bool bFound = false;
                            // Only IsPreloaded equal to 1 triggers the lookup; any other value
                            // keeps the stored values.
                            if (objShortcut.IsPreloaded == 1)
                            {
                                foreach (ShortcutItem preloadShortcut in objPreloadShortcutList)
                                {
                                    if (preloadShortcut.UniqueID == objShortcut.Guid)
                                    {
                                        objWebShortcut.Url = preloadShortcut.Uri;
                                        objWebShortcut.FullAddr = preloadShortcut.LoginUri;
                                        objWebShortcut.Ratio = preloadShortcut.Ratio;

                                        // A non-empty stored IconRef whose file no longer exists
                                        // is replaced by the directory plus the entry's
                                        // ThumbnailFileName, provided the directory is known. For
                                        // example, directory D and thumbnail t.png give D\t.png.
                                        // An empty or existing IconRef is kept.
                                        if ((objShortcut.IconRef != "") && !File.Exists(objShortcut.IconRef) && (strDirPath != ""))
                                        {
                                            objWebShortcut.IconRef = strDirPath + "\\" + preloadShortcut.ThumbnailFileName;
                                        }
                                        else
                                        {
                                            objWebShortcut.IconRef = objShortcut.IconRef;
                                        }

                                        objWebShortcut.Tip = objShortcut.Tip;
                                        objWebShortcut.Guid = objShortcut.Guid;
                                        objWebShortcut.IsShowed = objShortcut.IsShowed;
                                        objWebShortcut.IsPreloaded = objShortcut.IsPreloaded;
                                        objWebShortcut.IsLocalize = objShortcut.IsLocalize;
                                        // The uint is cast back to the BioLayer enum, reversing
                                        // the cast in Load.
                                        objWebShortcut.CategoryType = (SHORTCUTCATEGORYType)objShortcut.CategoryType;

                                        webShortcutList.Add(objWebShortcut);

                                        bFound = true;
                                        // The first entry whose UniqueID matches wins; later
                                        // duplicates are not consulted.
                                        break;
                                    }
                                }
                            }
                            // Reached for shortcuts that are not preloaded and for preloaded ones
                            // with no matching entry in the XML list.
                            if (!bFound)
                            {
                                objWebShortcut.Url = objShortcut.Url;
                                objWebShortcut.FullAddr = objShortcut.FullAddr;
                                objWebShortcut.IconRef = objShortcut.IconRef;
                                objWebShortcut.Tip = objShortcut.Tip;
                                objWebShortcut.Guid = objShortcut.Guid;
                                objWebShortcut.IsShowed = objShortcut.IsShowed;
                                objWebShortcut.IsPreloaded = objShortcut.IsPreloaded;
                                objWebShortcut.IsLocalize = objShortcut.IsLocalize;
                                objWebShortcut.CategoryType = (SHORTCUTCATEGORYType)objShortcut.CategoryType;
                                objWebShortcut.Ratio = objShortcut.Ratio;

                                webShortcutList.Add(objWebShortcut);
                            }
                        }

                        // write back shortcut
                        if ((webShortcutList.Count > 0) && objBioLayer.SetShortcuts(webShortcutList))
                        {
                            // log
                            m_objLogger.Trace("Set WEBShortcuts Successfully");
                            bRet = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::Save():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::Save() With bRet =", bRet.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Maps version 2 finger names to version 3 slots for each hand: thumb is slot 0, index 1,
        /// middle 2, ring 3 and pinkie 4. The left-hand cases are not listed in slot order, so read
        /// them by label. Any other value yields FINGER_UNKNOWN and false, and Commit then skips
        /// the record.
        /// </summary>
        private bool ConvertFingerType(eFingerTypeVersion2 objFingerTypeVersion2, out FingerType objFingerTypeVersion3)
        {
            bool bRet = false;
            objFingerTypeVersion3 = FingerType.FINGER_UNKNOWN;

            try
            {
                // log
                m_objLogger.Trace("Entering CSDSPersistenceManagerVersion3::ConvertFingerType()");

                switch (objFingerTypeVersion2)
                {
                    case eFingerTypeVersion2.FINGER_LEFT_INDEX:
                        objFingerTypeVersion3 = FingerType.FINGER_LEFT_SLOT1;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_LEFT_RING:
                        objFingerTypeVersion3 = FingerType.FINGER_LEFT_SLOT3;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_LEFT_MIDDLE:
                        objFingerTypeVersion3 = FingerType.FINGER_LEFT_SLOT2;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_LEFT_PINKIE:
                        objFingerTypeVersion3 = FingerType.FINGER_LEFT_SLOT4;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_LEFT_THUMB:
                        objFingerTypeVersion3 = FingerType.FINGER_LEFT_SLOT0;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_RIGHT_THUMB:
                        objFingerTypeVersion3 = FingerType.FINGER_RIGHT_SLOT0;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_RIGHT_INDEX:
                        objFingerTypeVersion3 = FingerType.FINGER_RIGHT_SLOT1;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_RIGHT_MIDDLE:
                        objFingerTypeVersion3 = FingerType.FINGER_RIGHT_SLOT2;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_RIGHT_RING:
                        objFingerTypeVersion3 = FingerType.FINGER_RIGHT_SLOT3;
                        bRet = true;
                        break;
                    case eFingerTypeVersion2.FINGER_RIGHT_PINKIE:
                        objFingerTypeVersion3 = FingerType.FINGER_RIGHT_SLOT4;
                        bRet = true;
                        break;
                    // Covers every value not listed above, including any unknown or added enum
                    // value.
                    default:
                        objFingerTypeVersion3 = FingerType.FINGER_UNKNOWN;
                        break;
                }
            }
            catch (Exception e)
            {
                // log
                m_objLogger.Trace("Exception Occured in CSDSPersistenceManagerVersion3::ConvertFingerType():", e.Message);
            }
            finally
            {
                // log
                m_objLogger.Trace("Exiting CSDSPersistenceManagerVersion3::ConvertFingerType() With bRet =", bRet.ToString());
            }

            return bRet;
        }

        /// <summary>
        /// Fills a new WEBQL from a fixed table of internal icon resource URIs. Each branch
        /// compares QLIconUri with a different literal, so at most one branch sets Url and
        /// FullAddr. With no match, or a non-internal icon type, both fields keep their WEBQL
        /// defaults and the method returns false.
        /// </summary>
        private bool InternalQLDataUpgrade(QLDataVersion2 QLData, out WEBQL QL)
        {
            bool bRet = false;
            QL = new WEBQL();

            // Repeats the caller's icon-type check, so a direct call with another type returns an
            // unfilled WEBQL and false.
            if (QLData.QLIconType == eQLIconTypeVersion2.QLIcon_Internal_DataBase)
            {
                // convert aim
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Aim.ico")
                {
                    QL.Url = "http://www.aim.com/";
                    QL.FullAddr = "http://www.aim.com/";

                    bRet = true;
                }

                // convert aol
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Aol.ico")
                {
                    QL.Url = "http://www.aol.com/";
                    QL.FullAddr = "https://my.screenname.aol.com/_cqr/login/login.psp?sitedomain=channel.aol.com";

                    bRet = true;
                }

                // convert ask
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Ask.ico")
                {
                    QL.Url = "http://www.ask.com/";
                    QL.FullAddr = "http://www.ask.com/jsignin?o=0&l=dir";

                    bRet = true;
                }

                // convert bebo
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Bebo.ico")
                {
                    QL.Url = "http://www.bebo.com/";
                    QL.FullAddr = "http://www.bebo.com/";

                    bRet = true;
                }

                // convert blogger
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Blogger.ico")
                {
                    QL.Url = "https://www.blogger.com/";
                    QL.FullAddr = "https://www.google.com/accounts/ServiceLogin?service=blogger&continue=https%3A%2F%2Fwww.blogger.com%2Floginz%3Fd%3Dhttp%253A%252F%252Fwww.blogger.com%252Fhome%26a%3DADD_SERVICE_FLAG&passive=true&alinsu=0&aplinsu=0&alwf=true&ltmpl=start&skipvpage=true&rm=false&showra=1&fpui=2&naui=8#s01";

                    bRet = true;
                }

                // convert delicious
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Delicious.ico")
                {
                    QL.Url = "http://www.delicious.com/";
                    QL.FullAddr = "https://secure.delicious.com/login?jump=ub";

                    bRet = true;
                }

                // convert digg
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Digg 1.ico")
                {
                    // This Url has no trailing slash; Commit(QLDSUserVersion2) appends one before
                    // storing it.
                    QL.Url = "http://digg.com/news";
                    QL.FullAddr = "http://digg.com/news";

                    bRet = true;
                }

                // convert facebook
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Facebook.ico")
                {
                    QL.Url = "http://www.facebook.com/";
                    QL.FullAddr = "http://www.facebook.com/";

                    bRet = true;
                }

                // convert flickr
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Flickr 2.ico")
                {
                    QL.Url = "http://www.flickr.com/";
                    QL.FullAddr = "https://login.yahoo.com/config/login?.src=flickr&.pc=5134&.scrumb=0&.pd=c%3DE0.GahOp2e4MjkX.5l2HgAoLkpmyPvccpVM-&.intl=us&.done=https%3A%2F%2Flogin.yahoo.com%2Fconfig%2Fvalidate%3F.src%3Dflickr%26.pc%3D5134%26.scrumb%3D0%26.pd%3Dc%253DE0.GahOp2e4MjkX.5l2HgAoLkpmyPvccpVM-%26.intl%3Dus%26.done%3Dhttp%253A%252F%252Fwww.flickr.com%252Fsignin%252Fyahoo%252F%253Fredir%253Dhttp%25253A%25252F%25252Fwww.flickr.com%25252F&rl=1";

                    bRet = true;
                }

                // convert friendfeed
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Friend-feed.ico")
                {
                    QL.Url = "http://friendfeed.com/";
                    // This FullAddr has no trailing slash, and Commit never normalizes FullAddr,
                    // so it is stored exactly as written.
                    QL.FullAddr = "http://friendfeed.com";

                    bRet = true;
                }

                // convert gmail
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Gmail.ico")
                {
                    QL.Url = "http://www.gmail.com/";
                    QL.FullAddr = "https://www.google.com/accounts/ServiceLogin?service=mail&passive=true&rm=false&continue=http://mail.google.com/mail/?ui=html&zy=l&bsv=1eic6yu9oa4y3&scc=1&ltmpl=default&ltmplcache=2";

                    bRet = true;
                }

                // convert google
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Google.ico")
                {
                    QL.Url = "http://www.google.com/";
                    QL.FullAddr = "https://www.google.com/accounts/ServiceLogin";

                    bRet = true;
                }

                // convert lastfm
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/LastFm.ico")
                {
                    QL.Url = "http://www.last.fm/";
                    QL.FullAddr = "https://www.last.fm/login";

                    bRet = true;
                }

                // convert linkedIn
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/LinkedIn.ico")
                {
                    QL.Url = "http://www.linkedin.com/";
                    QL.FullAddr = "https://www.linkedin.com/secure/login?trk=hb_signin";

                    bRet = true;
                }

                // convert msn hotmail live
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Msn Hotmail Live.ico")
                {
                    QL.Url = "http://www.live.com/";
                    QL.FullAddr = "http://login.live.com/login.srf?wa=wsignin1.0&rpsnv=11&ct=1279179800&rver=6.0.5285.0&wp=MBI&wreply=http://mail.live.com/default.aspx";

                    bRet = true;
                }

                // convert myspace
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Myspace.ico")
                {
                    QL.Url = "http://www.myspace.com/";
                    QL.FullAddr = "http://www.myspace.com/";

                    bRet = true;
                }

                // convert picasa
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Picasa.ico")
                {
                    QL.Url = "http://picasa.google.com/";
                    QL.FullAddr = "http://picasa.google.com/";

                    bRet = true;
                }

                // convert reddit
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Reddit.ico")
                {
                    QL.Url = "http://www.reddit.com/";
                    QL.FullAddr = "http://www.reddit.com/";

                    bRet = true;
                }

                // convert twitter
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Twitter 3.ico")
                {
                    QL.Url = "http://www.twitter.com/";
                    QL.FullAddr = "http://twitter.com/login";

                    bRet = true;
                }

                // convert vimeo
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Vimeo.ico")
                {
                    QL.Url = "http://www.vimeo.com/";
                    QL.FullAddr = "http://www.vimeo.com/log_in";

                    bRet = true;
                }

                // convert xanga
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Xanga 2.ico")
                {
                    QL.Url = "http://www.xanga.com/";
                    QL.FullAddr = "http://www.xanga.com/";

                    bRet = true;
                }

                // convert yahoo
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/Yahoo.ico")
                {
                    QL.Url = "http://www.yahoo.com/";
                    QL.FullAddr = "https://login.yahoo.com/config/login?.src=fpctx&.intl=us&.done=http://www.yahoo.com/";

                    bRet = true;
                }

                // convert youku
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/youku.png")
                {
                    QL.Url = "http://www.youku.com/";
                    QL.FullAddr = "http://www.youku.com/";

                    bRet = true;
                }

                // convert sina
                if (QLData.QLIconUri == "/TrueSuite.Icons;component/ico/sina.png")
                {
                    QL.Url = "http://www.sina.com.cn/";
                    QL.FullAddr = "http://www.sina.com.cn/";

                    bRet = true;
                }
            }

            // True means one of the table entries matched and both Url and FullAddr were set.
            return bRet;
        }
    }
}
