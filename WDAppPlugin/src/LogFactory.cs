using System.Collections.Specialized;

namespace WDAppPlugin
{
    /// <summary>
    /// Makes the plug-ins' logs.
    /// </summary>
    public static class LogFactory
    {
        #region Methods
        /// <summary>
        /// Creates a text log. Settings: "AppName" (the folder under
        /// CommonApplicationData\ObsaVio\Logs), "LogFileName" and "LogFileMaxSize" (MB; a file
        /// that grew past it is started again).
        /// </summary>
        /// <param name="settings">The log's settings</param>
        /// <returns>The log</returns>
        public static ILog CreateLogger(NameValueCollection settings)
        {
            return new TextLog(settings["AppName"], settings["LogFileName"], settings["LogFileMaxSize"]);
        }
        #endregion
    }
}
