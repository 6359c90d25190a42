using System;
using System.IO;

namespace WDAppPlugin
{
    /// <summary>
    /// The text log that LogFactory makes: one line an entry, appended to a file.
    /// </summary>
    internal class TextLog : ILog
    {
        #region Fields
        private readonly object syncroot = new object();
        private readonly string logFile;
        private readonly long maxSize;
        #endregion

        #region Constructor
        public TextLog(string appName, string logFileName, string maxSizeMB)
        {
            // A null appName puts the log file directly in the Logs folder.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                          "ObsaVio", "Logs", appName ?? string.Empty);
            logFile = Path.Combine(logPath, logFileName ?? "WDAppPlugin.log");
            int size;
            // A value that is null or not an integer gives 16 MB. "4" gives 4 × 1024 × 1024 =
            // 4194304 bytes; multiplying by 1024L keeps the product in long.
            maxSize = (Int32.TryParse(maxSizeMB, out size) ? size : 16) * 1024L * 1024L;
        }
        #endregion

        #region ILog Members
        public void Log(string message, string location, Exception ex, int level)
        {
            Write("Information", message, location, ex);
        }

        public void LogError(string message, string location, Exception ex, int level)
        {
            Write("Error", message, location, ex);
        }
        #endregion

        #region Private Methods
        private void Write(string type, string message, string location, Exception ex)
        {
            try
            {
                // "g" is the current culture's short date and time, so entries carry no seconds.
                string line = DateTime.Now.ToString("g") + " " + type + " " + location + ", " + message;
                if (ex != null)
                {
                    line += ", " + ex.ToString();
                }
                lock (syncroot)
                {
                    // CreateDirectory does nothing when the folder exists, so every write can call
                    // it.
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    // The size is checked before appending, so the file can pass maxSize by one
                    // line. Once over, it is deleted whole and restarts with this line.
                    if (File.Exists(logFile) && new FileInfo(logFile).Length > maxSize)
                    {
                        File.Delete(logFile);
                    }
                    File.AppendAllText(logFile, line + Environment.NewLine);
                }
            }
            catch
            {
                // Logging never throws to its callers.
            }
        }
        #endregion
    }
}
