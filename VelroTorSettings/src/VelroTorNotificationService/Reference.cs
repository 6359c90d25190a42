namespace VelroTorSettings.VelroTorNotificationService {
    using System;
    using VelroTorDataContracts;
    using VelroTorSettings.RestoreService;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/velrotor/notification", ConfigurationName="VelroTorNotificationService.INotification", CallbackContract=typeof(VelroTorSettings.VelroTorNotificationService.INotificationCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface INotification {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        SubscribeResponse Subscribe(SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        PingResponse Ping(PingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_LocaleResponse")]
        string get_Locale();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/set_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/set_LocaleResponse")]
        void set_Locale(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotifications" +
            "", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotificationsRes" +
            "ponse")]
        bool get_ShowDesktopNotifications();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface INotificationCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/notification/INotification/OnNotification")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileErrorNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.FileConflictNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VelroTorDataContracts.Notification.SyncStatusNotificationEvent))]
        void OnNotification(VelroTorDataContracts.Notification.NotificationEvent notifyEvent, bool showDesktopNotifications);
    }
}

namespace VelroTorSettings.RestoreService {
    using System;
    using VelroTorDataContracts;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/velrotor/restore", ConfigurationName="RestoreService.IRestore", CallbackContract=typeof(VelroTorSettings.RestoreService.IRestoreCallback))]
    public interface IRestore {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        SubscribeResponse Subscribe(SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        System.IAsyncResult BeginSubscribe(SubscribeRequest request, System.AsyncCallback callback, object asyncState);
        
        SubscribeResponse EndSubscribe(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        System.IAsyncResult BeginUnsubscribe(UnsubscribeRequest request, System.AsyncCallback callback, object asyncState);
        
        UnsubscribeResponse EndUnsubscribe(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/restore/IRestore/RestoreFile", ReplyAction="http://www.vendor.example/velrotor/restore/IRestore/RestoreFileResponse")]
        bool RestoreFile(TupleOfstringstringNullableOfguidxJG7nVzP fileFromTo);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.vendor.example/velrotor/restore/IRestore/RestoreFile", ReplyAction="http://www.vendor.example/velrotor/restore/IRestore/RestoreFileResponse")]
        System.IAsyncResult BeginRestoreFile(TupleOfstringstringNullableOfguidxJG7nVzP fileFromTo, System.AsyncCallback callback, object asyncState);
        
        bool EndRestoreFile(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/restore/IRestore/RestoreFolder", ReplyAction="http://www.vendor.example/velrotor/restore/IRestore/RestoreFolderResponse")]
        bool RestoreFolder(TupleOfstringstringNullableOfguidxJG7nVzP folderFromTo);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://www.vendor.example/velrotor/restore/IRestore/RestoreFolder", ReplyAction="http://www.vendor.example/velrotor/restore/IRestore/RestoreFolderResponse")]
        System.IAsyncResult BeginRestoreFolder(TupleOfstringstringNullableOfguidxJG7nVzP folderFromTo, System.AsyncCallback callback, object asyncState);
        
        bool EndRestoreFolder(System.IAsyncResult result);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRestoreCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestore")]
        void OnRestore(string fullpath, string name, short percent, System.Guid guid);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestore")]
        System.IAsyncResult BeginOnRestore(string fullpath, string name, short percent, System.Guid guid, System.AsyncCallback callback, object asyncState);
        
        void EndOnRestore(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestoreComplete")]
        void OnRestoreComplete(System.Guid guid);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestoreComplete")]
        System.IAsyncResult BeginOnRestoreComplete(System.Guid guid, System.AsyncCallback callback, object asyncState);
        
        void EndOnRestoreComplete(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestoreFailed")]
        void OnRestoreFailed(string fullpath, string name, int hresult, System.Guid guid);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://www.vendor.example/velrotor/restore/IRestore/OnRestoreFailed")]
        System.IAsyncResult BeginOnRestoreFailed(string fullpath, string name, int hresult, System.Guid guid, System.AsyncCallback callback, object asyncState);
        
        void EndOnRestoreFailed(System.IAsyncResult result);
    }
}
