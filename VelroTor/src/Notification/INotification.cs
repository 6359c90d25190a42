/*
 * Pushes notification events to clients over a duplex WCF session: the service calls
 * OnNotification on a client's INotificationEvents callback and sends along with each event
 * whether desktop notifications are shown. Locale can be read and set, but
 * ShowDesktopNotifications can only be read.
 */
using System.ServiceModel;
using VelroTorDataContracts.Notification;
using VelroTor.SyncService;

namespace VelroTor.Notification
{
    [ServiceContract(Namespace = "http://www.vendor.example/velrotor/notification", SessionMode = SessionMode.Required, ProtectionLevel = System.Net.Security.ProtectionLevel.None, CallbackContract = typeof(INotificationEvents))]
    public interface INotification : ISubscriptionService
    {
        string Locale
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        bool ShowDesktopNotifications
        {
            [OperationContract]
            get;
        }
    }

    [ServiceContract]
    public interface INotificationEvents
    {
        /// <summary>
        /// One-way, so the service sends the event without waiting for the client to handle it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(NotificationEvent))]
        void OnNotification(NotificationEvent notifyEvent, bool showDesktopNotifications);
    }
}
