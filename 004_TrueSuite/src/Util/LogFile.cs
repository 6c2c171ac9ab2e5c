/*
 * Writes a plain-text log whose on/off state, minimum level and folder come from LogConfigure.xml
 * beside the executing assembly. Setup must run first: it loads the settings through
 * LoadSettingsFromXML, creates the dated folder and an empty log file named after the assembly,
 * and keeps it in _logFile. Each LogLine overload then skips entries below _logLevel, opens that
 * file for append, writes one timestamped entry and closes it; while _logFile is null nothing is
 * written.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Xml;

namespace TrueSuite.Util
{
	public class LogFile
	{
		/// <summary>
		/// Ordered from least to most severe; LogLine compares levels numerically, so with
		/// _logLevel at Warn only Warn, Error and Fatal are written.
		/// </summary>
		public enum LogLevel
		{ 
			LogLevel_Information,
			LogLevel_Trace,
			LogLevel_Warn,
			LogLevel_Error,
			LogLevel_Fatal
		};

		private static FileInfo _logFile;	// log file info		
		private static LogLevel _logLevel;				// log level
		private static bool _logEnabled;				// log on/off

		public static void Setup()
		{
			bool complete = false;
			try
			{
				string logpath = LoadSettingsFromXML(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\LogConfigure.xml");
				if (_logEnabled)
				{
					Directory.CreateDirectory(logpath);
					string logFile = Path.GetFileNameWithoutExtension(
						Assembly.GetExecutingAssembly().Location) + ".log";
					_logFile = new FileInfo(logpath + logFile);
					// CreateText creates the file or empties an existing one, so each Setup run
					// starts a fresh log in the day's folder.
					StreamWriter sw = _logFile.CreateText();
					sw.Close();
					complete = true;
				}
			}
			catch
			{
				// Any failure, such as an unwritable folder, leaves _logFile null, which turns all
				// logging off.
				if (!complete)
					_logFile = null;
			}

			LogLine(LogFile.LogLevel.LogLevel_Trace, Environment.OSVersion.ToString());
		}

		public static string ConvertLogLevelToString(LogLevel logLevel)
		{
			string level = "";
			switch (logLevel)
			{
				case LogLevel.LogLevel_Error:
					level = "Error";
					break;
				case LogLevel.LogLevel_Fatal:
					level = "Fatal";
					break;
				case LogLevel.LogLevel_Trace:
					level = "Trace";
					break;
				case LogLevel.LogLevel_Warn:
					// The trailing space pads Warn to the five-character width of the other names;
					// Information is written as Trace.
					level = "Warn ";
					break;
				case LogLevel.LogLevel_Information:
					level = "Trace";
					break;
				default:
					level = "Trace";
					break;
			}
			return level;
		}

		public static void LogLine(LogLevel logLevel, String line)
		{
			if (_logFile != null && logLevel >= _logLevel && logLevel <= LogLevel.LogLevel_Fatal)
			{
				// FileShare.ReadWrite lets other handles keep the file open while this entry is
				// appended.
				FileStream fs = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				using (fs)
				{
					StreamWriter sw = new StreamWriter(fs);
					string strTime = string.Format("{0} : {1} : {2}", DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"), ConvertLogLevelToString(logLevel), line);
					sw.WriteLine(strTime);
					sw.Close();
				}
			}
		}

		public static void LogLine(LogLevel logLevel, String function, String line)
		{
			if (logLevel >= _logLevel && logLevel <= LogLevel.LogLevel_Fatal)
			{
				LogLine(logLevel, String.Format("{0} {1}", function, line));
			}
		}

		public static void LogLine(LogLevel logLevel, String function, String text, Exception e)
		{
			if (_logFile != null && logLevel >= _logLevel && logLevel <= LogLevel.LogLevel_Fatal)
			{
				FileStream fs = _logFile.Open(FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
				using (fs)
				{
					StreamWriter sw = new StreamWriter(fs);
					string strExceptionLine = string.Format("{0} : {1} : {2} {3} - {4}", DateTime.Now.ToString("MM/dd/yyyy h:mm:ss:ff"), ConvertLogLevelToString(logLevel), function, text, e.Message);
					sw.WriteLine(strExceptionLine);
					// Only the innermost stack is written: for an exception wrapping A wrapping B,
					// the output has the header, A indented two spaces, B indented four, then B's
					// call stack at four spaces; with no inner exception the outer stack is
					// written instead.
					Exception exdepth = e.InnerException;
					int depth = 0;
					if (e.TargetSite != null)
					{
						string strTargetSite = string.Format("Method Name: {0}", e.TargetSite.Name);
						sw.WriteLine(strTargetSite);
					}
					if (exdepth == null)
					{
						string strFinalStack = string.Format("Call Stack: {0}", e.StackTrace);
						sw.WriteLine(strFinalStack);
					}
					while (exdepth != null)
					{
						depth++;
						StringBuilder space = new StringBuilder();
						space.Append(' ', depth * 2);
						string strInnerInfo = string.Format("{0}Inner Exception: {1}", space.ToString(), exdepth.Message);
						sw.WriteLine(strInnerInfo);
						Exception tempex = exdepth;
						exdepth = exdepth.InnerException;
						if (exdepth == null)
						{
							string strSTack = string.Format("{0}Call Stack: {1}", space.ToString(), tempex.StackTrace);
							sw.WriteLine(strSTack);
						}
					}
					sw.Close();
				}
			}
		}

		public static string LoadSettingsFromXML(string xmlFileName)
		{
			// These defaults stand if the file is missing or logging is disabled: logging off,
			// level Trace, folder CommonApplicationData\TrueSuite\.
			_logEnabled = false;
			_logLevel = LogLevel.LogLevel_Trace;
			string folderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\TrueSuite\\";
			try
			{
				XmlDocument iniDoc = new XmlDocument();
				// A null resolver keeps the loader from fetching external resources such as DTDs
				// named in the file.
				iniDoc.XmlResolver = null;
				iniDoc.Load(xmlFileName);
				XmlNode settingNode = iniDoc.SelectSingleNode("TSLog");
				// A missing node or attribute throws NullReferenceException, which the empty catch
				// swallows; values already set stay, so enable="1" with no log element leaves
				// logging on with the default folder.
				if (settingNode.Attributes["enable"].InnerText == "1")
				{
					_logEnabled = true;
					settingNode = iniDoc.SelectSingleNode("TSLog/log");
					string logLevel = settingNode.Attributes["loglevel"].InnerText;
					// An unrecognized loglevel keeps the Trace default.
					if (logLevel == "0")
					{
						_logLevel = LogLevel.LogLevel_Information;
					}
					else if (logLevel == "1")
					{
						_logLevel = LogLevel.LogLevel_Trace;
					}
					else if (logLevel == "2")
					{
						_logLevel = LogLevel.LogLevel_Warn;
					}
					else if (logLevel == "3")
					{
						_logLevel = LogLevel.LogLevel_Error;
					}
					else if (logLevel == "4")
					{
						_logLevel = LogLevel.LogLevel_Fatal;
					}
					string filepath = settingNode.Attributes["filepath"].InnerText;
					// Only a leading macro is expanded to its special folder; any other path is
					// used as given, and $(COMMON_DOCUMENTS) maps to the user's Personal folder.
					if (filepath.StartsWith("$(COMMON_APPDATA)"))
					{
						folderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
						filepath = filepath.Replace("$(COMMON_APPDATA)", folderpath);
					}
					else if (filepath.StartsWith("$(PROGRAM_FILES_COMMON)"))
					{
						folderpath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
						filepath = filepath.Replace("$(PROGRAM_FILES_COMMON)", folderpath);
					}
					else if (filepath.StartsWith("$(LOCAL_APPDATA)"))
					{
						folderpath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
						filepath = filepath.Replace("$(LOCAL_APPDATA)", folderpath);
					}
					else if (filepath.StartsWith("$(COMMON_DOCUMENTS)"))
					{
						folderpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
						filepath = filepath.Replace("$(COMMON_DOCUMENTS)", folderpath);
					}
					folderpath = filepath;
					if (!folderpath.EndsWith("\\"))
						folderpath += "\\";
					// The log goes into a subfolder named after today's date in yyyy-MM-dd form
					// under the configured path, so each day gets its own folder.
					folderpath = folderpath + DateTime.Now.ToString("yyyy-MM-dd") + "\\";
				}
			}
			catch
			{
			}
			return folderpath;
		}

	}
}
