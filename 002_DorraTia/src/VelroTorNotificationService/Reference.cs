namespace DorraTia.VelroTorNotificationService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.wdc.com/velrotor/notification", ConfigurationName="VelroTorNotificationService.INotification", CallbackContract=typeof(INotificationCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface INotification {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        DorraTia.VelroTorNotificationService.SubscribeResponse Subscribe(DorraTia.VelroTorNotificationService.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        DorraTia.VelroTorNotificationService.UnsubscribeResponse Unsubscribe(DorraTia.VelroTorNotificationService.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        DorraTia.VelroTorNotificationService.PingResponse Ping(DorraTia.VelroTorNotificationService.PingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.wdc.com/velrotor/notification/INotification/get_Locale", ReplyAction="http://www.wdc.com/velrotor/notification/INotification/get_LocaleResponse")]
        string get_Locale();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.wdc.com/velrotor/notification/INotification/set_Locale", ReplyAction="http://www.wdc.com/velrotor/notification/INotification/set_LocaleResponse")]
        void set_Locale(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.wdc.com/velrotor/notification/INotification/get_ShowDesktopNotification" +
            "s", ReplyAction="http://www.wdc.com/velrotor/notification/INotification/get_ShowDesktopNotification" +
            "sResponse")]
        bool get_ShowDesktopNotifications();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface INotificationCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.wdc.com/velrotor/notification/INotification/OnNotification")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.SyncStatusNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictNotificationEvent))]
        void OnNotification(VelroTorDataContracts.Notification.NotificationEvent notifyEvent, bool showDesktopNotifications);
    }
}
