// Stand-in for the native TSLog logger (TSLogAdapter.TSLogNet). It appends timestamped lines for its module
// to <LocalApplicationData>/TSLog/<module>.log and never throws.
using System;
using System.IO;

namespace TSLogAdapter
{
    public class TSLogNet
    {
        private static readonly object s_lock = new object();
        private readonly string m_strModule;
        private readonly string m_strLogFile;

        public TSLogNet(string module)
        {
            m_strModule = string.IsNullOrEmpty(module) ? "TSLog" : module;
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TSLog");
                m_strLogFile = Path.Combine(dir, m_strModule + ".log");
            }
            catch
            {
                m_strLogFile = null;
            }
        }

        public void Trace(string message)
        {
            Write(message);
        }

        public void Trace(string message, string value)
        {
            Write(message + " " + value);
        }

        private void Write(string text)
        {
            if (m_strLogFile == null)
                return;
            try
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_strLogFile));
                    File.AppendAllText(m_strLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + m_strModule + "] " + text + Environment.NewLine);
                }
            }
            catch
            {
            }
        }
    }
}
