/*
 * Notification event whose constructor sets both EventID and EventType to "FileCopyStatus", sets a
 * fixed application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A Copy Status notification event
    /// </summary>
    [DataContract]
    public class FileCopyNotificationEvent : NotificationEvent
    {
        public FileCopyNotificationEvent()
        {
            EventID = EventType = "FileCopyStatus";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
