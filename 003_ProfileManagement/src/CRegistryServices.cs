/*
 * Wraps registry access: it reads and writes string and DWORD values, lists subkeys, creates
 * subkeys and deletes values. Most methods map an int root code through RegistryRootKeys to a
 * hive, open the subkey there and then act on it. Each method catches exceptions and traces them
 * through the shared logger instead of rethrowing, so a failure shows only as a default result
 * such as an empty string, -1, false or no change. The read methods accept HKLM, HKCU and HKCR,
 * while SetValue, CreatRegistrySubKey and DeleteRegistryKey accept only HKLM and HKCU; any other
 * code leaves the subkey null.
 */
using System;
using Microsoft.Win32;
using TSLogAdapter;	//Logging Namespace

namespace ProfileManagement
{
	public class CRegistryServices
	{
		/// <summary>
		/// Created once by the constructor and used by the methods below for tracing.
		/// </summary>
		private TSLogNet m_objLogger; 

		/// <summary>
		/// Any exception while creating the logger is swallowed, so construction itself does not
		/// fail and m_objLogger is left null in that case.
		/// </summary>
		public CRegistryServices()
		{
			try
			{
				m_objLogger = new TSLogNet("ProfileManagement");
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Keyname is a full path that starts with the hive name, because Registry.SetValue picks
		/// the root from the string and creates a missing key; the value is stored as a string.
		/// </summary>
		public void WriteRegistry(string Keyname ,string Valuename, string value)
		{
			try
			{
				m_objLogger.Trace("Entering CRegistryServices::WriteRegistry()");
				Registry.SetValue(Keyname, Valuename, value);
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::WriteRegistry():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::WriteRegistry()");
			}
		}

		public void ReadRegistry(int iRootKey, string keyname, string valuename, out string value)
		{
			value ="";
			try
			{
				m_objLogger.Trace("Entering CRegistryServices::ReadRegistry()");

				RegistryKey regkey = null, subkey = null;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname);
						break;
					};
					case (int) RegistryRootKeys.HKCR:
					{
						regkey = Registry.ClassesRoot;
						subkey = regkey.OpenSubKey(keyname);
						break;
					}

				}

				if(subkey != null)
				{
					// GetValue returns null for a missing name, so ToString throws and the catch
					// leaves value as the empty string set above; a stored DWORD 5 would come back
					// as "5".
					value = subkey.GetValue(valuename).ToString();
				}
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::ReadRegistry():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::ReadRegistry()");
			}
		}

		/// <summary>
		/// Opens keyname writable and creates or opens subkeyname under it; keyname itself is not
		/// created, so nothing happens when it is absent.
		/// </summary>
		public void CreatRegistrySubKey(int iRootKey, string keyname, string subkeyname)
		{
			try
			{
				m_objLogger.Trace("Entering CRegistryServices::CreatRegistrySubKey()");

				RegistryKey regkey = null, subkey = null;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
				}

				if(subkey != null)
				{
					subkey.CreateSubKey(subkeyname);
				}
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::CreatRegistrySubKey():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::CreatRegistrySubKey()");
			}
		}


		/// <summary>
		/// Returns true only when the key opens and has at least one subkey. A key with no subkeys
		/// gives false with an empty array; an unopened key leaves subkeynames null, so reading its
		/// Length throws into the catch and the caller gets false with a null array.
		/// </summary>
		public bool GetSubKeyNames(int iRootKey, string keyname, out string[] subkeynames)
		{
			bool bResult= false;
			subkeynames = null;
			
			try
			{
				RegistryKey regkey = null, subkey = null;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCR:
					{
						regkey = Registry.ClassesRoot;
						subkey = regkey.OpenSubKey(keyname);
						break;
					}
				}

				if(subkey !=null)
				{
					subkeynames = subkey.GetSubKeyNames();
				}

				if(subkeynames.Length !=0)
				{
					bResult =true;
				}
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::GetSubKeyNames():", ex.Message);
			}

			return bResult;
		}


		/// <summary>
		/// Removes the value valuename from keyname, not a key, and opens the key writable for
		/// that. DeleteValue throws when the value is absent, and the catch logs it.
		/// </summary>
		public void DeleteRegistryKey(int iRootKey, string keyname, string valuename)
		{

			try
			{
				m_objLogger.Trace("Entering CRegistryServices::DeleteRegistryKey()");

				RegistryKey regkey = null, subkey = null;
				
				switch(iRootKey)
				{
					case(int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname, true);
						break;
					}
					case(int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname, true);
						break;
					}
				}

				// In case of delete, a missing subkey is okay and is not treated as an error.
				if(subkey == null)
				{
					// Subkey not found. return from here.
					return;
				}

				subkey.DeleteValue(valuename);
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::DeleteRegistryKey():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::DeleteRegistryKey()");
			}
		}

		/// <summary>
		/// Matches value names ignoring case, so "path" finds a value stored as "Path". Returns the
		/// empty string when the key is absent or has no values, when no name matches, or when the
		/// value is not a string, because the cast then throws into the catch.
		/// </summary>
		public string GetValue(int iRootKey, string keyname, string valuename)
		{
			string strValue ="";

			try
			{
				RegistryKey regroot = null, regkey = null;
				string[] regValueNames;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regroot = Registry.LocalMachine;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regroot = Registry.CurrentUser;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCR:
					{
						regroot = Registry.ClassesRoot;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
				}

				if(regkey != null && regkey.ValueCount > 0)
				{
					regValueNames = regkey.GetValueNames();
					foreach(String item in regValueNames)
					{
						if(item.ToLower() == valuename.ToLower())
						{
							strValue = (string) regkey.GetValue(valuename);
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::GetValue():", ex.Message);				
			}
			return strValue;

		}

		/// <summary>
		/// Stores keyvalue as REG_SZ in an existing key opened writable. Unlike WriteRegistry it
		/// does not create the key, so an absent key changes nothing.
		/// </summary>
		public void SetValue(int iRootKey, string keyname, string keyvaluename ,string keyvalue)
		{
			try
			{
				m_objLogger.Trace("Entering CRegistryServices::SetValue()");

				RegistryKey regkey = null, subkey = null;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
				}

				if(subkey !=null)
				{
					subkey.SetValue(keyvaluename,keyvalue,RegistryValueKind.String);
				}

			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::SetValue():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::SetValue()");
			}
		}

		/// <summary>
		/// DWORD counterpart of the string GetValue, with the same case-insensitive scan. Returns
		/// -1 when nothing matches or when the stored value cannot be unboxed to int, such as a
		/// string.
		/// </summary>
		public int GetValue(int iRootKey, string keyname, string valuename, RegistryValueKind valueKind)
		{
			int iValue = -1;

			try
			{
				RegistryKey regroot = null,regkey = null;
				string[] regvaluenames;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regroot = Registry.LocalMachine;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regroot = Registry.CurrentUser;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
					case (int) RegistryRootKeys.HKCR:
					{
						regroot = Registry.ClassesRoot;
						regkey = regroot.OpenSubKey(keyname);
						break;
					}
				}

				if(regkey !=null && regkey.ValueCount > 0)
				{
					regvaluenames = regkey.GetValueNames();
					foreach(String item in regvaluenames)
					{
						if(item.ToLower() == valuename.ToLower())
						{
							// The second argument is only the default for a missing name, which
							// cannot occur after the match, so the stored value is what gets
							// unboxed.
							iValue = (int)regkey.GetValue(valuename, RegistryValueKind.DWord);
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::GetValue():", ex.Message);				
			}
			return iValue;
		}

		/// <summary>
		/// Stores keyvalue as REG_DWORD; as in the string overload, an absent key is not created.
		/// </summary>
		public void SetValue(int iRootKey, string keyname, string keyvaluename ,int keyvalue)
		{
			try
			{
				m_objLogger.Trace("Entering CRegistryServices::SetValue()");

				RegistryKey regkey = null, subkey = null;

				switch(iRootKey)
				{
					case (int) RegistryRootKeys.HKLM:
					{
						regkey = Registry.LocalMachine;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
					case (int) RegistryRootKeys.HKCU:
					{
						regkey = Registry.CurrentUser;
						subkey = regkey.OpenSubKey(keyname,true);
						break;
					}
				}

				if(subkey !=null)
				{
					subkey.SetValue(keyvaluename,keyvalue,RegistryValueKind.DWord);
				}

			}
			catch(Exception ex)
			{
				m_objLogger.Trace("Exception Occured in CRegistryServices::SetValue():", ex.Message);
			}
			finally
			{
				m_objLogger.Trace("Exiting CRegistryServices::SetValue()");
			}
		}
	}
}
