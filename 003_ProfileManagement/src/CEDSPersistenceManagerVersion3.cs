/*
 * Loads and saves the current Windows account's profile data through BioLayer, returning int codes
 * (1 success, 0 failure) to callers. The private Load builds one EDSUserVersion3 for the logged-on
 * account from its sync account, touch and app control settings, vCard and an optional avatar
 * image file. It wraps that user in a new EDSUserCollectionVersion3. GetUser, GetAllUsersInfo and
 * DeleteUser all start from Load, and DeleteUser and Commit write back through the private Save.
 * Save only persists the collection entry that matches the current account, and only when bit 0 of
 * its flags is set. Each public method catches its exceptions, traces them and returns 0.
 */
#region using
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO;
using System.Collections.Generic;
using TSLogAdapter;
using BioLayerAdapter;
#endregion

namespace ProfileManagement
{
    /// <summary>
    /// The CEDSPersistenceManagerVersion3 class is a layer on top of BioLayer used to manage the existing user data 
    /// </summary>
    public class CEDSPersistenceManagerVersion3
    {
        #region Member Variables

        /// <summary>
        /// Single shared instance handed out by GetInstance; the constructor is protected, so
        /// outside code gets the object only through that method or a subclass.
        /// </summary>
        private static CEDSPersistenceManagerVersion3 m_objPersistenceMgr;
        private CAccountUtilities m_objCAccountUtilities;
        private TSLogNet m_objLogger;
        
        #endregion
        protected CEDSPersistenceManagerVersion3()
        {
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static CEDSPersistenceManagerVersion3 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CEDSPersistenceManagerVersion3();
            }
            return m_objPersistenceMgr;
        }

        /// <summary>
        /// Reads the stored profile and looks up the requested user in it; objUser_out stays null
        /// and 0 is returned when loading fails or no match is found.
        /// </summary>
        public int GetUser(String strUserName, String strDomainName, out EDSUserVersion3 objUser_out)
        {
            int iRetVal = 0;
            objUser_out = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::GetUser()");
                EDSUserCollectionVersion3 objUserCollection = null;
                // Load only ever produces a collection holding the current account, so whether the
                // lookup succeeds depends on how EDSUserCollectionVersion3.GetUser matches the
                // given names against that one entry.
                if (Load(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");
                    if ((objUserCollection.GetUser(strUserName, strDomainName, out objUser_out)) == 1)
                    {
                        iRetVal = 1;
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::GetUser():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::GetUser() With intResult =", iRetVal.ToString());
            }
            return iRetVal;
        }
        /// <summary>
        /// Returns the freshly loaded collection; it is rebuilt from BioLayer on every call rather
        /// than cached.
        /// </summary>
        public int GetAllUsersInfo(out EDSUserCollectionVersion3 objUserCollection_out)
        {
            int iRetVal = 0;
            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::GetAllUsersInfo()");                
                if (Load(out objUserCollection_out))
                {
                    iRetVal = 1;
                }
            }
            catch(Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::GetAllUsersInfo():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::GetAllUsersInfo() With intResult =", iRetVal.ToString());
            }
            return iRetVal;
        }
        /// <summary>
        /// Loads the collection, removes the named user from it, then saves the result with flag 1
        /// so that the vCard and avatar write path runs.
        /// </summary>
        public int DeleteUser(String strUserName, String strDomainName)
        {
            int iRetVal = 0;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::DeleteUser()");
                EDSUserCollectionVersion3 objUserCollection;
                if ((GetAllUsersInfo(out objUserCollection)) == 1)
                {
                    // Delete the specific user
                    if ((objUserCollection.DeleteUser(strUserName, strDomainName)) == 1)
                    {
                        // Save reads the current account's entry from the modified collection, so
                        // what gets written depends on what remains in it after the delete.
                        if (Save(objUserCollection,1))
                        {
                            iRetVal = 1;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::DeleteUser():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::DeleteUser() With intResult =", iRetVal.ToString());
            }
            return iRetVal;
        }

        /// <summary>
        /// A null user does nothing and returns 0. Otherwise the user is wrapped in a one-item
        /// collection and passed to Save with the caller's flags.
        /// </summary>
        public int Commit(EDSUserVersion3 objUser, int iflags)
        {
            int iRetVal = 0;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::Commit()");
                // If the user is not null, this is an Add/Update and we need to save
                if (objUser != null)
                {
                    // Save looks up the current Windows account in this collection, so a user
                    // whose name or domain does not match that account is not written.
                    EDSUserCollectionVersion3 objUserCollection = new EDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);

                    if (Save(objUserCollection, iflags))
                    {
                        iRetVal = 1;
                    }
                }                
                
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::Commit():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::Commit() With intResult =", iRetVal.ToString());
            }
            return iRetVal;
        }
        /// <summary>
        /// Copies the user's sync account fields into a new SyncID only when account and password
        /// are non-empty and both IsActive and IsLogoned are non-zero. This is the same test Load
        /// applies, so it returns 0 for a user Load left without sync details.
        /// </summary>
        public int GetSyncID(EDSUserVersion3 objUser, out SyncID objSyncID)
        {
            int iRetVal = 0;
            objSyncID = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::GetSyncID()");
                if ((objUser != null) && (objUser.SyncIDAccount != "") && (objUser.SyncIDAccount != null)
                    && (objUser.SyncIDPassword != "") && (objUser.SyncIDPassword != null) && (objUser.SyncIDIsActive != 0) && (objUser.SyncIDIsLogoned != 0))
                {
                    m_objLogger.Trace("Valid SyncID");

                    objSyncID = new SyncID();
                    objSyncID.Account = objUser.SyncIDAccount;
                    objSyncID.Password = objUser.SyncIDPassword;
                    objSyncID.IsSecured = objUser.SyncIDIsSecured;
                    objSyncID.IsLogoned = objUser.SyncIDIsLogoned;
                    objSyncID.IsActive = objUser.SyncIDIsActive;
                    iRetVal = 1;
                }
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::GetSyncID():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::GetSyncID() With intResult =", iRetVal.ToString());
            }
            return iRetVal;
        }

        /// <summary>
        /// This function contains logic for loading the current user and its settings info from Biolayer to CollectionObject.
        /// </summary>
        /// <param name="objUserCollection">Out parameter of type EDSUserCollectionVersion3</param>
        /// <returns>Status of Load Call</returns>
        private bool Load(out EDSUserCollectionVersion3 objUserCollection)
        {
            // bRet is reused as the success flag for each BioLayer read in turn; each block sets
            // it back to false before attempting its next read.
            bool bRet = false;
            objUserCollection = null;
            FileStream fsAvatarImage = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::Load()");             

                // The user is always the logged-on account, with its SID resolved from name and
                // domain, whatever user a caller later asks for.
                EDSUserVersion3 objUser = new EDSUserVersion3();
                objUser.Name = Environment.UserName;
                objUser.Domain = Environment.UserDomainName;
                objUser.SID = m_objCAccountUtilities.GetSID(objUser.Name, objUser.Domain);

                BioLayer objBioLayer = new BioLayer();

                List<SyncID> listSyncID = new List<SyncID>();
                TouchControlSetting objTouchControlSetting = new TouchControlSetting();
                APPControlSetting objAPPControlSetting = new APPControlSetting();
                vCard objvCard = new vCard();
                // The avatar image lives at a fixed avatar.jpg path under the local application
                // data folder; Save writes to the same path.
                String strAvatarImagePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                strAvatarImagePath += @"\AuthenTec\TrueSuite\avatar.jpg";
                // A failed sync account read does not stop the load, because bRet is overwritten
                // by the touch control read that follows.
                bRet = objBioLayer.GetSyncID(ref listSyncID);
                if (bRet == true)
                {
                    m_objLogger.Trace("Load SyncID Successfully");
                    bRet = false;
                    // Only the first sync account is used. A successful read that returns an empty
                    // list leaves the user without sync account details.
                    if ((listSyncID.Count > 0) && (listSyncID[0].Account != "") && (listSyncID[0].Account != null) 
                        && (listSyncID[0].Password != "") && (listSyncID[0].Password != null) 
                        && (listSyncID[0].IsActive != 0) && (listSyncID[0].IsLogoned != 0))
                    {

                        m_objLogger.Trace("Valid SyncID");

                        objUser.SyncIDAccount = listSyncID[0].Account;
                        objUser.SyncIDPassword = listSyncID[0].Password;
                        objUser.SyncIDIsSecured = listSyncID[0].IsSecured;
                        objUser.SyncIDIsLogoned = listSyncID[0].IsLogoned;
                        objUser.SyncIDIsActive = listSyncID[0].IsActive;
                    }     
                } 
                // From here the reads are chained: app control settings are read only if touch
                // settings succeeded, and the vCard only if app settings succeeded. Any failure
                // leaves bRet false and no collection is returned.
                bRet = objBioLayer.GetSetting(ref objTouchControlSetting);
                if (bRet == true)
                {
                    m_objLogger.Trace("Load TouchControlSetting Successfully");
                    bRet = false;
                    objUser.IsFusEnabled = objTouchControlSetting.IsFusEnabled;
                    objUser.IsQLEnabled = objTouchControlSetting.IsQLEnabled;
                    objUser.IsNavEnabled = objTouchControlSetting.IsNavEnabled;
                    objUser.IsTTLEnabled = objTouchControlSetting.IsTTLEnabled;
                    objUser.IsLaunchSiteEnabled = objTouchControlSetting.IsLaunchSiteEnabled;
                    bRet = objBioLayer.GetSetting(ref objAPPControlSetting);
                }
                if (bRet == true)
                {
                    m_objLogger.Trace("Load APPControlSetting Successfully");
                    bRet = false;
                    objUser.IsLEDEnabled = objAPPControlSetting.IsLEDEnabled;
                    objUser.IsWLOEnabled = objAPPControlSetting.IsWLOEnabled;
                    objUser.IsAlwaysRememberPWDEnabled = objAPPControlSetting.IsAlwaysRememberPWDEnabled;
                    bRet = objBioLayer.GetvCard(ref objvCard);
                }
                if (bRet == true)
                {
                    m_objLogger.Trace("Load vCard Successfully");
                    bRet = false;
                    objUser.Nickname = objvCard.Nickname;
                    objUser.FullName = objvCard.FullName;
                    objUser.Location = objvCard.Location;
                    objUser.Email = objvCard.Email;
                    objUser.Website = objvCard.Website;
                    objUser.PhoneMobile = objvCard.PhoneMobile;
                    objUser.Country = objvCard.Country;
                    objUser.ZIP = objvCard.ZIP;
                    objUser.SkypeID = objvCard.SkypeID;

                    objUser.IsAvatarImageExist = false;
                    objUser.AvatarImageData = null;

                    // The avatar is optional. A missing file, or a zero-length one, leaves
                    // IsAvatarImageExist false and AvatarImageData null, and the load still
                    // succeeds.
                    if (File.Exists(strAvatarImagePath))
                    {
                        m_objLogger.Trace("AvatarImage Exist");
                        fsAvatarImage = new FileStream(strAvatarImagePath, FileMode.Open, FileAccess.Read);

                        if (fsAvatarImage.Length != 0)
                        {
                            FileStreamUtilities objFileStreamUtilities = new FileStreamUtilities();
                            // The buffer is sized to the whole file so the image can be read into
                            // it in a single call.
                            objUser.AvatarImageData = new byte[fsAvatarImage.Length];
                            
                            objFileStreamUtilities.ReadFromFileStream(fsAvatarImage, 0, objUser.AvatarImageData, fsAvatarImage.Length);
                            
                            objUser.IsAvatarImageExist = true;
                        }
                        if (fsAvatarImage != null)
                        {
                            fsAvatarImage.Close();
                            fsAvatarImage = null;
                        }
                    }
                    // Reaching this point after a successful vCard read marks the whole load as
                    // successful, whether or not an avatar was found.
                    bRet = true;
                }
                if(bRet == true)
                {
                    m_objLogger.Trace("Load AvatarImage Successfully");
                    objUserCollection = new EDSUserCollectionVersion3();
                    objUserCollection.AddUser(objUser);
                }
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::Load():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::Load() With bRet =", bRet.ToString());
                // Closes the avatar stream if an exception was thrown between opening and the
                // normal close above.
                if (fsAvatarImage != null)
                {
                    fsAvatarImage.Close();
                    fsAvatarImage = null;
                }

            }
            return bRet;
        }
        /// <summary>
        /// This function contains logic for saving the current user's vCard and avatar info from CollectionObject to Biolayer.
        /// </summary>
        /// <param name="objUserCollection">Parameter of type EDSUserCollectionVersion3</param>
        /// <param name="iflags">  EDS_SAVE_USER - 0x00000001</param>
        /// <returns>Status of Save Call</returns>
        private bool Save(EDSUserCollectionVersion3 objUserCollection, int iflags)
        {
            // The return value reflects only the SetvCard result; the avatar file write does not
            // change it.
            bool bRet = false;
            FileStream fsAvatarImage = null;
            try
            {
                m_objLogger.Trace("Entering CEDSPersistenceManagerVersion3::Save()");

                EDSUserVersion3 objUser = new EDSUserVersion3();               

                // Only the collection entry for the current Windows account is saved; any other
                // users in the collection are ignored.
                if ((objUserCollection.GetUser(Environment.UserName, Environment.UserDomainName, out objUser) == 1))
                {  
                    m_objLogger.Trace("GetUser Successfully");
                  
                    BioLayer objBioLayer = new BioLayer();
                    int iSaveUser = 0;
                    // Bit 0 of the flags selects the user save. For example, iflags 3 gives 3 & 1
                    // = 1 and saves, while iflags 2 gives 0 and Save writes nothing and returns
                    // false.
                    iSaveUser = iflags & 1;
                    List<SyncID> listSyncID = new List<SyncID>();

                    String strAvatarImagePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    strAvatarImagePath += @"\AuthenTec\TrueSuite\avatar.jpg";

                    if (iSaveUser != 0)
                    {
                        vCard objvCard = new vCard(objUser.Nickname, objUser.FullName,
                                                    objUser.Location, objUser.Email, objUser.Website, objUser.PhoneMobile, objUser.Country, objUser.ZIP, objUser.SkypeID);
                        bRet = objBioLayer.SetvCard(objvCard);
                        // The avatar file is written only when the user both claims an image and
                        // carries image bytes. Otherwise the existing file on disk is left
                        // untouched.
                        if (objUser.IsAvatarImageExist == true && objUser.AvatarImageData != null)
                        {
                            m_objLogger.Trace("Save AvatarImage");
                            // FileMode.Create replaces any existing avatar file, so the stored
                            // image is exactly the user's current AvatarImageData.
                            fsAvatarImage = new FileStream(strAvatarImagePath, FileMode.Create, FileAccess.Write);
                            
                            FileStreamUtilities objFileStreamUtilities = new FileStreamUtilities();
                            objFileStreamUtilities.WriteToFileStream(fsAvatarImage, 0, objUser.AvatarImageData);

                            if (fsAvatarImage != null)
                            {
                                fsAvatarImage.Close();
                                fsAvatarImage = null;
                            }
                        } 
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogger.Trace("Exception Occured in CEDSPersistenceManagerVersion3::Save():", e.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CEDSPersistenceManagerVersion3::Save() With bRet =", bRet.ToString());
                // Closes the avatar stream if writing it threw before the normal close.
                if (fsAvatarImage != null)
                {
                    fsAvatarImage.Close();
                    fsAvatarImage = null;
                }
            }
            return bRet;
        }       
    }
}
