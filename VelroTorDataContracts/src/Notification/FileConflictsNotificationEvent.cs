/*
 * Notification event that sets both EventID and EventType to "Conflict", unlike the "ConflictInfo"
 * used by the single-conflict event, and is not persisted.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file conflicts notification event
    /// </summary>
    [DataContract]
    public class FileConflictsNotificationEvent : NotificationEvent
    {
        public FileConflictsNotificationEvent()
        {
            EventID = EventType = "Conflict";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
