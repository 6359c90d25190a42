using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using VelroTorDataContracts;
using VelroTorDataContracts.Notification;

[assembly: CLSCompliant(true)]

namespace WDNotifyVelroTor.VelroTorNotificationService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/velrotor/notification", ConfigurationName="VelroTorNotificationService.INotification", CallbackContract=typeof(INotificationCallback), SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface INotification {
        
        // CODEGEN: Generating message contract since element name request from namespace http://tempuri.org/ISubscriptionService/ Subscribe is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        SubscribeResponse Subscribe(SubscribeRequest request);
        
        // CODEGEN: Generating message contract since element name request from namespace http://tempuri.org/ISubscriptionService/ Unsubscribe is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
        
        // CODEGEN: Generating message contract since element name request from namespace http://tempuri.org/ISubscriptionService/ Ping is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        PingResponse Ping(PingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_LocaleResponse")]
        string get_Locale();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/set_Locale", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/set_LocaleResponse")]
        void set_Locale(string value);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotifications", ReplyAction="http://www.vendor.example/velrotor/notification/INotification/get_ShowDesktopNotificationsResponse")]
        bool get_ShowDesktopNotifications();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface INotificationCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/notification/INotification/OnNotification")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FileConflictsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FileErrorNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FileConflictNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(FileErrorsNotificationEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SyncStatusNotificationEvent))]
        void OnNotification(NotificationEvent notifyEvent, bool showDesktopNotifications);

    }
}

namespace WDNotifyVelroTor.VelroTorPublishService
{

    /// <summary>
    /// Device directory changed type flag
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DirType", Namespace="http://schemas.datacontract.org/2004/07/VelroTorDataContracts.DeviceInfo")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum DirType : int
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Changed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Deleted = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Main = 2,
    }

    /// <summary>
    /// UpnpError and HttpError code types
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ErrorString.ErrorCode", Namespace="http://schemas.datacontract.org/2004/07/WDUtilities")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ErrorStringErrorCode : int
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = -1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ConnectionError = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidUser = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CannotOpenResource = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AccessDenied = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidHandle = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiskFull = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnableToRemoveDirectory = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MediaIsWriteProtected = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DeviceNotFound = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResourceAlreadyExists = 80,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LockViolation = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadRequest = 400,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unauthorized = 401,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Forbidden = 403,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotFound = 404,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MethodNotAllowed = 405,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProxyAuthenticationRequired = 407,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Timeout = 408,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Conflict = 409,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PreconditionFailed = 412,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OutOfRange = 416,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalServerError = 500,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotImplemented = 501,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BadGateway = 502,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceUnavailable = 503,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotEnoughQuota = 507,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoContent = 204,
    }

    /// <summary>
    /// Detail of the service's FaultException&lt;VelroTorFault&gt;.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public class VelroTorFault
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ErrorStringErrorCode Error { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message { get; set; }
    }
}
