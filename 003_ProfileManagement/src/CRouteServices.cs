/*
 * Finds install folders from the TBA_HOME value under a fixed HKLM key and takes file names out of
 * backslash paths. The two subfolder methods build on GetInstallDirPath and return true only when
 * the folder they build exists.
 */
using System.Security.Principal;
using System.IO;
using Microsoft.Win32;

using TSLogAdapter;	//Logging Namespace


namespace ProfileManagement
{
	public class CRouteServices
	{
		public CRouteServices()
		{
		}

		public bool GetInstallDirPath(out string strPath)
		{
			bool bResult = false;
			strPath = "";

			RegistryKey key=Registry.LocalMachine;
			string strRootPath = "SOFTWARE\\Renvinia\\TrueSuite";
			string strHome = "TBA_HOME";
			string strHomeDir = "";

			RegistryKey subkey = key.OpenSubKey(strRootPath);

			if(subkey !=null)
			{
				strHomeDir = subkey.GetValue(strHome).ToString();
				strPath = strHomeDir;
				bResult = true;
			}

			return bResult;
		}

		/// <summary>
		/// Appends the folder name with no separator, so TBA_HOME must end in a backslash:
		/// "C:\App\" yields "C:\App\Shortcuts".
		/// </summary>
		public bool GetShortcutDirPath(out string strPath)
		{
			bool bReturn = false;
			strPath = "";

			string strHomePath = "";

			bReturn = GetInstallDirPath(out strHomePath);

			if (bReturn == true)
			{
				bReturn = false;
			
				strHomePath = strHomePath + "Shortcuts";

				if (Directory.Exists(strHomePath) == true)
				{
					strPath = strHomePath;
					bReturn = true;
				}
			}

			return bReturn;
		}

		public bool GetTS4DataDirPath(out string strPath)
		{
			bool bReturn = false;
			strPath = "";

			string strHomePath = "";

			bReturn = GetInstallDirPath(out strHomePath);

			if (bReturn == true)
			{
				bReturn = false;
			
				strHomePath = strHomePath + "wocaffe\\dmjadafq\\";

				if (Directory.Exists(strHomePath) == true)
				{
					strPath = strHomePath;
					bReturn = true;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Returns the text after the last backslash: in "C:\dir\a.txt" the last one is at index 6,
		/// so Remove(0, 7) leaves "a.txt". With no backslash, or one only at index 0, the input is
		/// returned unchanged.
		/// </summary>
		public string GetFileName(string strFileName)
		{
			char fileSeparater = '\\';
			int lastSeparaterIndex =0;

			for(int i=0; i<strFileName.Length; i++)
			{
				if(strFileName[i] == fileSeparater)
				{
					lastSeparaterIndex = i;
				}
			}
			
			if(lastSeparaterIndex !=0)
				return strFileName.Remove(0,lastSeparaterIndex+1);

			return strFileName;
		}


	}

}
