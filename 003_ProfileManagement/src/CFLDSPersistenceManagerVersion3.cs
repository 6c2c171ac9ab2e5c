/*
 * Keeps the current Windows account's locked-items profile in two BioLayer values: UserGuidOS
 * holds its GUID list and FilesOS holds its locked file paths. Load builds a one-entry collection
 * from the environment user name, domain and SID plus those values, and Save writes back only the
 * entry it finds for the current account. GetUser, GetAllUsersInfo, DeleteUser and Commit wrap
 * Load and Save. They return 1 on success and 0 otherwise, and they trace any exception instead of
 * throwing it. All callers share one lazily created instance through GetInstance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BioLayerAdapter;
using TSLogAdapter;

namespace ProfileManagement
{
    public class CFLDSPersistenceManagerVersion3
    {
        /// <summary>
        /// Filled on the first GetInstance call and reused after that; the constructor is
        /// protected, so code outside the class and its subclasses obtains the manager here.
        /// </summary>
        private static CFLDSPersistenceManagerVersion3 m_objPersistenceMgr;
        /// <summary>
        /// Resolves the SID that Load stores on the profile entry.
        /// </summary>
        private CAccountUtilities m_objCAccountUtilities;
        private TSLogNet m_objLogger;

        protected CFLDSPersistenceManagerVersion3()
        {
            // If either object cannot be created, the failure is swallowed, and any field not yet
            // assigned stays null.
            try
            {
                m_objCAccountUtilities = new CAccountUtilities();
                m_objLogger = new TSLogNet("ProfileManagement");
            }
            catch
            {
            }
        }

        public static CFLDSPersistenceManagerVersion3 GetInstance()
        {
            if (m_objPersistenceMgr == null)
            {
                m_objPersistenceMgr = new CFLDSPersistenceManagerVersion3();
            }
            return m_objPersistenceMgr;
        }

        /// <summary>
        /// Load always yields a collection holding just the current account's entry. Whether this
        /// call finds a user therefore depends on the requested name and domain matching that entry
        /// under the collection's GetUser. On any failure objUser_out stays null.
        /// </summary>
        public Int32 GetUser(String strUserName, String strDomainName, out FLDSUserVersion3 objUser_out)
        {
            Int32 iIsSuccess = 0;
            objUser_out = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::GetUser()");
                FLDSUsersCollectionVersion3 objUserCollection = null;

                if (Load(out objUserCollection))
                {
                    m_objLogger.Trace("Load Successfully");
                    if (objUserCollection.GetUser(strUserName, strDomainName, out objUser_out) == 1)
                    {
                        iIsSuccess = 1;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::GetUser():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::GetUser() With intResult =", iIsSuccess.ToString());
            }
            return iIsSuccess;
        }

        /// <summary>
        /// Returns 1 whenever Load succeeds. Load also reports success when its BioLayer reads
        /// fail, so the collection may then hold an entry with no GUIDs or items.
        /// </summary>
        public Int32 GetAllUsersInfo(out FLDSUsersCollectionVersion3 objUserCollection_out)
        {
            Int32 iIsSuccess = 0;
            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::GetAllUsersInfo()");
                if (Load(out objUserCollection_out))
                {
                    iIsSuccess = 1;
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::GetAllUsersInfo():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::GetAllUsersInfo() With intResult =", iIsSuccess.ToString());
            }
            return iIsSuccess;
        }

        /// <summary>
        /// Loads the collection, removes the named entry, then saves what remains; 1 is returned
        /// only when the load, the removal and the Save all succeed.
        /// </summary>
        public Int32 DeleteUser(String strUserName, String strDomainName)
        {
            Int32 iIsSuccess = 0;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::DeleteUser()");
                FLDSUsersCollectionVersion3 objUserCollection;

                if (GetAllUsersInfo(out objUserCollection) == 1)
                {
                    if (objUserCollection.DeleteUser(strUserName, strDomainName) == 1)
                    {
                        if (Save(objUserCollection))
                        {
                            iIsSuccess = 1;
                        }
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::DeleteUser():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::DeleteUser() With intResult =", iIsSuccess.ToString());
            }
            return iIsSuccess;
        }

        /// <summary>
        /// Wraps the single user in a fresh collection and saves it, so only this user's GUIDs and
        /// locked files are written. Save writes nothing unless the collection's lookup finds an
        /// entry for the current environment user name and domain with at least one GUID, and
        /// Commit then returns 0. A null user returns 0 without touching storage.
        /// </summary>
        public Int32 Commit(FLDSUserVersion3 objUser)
        {
            Int32 iIsSucccess = 0;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::Commit()");
                if (objUser != null)
                {
                    FLDSUsersCollectionVersion3 objUserCollection = new FLDSUsersCollectionVersion3();
                    
                    objUserCollection.AddUser(objUser);

                    if (Save(objUserCollection))
                    {
                        iIsSucccess = 1;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::Commit():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::Commit() With intResult =", iIsSucccess.ToString());
            }
            return iIsSucccess;
        }
       
        #region Load
        /// <summary> This method returns the list of users with its info.
        /// </summary>
        /// <param name="objUserCollection_out">FLDSUsersCollection with the search results will be placed here.</param>
        /// <returns>True if list is found, false otherwise.</returns>
        private Boolean Load(out FLDSUsersCollectionVersion3 objUserCollection_out)
        {
            Boolean bIsSuccess = false;
            objUserCollection_out = null;
            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::Load()");
                // The entry is always built for the account running the process, whatever name a
                // caller later searches for.
                String strUserName = Environment.UserName;
                String strDomain = Environment.UserDomainName;                
                String strSID = m_objCAccountUtilities.GetSID(strUserName, strDomain);
                
                FLDSUserVersion3 objUser = new FLDSUserVersion3();
                objUser.Name = strUserName;
                objUser.Domain = strDomain;
                objUser.SID = strSID;

                BioLayer objBioLayer = new BioLayer();
                
                List<String> userGuidList = new List<String>();
                // GetFV fills the list through ref; its result decides only whether GUIDs and
                // files are gathered, not what Load returns.
                bIsSuccess = objBioLayer.GetFV(FVType.UserGuidOS, ref userGuidList);
                if (bIsSuccess == true)
                {
                    m_objLogger.Trace("Get UserGuid Successfully");
                    foreach (String strUserGuid in userGuidList)
                    {
                        // Null and empty strings are dropped, so only nonblank GUIDs reach the
                        // entry.
                        if ((strUserGuid != "")&&(strUserGuid != null)&&(strUserGuid!=String.Empty))
                        {
                            objUser.ListUserGuid.Add(strUserGuid);
                        }
                    }
                    
                    List<String> strFiles = new List<string>();
                    // Load's outcome is set by the assignment after the branches, whatever this
                    // read returns; a list it leaves unfilled simply adds no items.
                    bIsSuccess = objBioLayer.GetFV(FVType.FilesOS, ref strFiles);

                    FLDSItemInfoVersion3 objItem = null;
                    foreach (String str in strFiles)
                    {
                        objItem = new FLDSItemInfoVersion3();
                        objItem.ItemPath = str;
                        // AddItem rejects a null or empty path, so such entries are skipped even
                        // though the trace line below still logs them.
                        objUser.AddItem(objItem);
                        m_objLogger.Trace("LockedFile Is: ", objItem.ItemPath);
                    }

                    objUserCollection_out = new FLDSUsersCollectionVersion3();

                    objUserCollection_out.AddUser(objUser);
                    
                }
                else
                {
                    // When the GUID read fails, the entry still goes into the collection with its
                    // name, domain and SID but with no GUIDs or items.
                    objUserCollection_out = new FLDSUsersCollectionVersion3();
                    objUserCollection_out.AddUser(objUser);
                }

                // Reached on every path that does not throw, so Load returns false only after an
                // exception.
                bIsSuccess = true;
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::Load():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::Load() With bRet =", bIsSuccess.ToString());
            }
            return bIsSuccess;
        }
        #endregion Load
        #region Save
        /// <summary> This method will save the FLDS user database, returns True if
        /// saved successfuilly, false otherwise.
        /// </summary>
        /// <param name="objUserCollection">Collection of all User Profiles. </param>
        /// <returns>True if database is saved successfully, false otherwise.</returns>
        private Boolean Save(FLDSUsersCollectionVersion3 objUserCollection)
        {
            Boolean bIsSuccess = false;

            try
            {
                m_objLogger.Trace("Entering CFLDSPersistenceManagerVersion3::Save()");
                FLDSUserVersion3 objUser = new FLDSUserVersion3();
                // The collection is searched by the environment user name and domain, not by any
                // entry the caller chose, so only the entry found for the current account is
                // written.
                if (objUserCollection.GetUser(Environment.UserName, Environment.UserDomainName, out objUser) == 1)
                {
                    m_objLogger.Trace("GetUser Successfully");
                    // An entry with no GUIDs is never written: Save returns false and leaves both
                    // BioLayer values as they were.
                    if (objUser.ListUserGuid.Count >0)
                    {
                        BioLayer objBioLayer = new BioLayer();
                        List<String> BLInputString = new List<String>();
                        foreach (String userGuid in objUser.ListUserGuid)
                        {
                            if ((userGuid != "") && (userGuid != null) && (userGuid != String.Empty))
                            {
                                BLInputString.Add(userGuid);
                            }
                        }
                        // The GUID write decides the result; if it fails, nothing else is written
                        // and Save returns false.
                        if (objBioLayer.SetFV(FVType.UserGuidOS, BLInputString) == true)
                        {
                            m_objLogger.Trace("Set Guid Successfully");
                            ArrayList lstLockedItems = null;
                            // GetAllItems returns 1 only when the entry has at least one locked
                            // item, so FilesOS is written only in that case.
                            if (objUser.GetAllItems(out lstLockedItems) == 1)
                            {
                                List<String> strFiles = new List<String>();
                                foreach (FLDSItemInfoVersion3 objLockedItem in lstLockedItems)
                                {
                                    m_objLogger.Trace("LockedFile Is ", objLockedItem.ItemPath);
                                    strFiles.Add(objLockedItem.ItemPath);
                                }
                                // Save reports true once the GUID write has succeeded, whatever
                                // this files write returns.
                                objBioLayer.SetFV(FVType.FilesOS, strFiles);
                            }
                            bIsSuccess = true;
                        }
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogger.Trace("Exception Occured in CFLDSPersistenceManagerVersion3::Save():", objException.Message);
            }
            finally
            {
                m_objLogger.Trace("Exiting CFLDSPersistenceManagerVersion3::Save() With bRet =", bIsSuccess.ToString());
            }
            return bIsSuccess;
        }
        #endregion Save
    }
}
