/*
 * Builds the favicon folder path under the machine-wide application data folder, TrueSuite then
 * Favicon, and wraps a DownloadManager call that fetches a site's icon. DownloadWebIcon logs entry
 * and exit, passes the URI as a string, and hands back the downloader's file name through
 * fileName. It returns true on every path that completes.
 */
using System;
using System.IO;              // For File access
using System.Net;             // Web access
using System.Windows.Media.Imaging;  // For bitmaps
using System.Windows;
using TrueSuite.Util;

namespace TrueSuite.Util
{
    public class CDownloadIconUtilities
    {
        #region Public Public

        public static string GetFaviconPath()
        {
            // Get url icon path
            string faviconPathContainer = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TrueSuite");
            faviconPathContainer = System.IO.Path.Combine(faviconPathContainer, "Favicon");
            // Only the path is built and returned; the folder is not created here.
            return faviconPathContainer;
        }

        public static bool DownloadWebIcon(Uri uri, out string fileName)
        {
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Entering DownloadWebIcon()");

            //Initialize to empty
            fileName = String.Empty;
        
            DownloadManager.DownloadObject downloadObj = new DownloadManager.DownloadObject();
            fileName = downloadObj.DownloadWebIcon(uri.ToString());
        
            LogFile.LogLine(LogFile.LogLevel.LogLevel_Trace, "Exiting DownloadWebIcon() [Result:True]");  

            return true;
        }

        #endregion  // Public methods
    }
}
