/*
 * Notification event whose constructor sets both EventID and EventType to "ConflictInfo", sets a
 * fixed application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file conflict notification event
    /// </summary>
    [DataContract]
    public class FileConflictNotificationEvent : NotificationEvent
    {
        public FileConflictNotificationEvent()
        {
            EventID = EventType = "ConflictInfo";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
