namespace VelroTor.SyncOps
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Reflection;

    using WDLog;

    /// <summary>
    /// The service's log, "Service.log" in the user's folder under AppName. Debug entries are
    /// written only while SyncController.LogDebug is on.
    /// </summary>
    public static class SyncLog
    {
        #region types
        public enum LogType
        {
            Engine,
            Service,
        }
        #endregion

        #region private vars
        /// <summary>
        /// Each Windows user gets a log folder of their own under AppName.
        /// </summary>
        private static readonly Logger Logger = new Logger(new NameValueCollection()
        {
            { "AppName", Path.Combine(SyncLog.AppName, Environment.UserName) },
            { "LogType", "txt" },
            { "LogFileName", "Service.log" },
            { "LogFileMaxSize", "16" },
        });
        #endregion

        #region properties
        public static string AppName
        {
            // Same text as VelroTorUserConfiguration.AppFolder.
            get { return "DALMEVIA Sync"; }
        }
        #endregion

        #region public methods
        public static void LogMessage(string message, MethodBase method = null, LogType type = LogType.Engine)
        {
            Logger.Log(message, Source(method, type));
        }

        public static void LogError(string message, Exception ex = null, MethodBase method = null, LogType type = LogType.Engine)
        {
            // An empty message with an exception logs the exception's message instead.
            Logger.LogError(string.IsNullOrEmpty(message) && ex != null ? ex.Message : message, Source(method, type), ex);
        }

        public static void LogDebug(string message, Exception ex = null, MethodBase method = null, LogType type = LogType.Engine)
        {
            // Checked on every call, so turning debug logging on or off takes effect at the next
            // entry.
            if (SyncController.LogDebug)
            {
                Logger.Log("*** DEBUG *** " + message, Source(method, type), ex);
            }
        }
        #endregion

        #region private methods
        private static string Source(MethodBase method, LogType type)
        {
            // A null method with LogType.Service gives "Service"; method Save of class Foo gives
            // "Engine Foo.Save"; a method with no declaring type gives "Engine .Name".
            return method == null ? type.ToString() : string.Format("{0} {1}.{2}", type, method.DeclaringType == null ? string.Empty : method.DeclaringType.Name, method.Name);
        }
        #endregion
    }
}
