/*
 * Writes messages and errors to a text log that is created on first use, and depending on the
 * method also shows them in a message box on the UI dispatcher. The Do* methods only log.
 * LogMessage shows an informational box when asked to. LogError shows an error box unless the
 * exception is a lost endpoint or a timeout. Boxes are owned by VelroTorBA.View and titled with
 * the localized "MAIN_win" string.
 */
using System;
using System.Collections.Specialized;
using System.ServiceModel;
using WDLog;
using WDLocale;
using System.Windows;
using System.Windows.Threading;

using WDUtilities;
using VelroTorConfiguration.VelroTorService;


namespace VelroTorConfiguration
{
    /// <summary>
    /// Each writes to the program's log (WDLog); they differ in whether and how they show a
    /// message box.
    /// </summary>
    public static class Log
    {
        private static WDLog.Logger _logger;

        /// <summary>
        /// The setup's log, "Setup.log" in the per-user folder AppName\&lt;user&gt;, made on first
        /// use.
        /// </summary>
        public static WDLog.Logger Logger
        {
            get
            {
                if (null == _logger)
                {
                    // The folder name combines AppName with the Windows user name, so each user
                    // gets a separate log.
                    NameValueCollection nvc = new NameValueCollection()
                    {
                        {"AppName", System.IO.Path.Combine(AppName, Environment.UserName)},
                        {"LogType", "txt"},
                        {"LogFileName", "Setup.log"},
                        {"LogFileMaxSize", "16"},
                    };
                    _logger = new WDLog.Logger(nvc);
                }
                return _logger;
            }
        }

        public static void    DoLogMessage(string message, string location = "")
        {
            Logger.Log(message, location);
        }

        public static void    LogMessage  (string message, string location = "", bool display = false)
        {
            DoLogMessage(message, location);
            if (display)
            {
                ShowMessage(message, false);
            }
        }

        public static void    DoLogError   (string message, string location = "", Exception ex = null)
        {
            Logger.LogError(message, location, ex);
        }

        public static void    LogError   (string message, string location = "", Exception ex = null)
        {
            DoLogError(message, location, ex);
            // The box is shown by default. Only the two connection-loss exception types below turn
            // it off, and the error has already been logged above either way.
            bool display = true;

            // Avoid errors due to SSD's being gone back into a sleep state
            if ((ex is EndpointNotFoundException) ||
                (ex is TimeoutException))
            {
                display = false;
            }

            // Display message to user
            if (true == display)
            {
                // If no exception is given, or decoding it fails, the caller's message text is
                // shown unchanged.
                string userMessage = message;
                try
                {
                    if (null != ex)
                    {
                        // Attempt to decipher exception into informative message
                        ErrorString.ErrorCode errorCode = ErrorString.ErrorCode.DNTC_UNDEFINED;
                        FaultException<VelroTorFault> fe = ex as FaultException<VelroTorFault>;
                        if (null != fe)
                        {
                            // Only a FaultException<VelroTorFault> supplies a specific code. Any
                            // other exception is translated with the undefined code.
                            errorCode = fe.Detail.Error;
                        }
                        userMessage = ErrorString.FromException(ex, errorCode, LocaleMgr.Instance.CultureName);
                    }
                }
                catch
                {
                } 
                ShowMessage(userMessage);
            }
        }

        public static void    ShowMessage  (string msg, bool error = true)
        {
            try
            {
                // Invoke runs synchronously on the UI thread, so the caller waits until the user
                // closes the box. Any failure while showing it is swallowed.
                VelroTorBA.Dispatcher.Invoke(() =>
                {
                    if (error)
                    {
                        MessageBox.Show(VelroTorBA.View, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // This form passes no button or icon, so the box gets the default OK
                        // button and no icon.
                        MessageBox.Show(VelroTorBA.View, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"));
                    }
                }
                );
            }
            catch
            { 
            }
        }

        /// <summary>
        /// The Logger property reads this, so changing it before the first log call changes the log
        /// folder.
        /// </summary>
        public static string AppName = "LanroRen";
    }
}
