/*
 * Logging and message helpers for the settings application. Every entry goes to a text logger
 * built on first use under a per-user folder. The LogMessage and LogError variants can also show a
 * message box owned by a given window. Errors are shown localized, using the service fault's error
 * code when there is one, while connection failures are only logged. Message boxes go through the
 * dispatcher held by PreferencesModel, so nothing is shown until that dispatcher has been set.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.ServiceModel;
using System.Windows;
using VelroTorConfiguration.VelroTorService;
using VelroTorDataContracts;
using WDLog;
using WDLocale;
using WDUtilities;

namespace VelroTorSettings
{
    public static class Log
    {
        public static string AppName = "DALMEVIA Sync";

        private static WDLog.Logger _logger;

        public static WDLog.Logger Logger
        {
            get
            {
                if (_logger == null)
                {
                    // Created on first access. AppName is combined with the Windows user name,
                    // giving a per-user folder such as "DALMEVIA Sync\<user>". Changing AppName
                    // after the first access does not affect the cached logger.
                    NameValueCollection nvc = new NameValueCollection() 
                    { 
                        {"AppName", System.IO.Path.Combine(AppName, Environment.UserName)},
                        {"LogType", "txt"}, 
                        {"LogFileName", "Settings.log"}, 
                        {"LogFileMaxSize", "16"},
                    };

                    _logger = new WDLog.Logger(nvc);
                }
                return _logger;
            }
            // Assigning null makes the next read build a new default logger.
            set
            {
                _logger = value;
            }
        }

        public static void DoLogMessage(string message, string location = "")
        {
            Logger.Log(message, location);
        }

        public static void LogMessage(Window owner, string message, string location = "", bool display = false)
        {
            DoLogMessage(message, location);
            // Informational messages are shown only on request and without the error icon.
            if (display)
            {
                ShowMessage(owner, message, false);
            }
        }

        public static void DoLogError(string message, string location = "", Exception ex = null)
        {
            Logger.LogError(message, location, ex);
        }

        public static void LogError(Window owner, string message, string location = "", Exception ex = null)
        {
            DoLogError(message, location, ex);
            bool display = true;
            // An unreachable endpoint or a timeout is written to the log but never shown to the
            // user.
            if (ex is EndpointNotFoundException || ex is TimeoutException)
            {
                display = false;
            }

            if (display)
            {
                string msgToShow = message;
                try
                {
                    if (ex != null)
                    {
                        ErrorString.ErrorCode errorCode = ErrorString.ErrorCode.ERROR_UNKNOWN;

                        // The cast yields null for any other exception type.
                        FaultException<VelroTorConfiguration.VelroTorService.VelroTorFault> fault = ex as FaultException<VelroTorConfiguration.VelroTorService.VelroTorFault>;
                        // Only a VelroTorFault carries a specific error code; every other
                        // exception is localized as ERROR_UNKNOWN.
                        if (fault != null)
                        {
                            errorCode = fault.Detail.Error;
                        }

                        // On success the raw message is replaced by the localized text; if
                        // localization throws, the catch below keeps the original message.
                        msgToShow = ErrorString.FromException(ex, errorCode, LocaleMgr.Instance.CultureName);
                    }
                }
                catch { }
                ShowMessage(owner, msgToShow, true);
            }
        }

        public static void ShowMessage(Window owner, string msg, bool error = true)
        {
            try
            {
                // With no dispatcher assigned, the message is silently dropped.
                if (PreferencesModel.Dispatcher != null)
                {
                    // Invoke runs the box on the UI thread and blocks the caller until the user
                    // closes it, so this can be called from worker threads.
                    PreferencesModel.Dispatcher.Invoke(new Action(() =>
                    {
                        if (error)
                            MessageBox.Show(owner, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"), MessageBoxButton.OK, MessageBoxImage.Error);
                        else
                            MessageBox.Show(owner, msg, LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor"));

                    }));
                }
            }
            catch { }
        }
    }
}
