/*
 * Acts as the notification plug-in: it starts the background work that produces notifications and
 * turns each one into an entry for the host's handler. The constructor points DllAppSettings at
 * this assembly, then starts an STA thread that creates SoftwareUpdate and WDVelroTor. Both report
 * through the static SendNotification. It drops everything until the host has registered a handler
 * with Notify, decides visibility from the service's user settings, attaches a
 * VelroTorNotificationAction and passes the notification on. Dispose aborts the thread and
 * disposes both producers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorraTia;
using WDAppPlugin;
using WDLog;
using WDNotify.Factories;
using WDNotify.Data;
using WDNotifyVelroTor.VelroTorPublishService;
using WDNotify.Functions;

namespace WDNotifyVelroTor
{
    public class VelroTorNotify : IWDNotify, IPropertyBag, IDisposable
    {
        #region IWDNotify Members

        /// <summary>
        /// Static so SendNotification can be called from WDVelroTor and SoftwareUpdate without an
        /// instance; a later plug-in instance replaces both values.
        /// </summary>
        static NotifyHandler notifyHandler;
        static WDVelroTor wdVelroTor;
        SoftwareUpdate softwareUpdate;

        public VelroTorNotify()
        {
            Assembly assembly = GetType().Assembly;
            // Set before the background thread starts, because the SoftwareUpdate constructor on
            // that thread reads its settings through DllAppSettings.
            DllAppSettings.dllPath = assembly.Location;

            AppName = LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor");

            BackgroundMonitorThread = new Thread(BackgroundMonitorThreadProc);
            BackgroundMonitorThread.SetApartmentState(ApartmentState.STA);
            // Passes the constructing thread's dispatcher, not the new thread's, to WDVelroTor.
            BackgroundMonitorThread.Start(System.Windows.Threading.Dispatcher.CurrentDispatcher);
        }

        private Thread BackgroundMonitorThread;

        /// <summary>
        /// Returns as soon as both objects are built; their timers then keep working on thread-pool
        /// threads, not on this one.
        /// </summary>
        private void BackgroundMonitorThreadProc(object data)
        {
            softwareUpdate = new SoftwareUpdate();
            wdVelroTor = new WDVelroTor(data as System.Windows.Threading.Dispatcher);
        }

        #region Which app is using Notify?

        public string AppName { get; set; }

        #endregion

        #region Language Changing

        public string Locale
        {
            get
            {
                return LocaleMgr.Instance.CultureName;
            }
            set
            {
                LocaleMgr.Instance.CultureName = value;
            }
        }

        /// <summary>
        /// Copies each culture's Name in the order LocaleMgr returns them; an empty culture list
        /// gives an empty array.
        /// </summary>
        public string[] GetSupportedLocales()
        {
            var cultures = LocaleMgr.Instance.GetCultures();

            var cultureStrings = new string[cultures.Length];

            for (var index = 0; index < cultures.Length; index++)
            {
                cultureStrings[index] = cultures[index].Name;
            }
            return cultureStrings;
        }


        #endregion

        #region Notification Methods

        public Task Notify(NotifyHandler callback, CancellationToken cancellationToken)
        {
            // Until this runs, SendNotification returns without doing anything; a later call
            // replaces the handler for all instances.
            notifyHandler = callback;
            return null;
        }

        public Task NotifyUpdate(NotifyHandler callback, CancellationToken cancellationToken)
        {
            return null;
        }

        /// <summary>
        /// Runs on the caller's thread, either a SoftwareUpdate timer tick or a WCF callback from
        /// WDVelroTor, and calls the handler synchronously.
        /// </summary>
        public static void SendNotification(VelroTorNotification velroTorNotification)
        {
            if (null == notifyHandler)
                return;

            // Only notifications that arrive not visible consult the preference. WDVelroTor
            // already sets IsVisible from the service's flag, so those it sends visible stay
            // visible.
            if (!velroTorNotification.IsVisible)
            {
                try
                {
                    // Do not show until "Show Notifications Popup" preference is checked.
                    velroTorNotification.IsVisible = true;

                    // A short-lived endpoint is opened for each notification that arrives not
                    // visible, only to read UserSettings. Its callback's handlers do nothing, and
                    // it is disposed right after.
                    using (var velroTorCommunication = VelroTorCommunicationEndpoint.GetInstance(new VelroTorCallback()))
                    {
                        var prefs = velroTorCommunication.UserSettings;
                        if (prefs.ShowDesktopNotifications == false)
                            velroTorNotification.IsVisible = false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.Message, "VelroTorNotify.SendNotification", ex);
                    // The notification is shown; the pipe client keeps its ping, which sets it up
                    // again once the service is back.
                }
            }

            var notifyAction = new VelroTorNotificationAction();
            notifyAction.Type = velroTorNotification.Category;
            notifyAction.ID = velroTorNotification.ID;
            // The message box shows the title, one empty line, then the text, e.g. "Sync
            // error\r\n\r\n3 files failed".
            notifyAction.Description = velroTorNotification.Name + "\r\n\r\n" + velroTorNotification.Description;

            // CONFLICT and SOFTWAREUPDATE keep this None; a category outside the four cases gets
            // no icon and no button Name.
            velroTorNotification.BalloonTipIcon = BalloonTipIcon.None;
            switch (velroTorNotification.Category)
            {
                case "ERROR":
                    velroTorNotification.Color = "DarkRed";
                    notifyAction.Name = LocaleMgr.Instance.LookupString("NOTIFICATIONS_INFO_btn", "VelroTor");
                    velroTorNotification.BalloonTipIcon = BalloonTipIcon.Error;
                    break;
                case "INFO":
                    velroTorNotification.Color = "Blue";
                    velroTorNotification.BalloonTipIcon = BalloonTipIcon.Info;
                    notifyAction.Name = LocaleMgr.Instance.LookupString("NOTIFICATIONS_INFO_btn", "VelroTor");
                    break;
                case "CONFLICT":
                    velroTorNotification.Color = "Orange";
                    notifyAction.Name = LocaleMgr.Instance.LookupString("NOTIFICATIONS_VIEW_btn", "VelroTor");
                    break;
                case "SOFTWAREUPDATE":
                    velroTorNotification.Color = "Green";
                    notifyAction.Name = LocaleMgr.Instance.LookupString("NOTIFICATIONS_UPDATE_btn", "VelroTor");
                    break;
            }

            velroTorNotification.Color = "Black";
            velroTorNotification.AppName = LocaleMgr.Instance.LookupString("MAIN_win", "VelroTor");

            velroTorNotification.Action = notifyAction;

            // The host receives the same object, now holding its action.
            notifyHandler(velroTorNotification);
        }

        public IWDNotification GetNotification(string id)
        {
            return null;
        }

        public void ExternalNotification(string[] parameters)
        {
        }

        public void NotificationRemoved(IWDNotification notification)
        {
        }

        #endregion

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Aborts the background thread, then disposes the update checker and the service client
        /// when they were created.
        /// </summary>
        public void Dispose()
        {
            if (BackgroundMonitorThread != null)
            {
                BackgroundMonitorThread.Abort();
            }
            if (softwareUpdate != null)
            {
                softwareUpdate.Dispose();
            }
            if (wdVelroTor != null)
            {
                wdVelroTor.Dispose();
            }
        }

        #endregion

        #region IWDNotify Members

        public Dictionary<string, string> PropertyBag { get; protected set; }

        #endregion

        /// <summary>
        /// Needed only to open the communication endpoint in SendNotification; every callback from
        /// it is ignored.
        /// </summary>
        private class VelroTorCallback : IVelroTorCallback
        {
            public void OnDevicesChanged() { }
            public void OnSyncPairsChanged() { }
            public void OnConflicts(uint count) { }
            public void OnPing() { }
        }
    }
}
