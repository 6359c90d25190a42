using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WDLog
{
    /// <summary>
    /// Text log in the user's local application data folder. An instance is configured with the
    /// keys AppName (folder, e.g. "WD Sync\user"), LogType ("txt"), LogFileName and
    /// LogFileMaxSize (MB); the file is moved to "name.old" when it grows past the size. The
    /// static members write to the program's default log, named after the process.
    /// </summary>
    public class Logger
    {
        #region private vars
        private static Logger _default;
        private readonly object _lock = new object();
        private readonly string _path;
        private readonly long _maxSize;
        #endregion

        #region CC's
        /// <summary>
        /// Creates a logger from its settings; missing keys take the process name and 16 MB.
        /// </summary>
        public Logger(NameValueCollection settings)
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            string appName = settings["AppName"] ?? processName;
            string fileName = settings["LogFileName"] ?? processName + "." + (settings["LogType"] ?? "txt");
            long maxSize;
            if (!long.TryParse(settings["LogFileMaxSize"], out maxSize) || maxSize <= 0)
            {
                maxSize = 16;
            }
            _maxSize = maxSize * 1024 * 1024;
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appName);
            _path = Path.Combine(folder, fileName);
        }
        #endregion

        #region properties
        private static Logger Default
        {
            get
            {
                if (_default == null)
                {
                    _default = new Logger(new NameValueCollection());
                }
                return _default;
            }
        }
        #endregion

        #region instance methods
        public void Log(string message, string source)
        {
            Write("INFO", message, source, null);
        }

        public void Log(string message, string source, Exception ex)
        {
            Write("INFO", message, source, ex);
        }

        public void LogError(string message, string source)
        {
            Write("ERROR", message, source, null);
        }

        public void LogError(string message, string source, Exception ex)
        {
            Write("ERROR", message, source, ex);
        }
        #endregion

        #region static methods
        /// <summary>
        /// Writes to the default log. level is kept for callers that pass one.
        /// </summary>
        public static void Log(string message, string source, Exception ex = null, int level = 0)
        {
            Default.Write("INFO", message, source, ex);
        }

        public static void LogError(string message, string source, Exception ex = null, int level = 0)
        {
            Default.Write("ERROR", message, source, ex);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Appends one line, and the exception text when there is one. Logging never throws.
        /// </summary>
        private void Write(string level, string message, string source, Exception ex)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, string.IsNullOrEmpty(source) ? string.Empty : source + ": ", message);
                sb.AppendLine();
                if (ex != null)
                {
                    sb.AppendLine(ex.ToString());
                }
                lock (_lock)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    FileInfo info = new FileInfo(_path);
                    if (info.Exists && info.Length > _maxSize)
                    {
                        string old = _path + ".old";
                        File.Delete(old);
                        File.Move(_path, old);
                    }
                    File.AppendAllText(_path, sb.ToString());
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
