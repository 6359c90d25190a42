namespace VelroTorConfiguration.DiscoveryService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://contracts.example/velrotor/discovery", ConfigurationName="DiscoveryService.IDiscovery", CallbackContract=typeof(IDiscoveryCallback))]
    public interface IDiscovery {

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        VelroTorConfiguration.DiscoveryService.SubscribeResponse Subscribe(VelroTorConfiguration.DiscoveryService.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        System.IAsyncResult BeginSubscribe(VelroTorConfiguration.DiscoveryService.SubscribeRequest request, System.AsyncCallback callback, object asyncState);
        
        VelroTorConfiguration.DiscoveryService.SubscribeResponse EndSubscribe(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        VelroTorConfiguration.DiscoveryService.UnsubscribeResponse Unsubscribe(VelroTorConfiguration.DiscoveryService.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        System.IAsyncResult BeginUnsubscribe(VelroTorConfiguration.DiscoveryService.UnsubscribeRequest request, System.AsyncCallback callback, object asyncState);
        
        VelroTorConfiguration.DiscoveryService.UnsubscribeResponse EndUnsubscribe(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://contracts.example/velrotor/discovery/IDiscovery/set_UserName", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/set_UserNameResponse")]
        void set_UserName(string value);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/set_UserName", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/set_UserNameResponse")]
        System.IAsyncResult Beginset_UserName(string value, System.AsyncCallback callback, object asyncState);
        
        void Endset_UserName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://contracts.example/velrotor/discovery/IDiscovery/set_Password", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/set_PasswordResponse")]
        void set_Password(string value);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/set_Password", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/set_PasswordResponse")]
        System.IAsyncResult Beginset_Password(string value, System.AsyncCallback callback, object asyncState);
        
        void Endset_Password(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://contracts.example/velrotor/discovery/IDiscovery/GetDeviceTypes", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/GetDeviceTypesResponse")]
        System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> GetDeviceTypes();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/GetDeviceTypes", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/GetDeviceTypesResponse")]
        System.IAsyncResult BeginGetDeviceTypes(System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> EndGetDeviceTypes(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://contracts.example/velrotor/discovery/IDiscovery/LocalDiscovery", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/LocalDiscoveryResponse")]
        int LocalDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/LocalDiscovery", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/LocalDiscoveryResponse")]
        System.IAsyncResult BeginLocalDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, System.AsyncCallback callback, object asyncState);
        
        int EndLocalDiscovery(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://contracts.example/velrotor/discovery/IDiscovery/RemoteDiscovery", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/RemoteDiscoveryResponse")]
        int RemoteDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/RemoteDiscovery", ReplyAction="http://contracts.example/velrotor/discovery/IDiscovery/RemoteDiscoveryResponse")]
        System.IAsyncResult BeginRemoteDiscovery(System.Collections.Generic.List<VelroTorDataContracts.DeviceInfo.DeviceType> filterBy, System.AsyncCallback callback, object asyncState);
        
        int EndRemoteDiscovery(System.IAsyncResult result);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDiscoveryCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDeviceFound")]
        void OnDeviceFound(VelroTorDataContracts.DeviceInfo.Device device);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDeviceFound")]
        System.IAsyncResult BeginOnDeviceFound(VelroTorDataContracts.DeviceInfo.Device device, System.AsyncCallback callback, object asyncState);
        
        void EndOnDeviceFound(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDiscoveryStarted")]
        void OnDiscoveryStarted();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDiscoveryStarted")]
        System.IAsyncResult BeginOnDiscoveryStarted(System.AsyncCallback callback, object asyncState);
        
        void EndOnDiscoveryStarted(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDiscoveryFinished")]
        void OnDiscoveryFinished();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, AsyncPattern=true, Action="http://contracts.example/velrotor/discovery/IDiscovery/OnDiscoveryFinished")]
        System.IAsyncResult BeginOnDiscoveryFinished(System.AsyncCallback callback, object asyncState);
        
        void EndOnDiscoveryFinished(System.IAsyncResult result);
    }
}
