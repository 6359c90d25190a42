/*
 * Notification event whose constructor sets both EventID and EventType to "SyncStatus", sets a
 * fixed application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A Sync Status notification event
    /// </summary>
    [DataContract]
    public class SyncStatusNotificationEvent : NotificationEvent
    {
        public SyncStatusNotificationEvent()
        {
            EventID = EventType = "SyncStatus";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
