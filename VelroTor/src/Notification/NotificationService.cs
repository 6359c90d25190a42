namespace VelroTor.Notification
{
    using System;
    using System.Reflection;
    using System.ServiceModel;

    using VelroTor.SyncOps;
    using VelroTor.SyncService;

    using VelroTorDataContracts.Notification;

    /// <summary>
    /// The INotification service: clients subscribe to OnNotification and get the sync's
    /// notifications with the user's desktop-notification preference.
    /// </summary>
    [ServiceKnownType(typeof(NotificationEvent))]
    [ServiceBehavior(
    ConcurrencyMode = ConcurrencyMode.Reentrant,
    InstanceContextMode = InstanceContextMode.PerSession)]
    public class NotificationService : SubscriptionManager<INotificationEvents>, INotification
    {
        /// <summary>
        /// Kept per client session because the service is PerSession; it stays null until that
        /// client sets it.
        /// </summary>
        private string _locale = null;

        public string Locale
        {
            get { return this._locale; }
            set { this._locale = value; }
        }

        public bool ShowDesktopNotifications
        {
            get
            {
                // Defaults to showing notifications when the user settings can't be read; the
                // error is logged rather than thrown.
                bool show = true;
                try
                {
                    show = SyncController.UserSettings.ShowDesktopNotifications;
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                }
                return show;
            }
        }

        /// <summary>
        /// Sends a notification to the OnNotification subscribers, with the user's preference.
        /// </summary>
        public static void Publish(NotificationEvent notifyEvent)
        {
            // Any failure is logged, not thrown. If reading the settings throws, no notification
            // is sent at all.
            try
            {
                SubscriptionManager<INotificationEvents>.FireEvent("OnNotification", notifyEvent, SyncController.UserSettings.ShowDesktopNotifications);
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }
    }
}
