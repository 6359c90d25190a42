/*
 * Appends one line per call to a per-user log file under the common application data folder,
 * formatted as "location, message" with ", exception text" added when an exception is given;
 * LogMessage and LogError differ only in the entry type they pass to WriteLog.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WDSyncUI
{
    public static class Log
    {        
        public static void LogMessage(string message, string location = "")
        {
            WriteLog(message, location, EventLogEntryType.Information);
        }

        public static void LogError(string message, string location = "", Exception ex = null)
        {
            WriteLog(message, location, EventLogEntryType.Error, ex);            
        }

        public static void WriteLog(string message, string location, EventLogEntryType type, Exception ex = null)
        {
            try
            {
                // With an empty location the line starts with ", ", e.g. ", Sync started".
                var log = location + ", " + message;
                if (ex != null)
                {
                    log += ", " + ex.ToString();
                }

                // The folder path ends in Environment.UserName, so each Windows account writes its
                // own file; CreateDirectory also creates any missing parent folders.
                var logFolder = $"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\\ObsaVio\\Logs\\DALMEVIA Sync\\{Environment.UserName}\\";
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }

                var logFile = $"{logFolder}WDSyncUI.log";

                // Opening with append set to true adds to an existing file or creates it, and the
                // using block closes the file after this single line.
                using (var logStreamer = new StreamWriter(logFile, true))
                {
                    logStreamer.WriteLine(log);
                }
            }
            catch
            {

            }
        }
    }
}
