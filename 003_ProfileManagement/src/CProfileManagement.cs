/*
 * A single shared instance moves the current Windows account's profile data between three
 * version-3 datastores (website log-on, shortcut and enrollment) and a password-protected file
 * written and read by CPMPersistentManager. On import, and when reading a sync ID, the loaded
 * collection first passes through GetUser. GetUser can rebind the stored identities to the
 * importing account through DataBaseConvert, and only the first profile is used.
 * UpgradeUserProfile reads each version-2 store, converts it and imports the result into the
 * matching version-3 store. The Windows BioLayer version-2 flag stays set for the whole upgrade.
 * The user name and domain are captured once, when the instance is built, and all operations use
 * them.
 */
using System;
using System.Security;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using TSLogAdapter;
using BioLayerAdapter;

namespace ProfileManagement
{
	/// <summary>
	/// The profile management singleton class is used for creating a single version of CProfileManagement
	/// </summary>
public class CProfileManagement : IProfileManagement
	{
		/// <summary>
		/// Created lazily on the first GetInstance call and returned by every later call.
		/// </summary>
		private static CProfileManagement m_objprofilemgr = null;
		private CAccountUtilities m_objCAccountUtilities = null;
		/// <summary>
		/// Captured once in the constructor from the running process, so every export, import and
		/// upgrade works on the account that created the singleton.
		/// </summary>
		private string m_strUserName = "";
		private string m_strDomainName = "";
		private CRegistryServices m_objregservice = null;
		/// <summary>
		/// The HKLM key read during export for the CustomId and ProductCode DWORD values.
		/// </summary>
		private string m_strTrueSuiteRegistryKey = "";
		
		private TSLogNet m_objLogger = null;

		/// <summary>
		/// The constructor for this class
		/// </summary>
		protected CProfileManagement()
		{
			// Exceptions are swallowed here, so any field assigned after a failing step keeps its
			// initial value.
			try
			{
				m_strUserName = Environment.UserName;
				m_strDomainName = Environment.UserDomainName;
				m_objCAccountUtilities = new CAccountUtilities();
				m_objregservice = new CRegistryServices();
				m_strTrueSuiteRegistryKey = "Software\\RenviNia\\TrueSuite";
				m_objLogger = new TSLogAdapter.TSLogNet("ProfileManagement");
			}
			catch(System.Exception)
			{
				//do nothing
			}
		}

		/// <summary>
		/// Used for creating a single instance of the CProfileManagement class
		/// </summary>
		/// <returns>An instance of the Profile Management</returns>
		public static CProfileManagement GetInstance()
		{
			// The instance is built on the first call; after that the stored reference is returned
			// unchanged.
			if (m_objprofilemgr == null)
			{
				m_objprofilemgr = new CProfileManagement();
			}
			return m_objprofilemgr;
		}

		/// <summary>
		/// Exports the user profile to the filename
		/// </summary>
		/// <param name="strpassword">The password to encrypt the user profile as.</param>
		/// <param name="strfilename">The filename of the exported user profile.</param>
		/// <returns>The updated status of the user profile after the export.</returns>
		public UserProfileStatus ExportUserProfile(string strpassword, string strfilename)
		{
			// Starts as Error and becomes Success only when the final Save reports Success.
			UserProfileStatus eStatus = UserProfileStatus.Error;

			try
			{
				m_objLogger.Trace("Entering CProfileManagement::ExportUserProfile()");
				UserProfileVersion3 objTSUserProfile = new UserProfileVersion3();
				UserProfileCollection objProfileCollection = new UserProfileCollection();

				EDSUserVersion3 objEDSUser = null;
				WDSUserVersion3 objWDSUser = null;
				SDSUserVersion3 objSDSUser = null;

				int result = 0;

				// The three exports run as a chain in the order WDS, SDS, EDS, and each runs only
				// if the one before returned 1. For example, if WDS returns 1 and SDS returns 0,
				// EDS is never called, result stays 0 and nothing is saved.
				result = CWebsiteLogOnDatastoreVersion3.GetInstance().ExportProfile
					(m_strUserName, m_strDomainName, out objWDSUser);
				if(1 == result)
				{
					m_objLogger.Trace("Export WDS Successfully");
					objTSUserProfile.WDSUser = objWDSUser;
				}

				if(1 == result)
				{
					result = 0;
					result = CShortcutDatastoreVersion3.GetInstance().ExportProfile
						(m_strUserName, m_strDomainName, out objSDSUser);
					if(1 == result)
					{
						m_objLogger.Trace("Export SDS Successfully");
						objTSUserProfile.SDSUser = objSDSUser;
					}
				}

			
				if(1 == result)
				{
					result = 0;
					result = CEnrollmentDatastoreVersion3.GetInstance().ExportProfile
						(m_strUserName, m_strDomainName, out objEDSUser);
					if(1 == result)
					{
						m_objLogger.Trace("Export EDS Successfully");
						objTSUserProfile.EDSUser = objEDSUser;
					}
				}

			
				// Reached with 1 only when all three exports succeeded, so a saved file always
				// carries all three datastore parts.
				if(1 ==result)
				{
					objProfileCollection.UserProfiles.Add(objTSUserProfile);
					// A pointer size of 8 records RuntimeType 1 and a size of 4 records 0. Any
					// other size leaves the collection's default value.
					if(System.IntPtr.Size == 8)
					{
						m_objLogger.Trace("64 Bit Runtime");
						objProfileCollection.RuntimeType = 1;
					}
					else if(System.IntPtr.Size == 4)
					{
						m_objLogger.Trace("32 Bit Runtime");
						objProfileCollection.RuntimeType = 0;
					}
					objProfileCollection.BioSDKID = 1;
					// CustomID and ProductCode are read as DWORD values from the HKLM key set in
					// the constructor.
					objProfileCollection.CustomID = m_objregservice.GetValue
						((int)RegistryRootKeys.HKLM, m_strTrueSuiteRegistryKey, "CustomId", RegistryValueKind.DWord);
					objProfileCollection.ProductCode = m_objregservice.GetValue
						((int)RegistryRootKeys.HKLM, m_strTrueSuiteRegistryKey, "ProductCode", RegistryValueKind.DWord);
					objProfileCollection.Password = strpassword;
					// Save receives the password separately as well as inside the collection. Only
					// its Success result changes eStatus.
					if(UserProfileStatus.Success == 
						CPMPersistentManager.GetInstance().Save(objProfileCollection, strpassword, strfilename))
					{
						eStatus = UserProfileStatus.Success;
					}
				}
			}
			catch(System.Exception e)
			{
				// After an exception, eStatus keeps whatever it held before, which is Error unless
				// Save had already succeeded.
				m_objLogger.Trace("Exception Occured in CProfileManagement::ExportUserProfile():", e.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CProfileManagement::ExportUserProfile() With eStatus =",
					eStatus.ToString());
			}
			return eStatus;
		}
		
		/// <summary>
		/// Imports the user profile from the filename
		/// </summary>
		/// <param name="strpassword">The password to decrypt the user profile.</param>
		/// <param name="strfilename">The filename to import the user profile from.</param>
		/// <param name="iflags">The flags to indicate which portion of the user profile to import.</param>
		/// <param name="ieffectiveflags">The flags to indicate which portion of the user profile was imported.</param>
		/// <returns>The status of the user profile to be imported.</returns>
		public UserProfileStatus ImportUserProfile(string strpassword, string strfilename, int iflags, out int ieffectiveflags)
		{
			// The returned status reflects only the Load result. Datastore import outcomes are
			// reported solely through ieffectiveflags.
			UserProfileStatus eStatus = UserProfileStatus.Error;
			int bAppendProfile = 0;
			// Cleared before the try so that every early-exit or exception path reports no
			// imported parts.
			ieffectiveflags = 0;
			try
			{
				m_objLogger.Trace("Entering CProfileManagement::ImportUserProfile()");
				UserProfileCollection objProfileCollection = null;

				eStatus = CPMPersistentManager.GetInstance().Load(strpassword, strfilename, out objProfileCollection);
				
				if(UserProfileStatus.Success == eStatus)
				{
					m_objLogger.Trace("Load Profile Successfully");
					UserProfileVersion3 objTSUserProfile =null;

					// If GetUser fails, the method still returns Load's Success, but
					// ieffectiveflags stays 0.
					if(GetUser(objProfileCollection, out objTSUserProfile) == 1)
					{
						m_objLogger.Trace("GetUser Successfully");
						
						// Extracts bit 1 of iflags as 0 or 1 for the WDS import. For example,
						// iflags 3 gives (3 & 2) >> 1 = 1, and iflags 1 gives 0. The EDS import
						// receives the full iflags value.
						bAppendProfile = (iflags & 2) >> 1;

						int result = 0;
						// Each part is imported independently when present, in the order EDS, SDS,
						// WDS. Success sets bit 1 for EDS, 4 for SDS and 2 for WDS. For example,
						// if EDS and WDS succeed but SDS fails, ieffectiveflags is 1 | 2 = 3.
						if(objTSUserProfile.EDSUser != null)
						{
							result = CEnrollmentDatastoreVersion3.GetInstance().ImportProfile
								(objTSUserProfile.EDSUser, iflags);

							if (1 == result)
							{
								m_objLogger.Trace("Import EDS Successfully");
								ieffectiveflags = ieffectiveflags | 1;
							}
						}

						// Reset so that a missing SDS part cannot carry the EDS result forward.
						result = 0;
						if(objTSUserProfile.SDSUser != null)
						{
							result = CShortcutDatastoreVersion3.GetInstance().ImportProfile(objTSUserProfile.SDSUser);

							if (1 == result)
							{
								m_objLogger.Trace("Import SDS Successfully");
								ieffectiveflags = ieffectiveflags | 4;
							}

						}

						result = 0;
						if(objTSUserProfile.WDSUser != null)
						{
							result = CWebsiteLogOnDatastoreVersion3.GetInstance().ImportProfile(
								objTSUserProfile.WDSUser,
								bAppendProfile);

							if (1 == result)
							{
								m_objLogger.Trace("Import WDS Successfully");
								ieffectiveflags = ieffectiveflags | 2;
							}

						}
					}
				}
			}
			catch(System.Exception e)
			{
				m_objLogger.Trace("Exception Occured in CProfileManagement::ImportUserProfile():", e.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CProfileManagement::ImportUserProfile() With eStatus =",
					eStatus.ToString());
			}
			return eStatus;
		}

		/// <summary>
		/// Gets the SyncID from the user profile
		/// </summary>
		/// <param name="strpassword">The password to decrypt the user profile.</param>
		/// <param name="strfilename">The filename of the user profile.</param>
		/// <param name="objSyncID">The SyncID of the user profile.</param>
		/// <returns>The status of the user profile.</returns>
		public UserProfileStatus GetSyncIDFromUserProfile(string strpassword, string strfilename,
			out SyncID objSyncID)
		{
			UserProfileStatus eStatus = UserProfileStatus.Error;
			objSyncID = null;
			try
			{
				m_objLogger.Trace("Entering CProfileManagement::GetSyncIDFromUserProfile()");
				UserProfileCollection objProfileCollection;

				eStatus = CPMPersistentManager.GetInstance().Load(strpassword, strfilename, out objProfileCollection);
				
				if(UserProfileStatus.Success == eStatus)
				{
					m_objLogger.Trace("Load Profile Successfully");
					// Reset after a successful load so that Success is returned only when the EDS
					// part yields a sync ID. A file without an EDS part therefore returns Error
					// even though it loaded.
					eStatus = UserProfileStatus.Error;
					UserProfileVersion3 objTSUserProfile;

					if(GetUser(objProfileCollection, out objTSUserProfile) == 1)
					{
						m_objLogger.Trace("GetUser Successfully");

						int result = 0;
						if(objTSUserProfile.EDSUser != null)
						{
							result = CEnrollmentDatastoreVersion3.GetInstance().GetSyncID
								(objTSUserProfile.EDSUser, out objSyncID);

							if (1 == result)
							{
								m_objLogger.Trace("Get SyncID Successfully");
								eStatus = UserProfileStatus.Success;
							}
						}
					}
				}
			}
			catch(System.Exception e)
			{
				m_objLogger.Trace("Exception Occured in CProfileManagement::GetSyncIDFromUserProfile():", e.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CProfileManagement::GetSyncIDFromUserProfile() With eStatus =",
					eStatus.ToString());
			}
			return eStatus;
		}

		/// <summary>
		/// Upgrades the user profile from version2 data to version3 data.
		/// </summary>
		/// <returns>
		/// A boolean to indicate whether the user profile was upgraded or not.
		/// True if it was upgraded, false if not.
		/// </returns>
		public bool UpgradeUserProfile()
		{
			bool bRet = false;
			// Created outside the try so the finally block can always clear the version-2 state
			// set just below, even after an exception.
			BioLayer objBioLayer = new BioLayer();
			try
			{
				m_objLogger.Trace("Entering CProfileManagement::UpgradeUserProfile()");

				EDSUserVersion2 objEDSUserVersion2 = null;
				EDSUserVersion3 objEDSUserVersion3 = null;
				WDSUserVersion2 objWDSUserVersion2 = null;
				WDSUserVersion3 objWDSUserVersion3 = null;
				FLDSUserVersion2 objFLDSUserVersion2 = null;
				FLDSUserVersion3 objFLDSUserVersion3 = null;
				QLIconUserVersion2 objQLIconUserVersion2 = null;
				QLDSUserVersion2 objQLDSUserVersion2 = null;
				SDSUserVersion3 objSDSUserVersion3 = null;

				objBioLayer.SetProfileVersion2State(1);

				int result = 0;

				bool bQLDSExisted = false;

				// The five migrations run independently and in sequence: EDS, website QL icons,
				// QLDS, WDS, FLDS. A failure in one is only skipped over and never stops the later
				// ones. Each follows the same pattern: read the version-2 user, convert it with
				// ProfileUpgrade, then import the non-null version-3 result.
				result = CEnrollmentDatastoreVersion2.GetInstance().GetUser(m_strUserName, m_strDomainName,
					out objEDSUserVersion2);
				if(result == 1)
				{
					m_objLogger.Trace("Export EDSUserVersion2 Successfully");
					result = CEnrollmentDatastoreVersion2.GetInstance().ProfileUpgrade(objEDSUserVersion2,
						out objEDSUserVersion3);
					if(result == 1)
					{
						if(objEDSUserVersion3 != null)
						{
							// The constant 1 is passed as the second ImportProfile argument, both
							// here and for the WDS import below.
							result = CEnrollmentDatastoreVersion3.GetInstance().ImportProfile(objEDSUserVersion3,1);
							if(result == 1)
							{
								m_objLogger.Trace("Import EDSUserVersion3 Successfully");
							}
						}
					}
				}

				result = 0;

				result = CShortcutDatastoreVersion2.GetInstance().GetQLIconUser(m_strUserName, m_strDomainName,
						eQLIconDataBaseTypeVersion2.QLIcon_DataBase_Website, out objQLIconUserVersion2);
				if(result == 1)
				{
					m_objLogger.Trace("Export QLIconUserVersion2 Successfully");

					// The website QL icon data and the QLDS data both convert into
					// objSDSUserVersion3, and each result is imported into the shortcut datastore
					// separately.
					result = CShortcutDatastoreVersion2.GetInstance().ProfileUpgrade(objQLIconUserVersion2,
						out objSDSUserVersion3);
					if(result == 1)
					{
						if(objSDSUserVersion3 != null)
						{
							result = CShortcutDatastoreVersion3.GetInstance().ImportProfile(objSDSUserVersion3);
							if(result == 1)
							{
								m_objLogger.Trace("Import SDSUserVersion3 Successfully");
							}
						}
					}
				}

				result = 0;

				result = CShortcutDatastoreVersion2.GetInstance().GetQLDSUser(m_strUserName, m_strDomainName,
						out objQLDSUserVersion2);
				if(result == 1)
				{
					m_objLogger.Trace("Export QLDSUserVersion2 Successfully");
					// Records that a QLDS user was found, so its version-2 object is imported once
					// more after the WDS and FLDS migrations.
					bQLDSExisted = true;
					result = CShortcutDatastoreVersion2.GetInstance().ProfileUpgrade(objQLDSUserVersion2,
						out objSDSUserVersion3);
					if(result == 1)
					{
						if(objSDSUserVersion3 != null)
						{
							result = CShortcutDatastoreVersion3.GetInstance().ImportProfile(objSDSUserVersion3);
							if(result == 1)
							{
								m_objLogger.Trace("Import SDSUserVersion3 Successfully");
							}
						}
					}
				}

				result = 0;

				result = CWebsiteLogOnDatastoreVersion2.GetInstance().GetUser(m_strUserName, m_strDomainName,
					out objWDSUserVersion2);
				if(result == 1)
				{
					m_objLogger.Trace("Export WDSUserVersion2 Successfully");
					result = CWebsiteLogOnDatastoreVersion2.GetInstance().ProfileUpgrade(objWDSUserVersion2,
						out objWDSUserVersion3);
					if(result == 1)
					{
						if(objWDSUserVersion3 != null)
						{
							result = CWebsiteLogOnDatastoreVersion3.GetInstance().ImportProfile(objWDSUserVersion3,1);
							if(result == 1)
							{
								m_objLogger.Trace("Import WDSUserVersion3 Successfully");
							}
						}
					}
				}
				result = 0;

				result = CFLDSDatastoreVersion2.GetInstance().GetUser(m_strUserName, m_strDomainName,
						out objFLDSUserVersion2);
				if(result == 1)
				{
					m_objLogger.Trace("Export FLDSUserVersion2 Successfully");
					result = CFLDSDatastoreVersion2.GetInstance().ProfileUpgrade(objFLDSUserVersion2,
						out objFLDSUserVersion3);
					if(result == 1)
					{
						if(objFLDSUserVersion3 != null)
						{
							result = CFLDSDatastoreVersion3.GetInstance().ImportProfile(objFLDSUserVersion3);
							if(result == 1)
							{
								m_objLogger.Trace("Import FLDSUserVersion3 Successfully");
							}
						}
					}
				}
				// This final step hands the version-2 QLDS object directly to the version-3
				// shortcut datastore's ImportProfile, after all other stores have been migrated.
				if(bQLDSExisted)
				{
					m_objLogger.Trace("Prepare To Set QLs");
					result = CShortcutDatastoreVersion3.GetInstance().ImportProfile(objQLDSUserVersion2);
					if(result == 1)
					{
						m_objLogger.Trace("Set QLs Successfully");
					}
				}
				// True whenever no exception occurred, even if no store had version-2 data or
				// every import returned 0.
				bRet = true;
			}
			catch(System.Exception e)
			{
				m_objLogger.Trace("Exception Occured in CProfileManagement::UpgradeUserProfile():", e.Message);
			}
			finally
			{
				// Always clears the version-2 state, whether the upgrade finished or threw.
				objBioLayer.SetProfileVersion2State(0);
				m_objLogger.Trace("Exiting CProfileManagement::UpgradeUserProfile() With bRet =", bRet.ToString());
			}
			return bRet;
		}
		/// <summary>
		/// Gets the user specific information from the list of all user profiles
		/// </summary>
		/// <param name="objUserCollection">The list of user profiles to get the user from.</param>
		/// <param name="objTSUserProfile">The object where the desired user profile will be filled with.</param>
		/// <returns>An int to indicate whether the operation succeeded.</returns>
		public int GetUser(UserProfileCollection objUserCollection,
			out UserProfileVersion3 objTSUserProfile)
		{
			// Returns 1 only for a non-null collection whose first profile could be read. A null
			// collection yields 0 with a null profile.
			int intResult = 0;
			objTSUserProfile = null;

			try
			{
				m_objLogger.Trace("Entering CProfileManagement::GetUser()");
		
				UserProfileCollection objConvertedUserCollection = null;
				if (objUserCollection != null)
				{
					// When conversion does not apply, DataBaseConvert returns false. The loaded
					// collection is then used exactly as it was stored.
					if(DataBaseConvert(m_strUserName,m_strDomainName,objUserCollection,out objConvertedUserCollection))
					{
						m_objLogger.Trace("Convert successfully");
					}
					else
					{
						m_objLogger.Trace("Don't need Convert");
						objConvertedUserCollection = objUserCollection;
					}
					// Only the first profile in the collection is ever used. If the indexing or
					// cast throws, the catch logs it and 0 is returned.
					objTSUserProfile = (UserProfileVersion3)(objConvertedUserCollection.UserProfiles[0]);
					intResult = 1;
				}
			}
			catch (System.Exception e)
			{
				m_objLogger.Trace("Exception Occured in CProfileManagement::GetUser():", e.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CProfileManagement::GetUser() With intResult =", intResult.ToString());
			}

			return intResult;
		}

		/// <summary>
		/// Rewrites SID, Name and Domain on every EDS, WDS and SDS part to the given account, so
		/// imported data attaches to the importing user. This happens only when the collection has
		/// at least one profile and CAccountUtilities.IsValid succeeds with bIsSid true. In every
		/// other case it returns false with a null output, and the caller falls back to the
		/// unconverted collection.
		/// </summary>
		private bool DataBaseConvert(
			string strUserName,
			string strDomainName,
			UserProfileCollection preUserCollection,
			out UserProfileCollection convertUserCollection)
		{
			bool bRet = false;
			convertUserCollection = null;
			try
			{
				m_objLogger.Trace("Entering CProfileManagement::DataBaseConvert()");
				if(preUserCollection != null && preUserCollection.UserProfiles.Count > 0)
				{
					m_objLogger.Trace("Start to Get All User");
					convertUserCollection = new UserProfileCollection();
					bool bIsSid = false;
					string strSid = "";
					if(m_objCAccountUtilities.IsValid(strUserName,strDomainName,out bIsSid,out strSid))
					{
						if(bIsSid)
						{
							// Each profile is cast to UserProfileVersion3, and parts that are null
							// are skipped rather than created.
							foreach(UserProfileVersion3 objTSUserProfile in preUserCollection.UserProfiles)
							{
								if(objTSUserProfile.EDSUser != null)
								{
									objTSUserProfile.EDSUser.SID = strSid;
									objTSUserProfile.EDSUser.Name = strUserName;
									objTSUserProfile.EDSUser.Domain = strDomainName;
								}
								if(objTSUserProfile.WDSUser != null)
								{
									objTSUserProfile.WDSUser.SID = strSid;
									objTSUserProfile.WDSUser.Name = strUserName;
									objTSUserProfile.WDSUser.Domain = strDomainName;
								}
								if(objTSUserProfile.SDSUser != null)
								{
									objTSUserProfile.SDSUser.SID = strSid;
									objTSUserProfile.SDSUser.Name = strUserName;
									objTSUserProfile.SDSUser.Domain = strDomainName;
								}
								convertUserCollection.UserProfiles.Add(objTSUserProfile);
								// Set inside the loop, so it becomes true as soon as one profile
								// has been processed. With a non-empty input it is therefore true
								// whenever this branch runs.
								bRet = true;
							}
							if(bRet)
							{
								m_objLogger.Trace("Convert User Independent Setting too");
								// Copied after the loop so the converted collection keeps the
								// loaded versions, runtime type, IDs and password alongside the
								// rewritten profiles.
								convertUserCollection.MajorVersion = preUserCollection.MajorVersion;
								convertUserCollection.MinorVersion = preUserCollection.MinorVersion;
								convertUserCollection.RuntimeType = preUserCollection.RuntimeType;
								convertUserCollection.BioSDKID = preUserCollection.BioSDKID;
								convertUserCollection.Interanl = preUserCollection.Interanl;
								convertUserCollection.CustomID = preUserCollection.CustomID;
								convertUserCollection.ProductCode = preUserCollection.ProductCode;
								convertUserCollection.Password = preUserCollection.Password;
							}
						}
					}
				}
			}
			catch (System.Exception e)
			{
				m_objLogger.Trace("Exception Occured in CProfileManagement::DataBaseConvert():", e.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CProfileManagement::DataBaseConvert() With bRet =", bRet.ToString());
			}

			// False covers three cases: a null or empty input, a failed account check, and an
			// exception. In each case convertUserCollection may still be null or only partly
			// filled.
			return bRet;
		}
	}
}
