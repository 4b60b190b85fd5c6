using System;
using System.IO;

namespace TeamsWizard
{
    /// <summary>
    /// Appends timestamped lines to TeamsWizard.log in the temp folder while LoggingEnabled is set.
    /// UI Automation calls it from its own threads, so writes are serialized by a lock.
    /// </summary>
    public static class Logger
    {
        private static readonly object pLock = new object();
        private static readonly string pLogFile = Path.Combine(Path.GetTempPath(), "TeamsWizard.log");

        public static bool LoggingEnabled { get; set; }

        public static void Log(string message)
        {
            if (!LoggingEnabled)
            {
                return;
            }
            try
            {
                lock (pLock)
                {
                    File.AppendAllText(pLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                }
            }
            catch (IOException)
            {
                // A locked or missing log file must not break the caller.
            }
        }

        public static void Log(Exception ex)
        {
            Log(ex.ToString());
        }
    }
}
