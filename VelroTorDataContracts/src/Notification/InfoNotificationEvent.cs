/*
 * Notification event whose constructor sets both EventID and EventType to "Information", sets a
 * fixed application name and turns persistence off.
 */
using System.Runtime.Serialization;

namespace VelroTorDataContracts.Notification
{
    /// <summary>
    /// A file information notification event
    /// </summary>
    [DataContract]
    public class InfoNotificationEvent : NotificationEvent
    {
        public InfoNotificationEvent()
        {
            EventID = EventType = "Information";
            AppName = "DALMEVIA Sync";
            Persist = false;
        }
    }
}
