using System;
using System.Diagnostics;
using System.Globalization;
using System.Management;
using System.Reflection;
using TrueSuite.Util;

namespace TrueSuite.Dialogs
{
    /// <summary>
    /// The system description the updater sends with an update check: operating system, its
    /// version and word size, the UI culture and the program's version, encrypted for the
    /// update service.
    /// </summary>
    public class CSystemInfo
    {
        public string GetEncryptedInfo()
        {
            string osName = Environment.OSVersion.VersionString;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in searcher.Get())
                    {
                        osName = Convert.ToString(os["Caption"]).Trim();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogFile.LogLine(LogFile.LogLevel.LogLevel_Warn, "CSystemInfo", "Win32_OperatingSystem query failed", ex);
            }

            string productVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            string info = string.Join(";", new string[] {
                osName,
                Environment.OSVersion.Version.ToString(),
                Environment.Is64BitOperatingSystem ? "x64" : "x86",
                CultureInfo.CurrentUICulture.Name,
                productVersion });
            return RijndaelSimple.Encrypt(info);
        }
    }
}
