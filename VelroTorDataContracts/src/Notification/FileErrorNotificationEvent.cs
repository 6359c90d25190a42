/*
 * Notification event that sets both EventID and EventType to "ErrorInfo", unlike the "Error" used
 * by the plural errors event, and is not persisted.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file error notification event
    /// </summary>
    [DataContract]
    public class FileErrorNotificationEvent : NotificationEvent
    {
        public FileErrorNotificationEvent()
        {
            EventID = EventType = "ErrorInfo";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
