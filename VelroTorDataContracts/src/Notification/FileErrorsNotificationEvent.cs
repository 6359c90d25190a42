/*
 * Notification event whose constructor sets both EventID and EventType to "Error", sets a fixed
 * application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file errors notification event
    /// </summary>
    [DataContract]
    public class FileErrorsNotificationEvent : NotificationEvent
    {
        public FileErrorsNotificationEvent()
        {
            EventID = EventType = "Error";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
