/*
 * Notification event whose constructor sets both EventID and EventType to "FileDeleteStatus", sets
 * a fixed application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file delete status notification event
    /// </summary>
    [DataContract]
    public class FileDeleteNotificationEvent : NotificationEvent
    {
        public FileDeleteNotificationEvent()
        {
            EventID = EventType = "FileDeleteStatus";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
