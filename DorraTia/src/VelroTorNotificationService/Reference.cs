namespace DorraTia.VelroTorNotificationService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/velrotor/notification", ConfigurationName="VelroTorNotificationService.INotification", CallbackContract=typeof(INotificationCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface INotification {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        VelroTorDataContracts.SubscribeResponse Subscribe(VelroTorDataContracts.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        VelroTorDataContracts.UnsubscribeResponse Unsubscribe(VelroTorDataContracts.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        VelroTorDataContracts.PingResponse Ping(VelroTorDataContracts.PingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_LocaleResponse")]
        string get_Locale();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/set_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/set_LocaleResponse")]
        void set_Locale(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotification" +
            "s", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotification" +
            "sResponse")]
        bool get_ShowDesktopNotifications();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface INotificationCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/notification/INotification/OnNotification")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.SyncStatusNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictNotificationEvent))]
        void OnNotification(VelroTorDataContracts.Notification.NotificationEvent notifyEvent, bool showDesktopNotifications);
    }
}
