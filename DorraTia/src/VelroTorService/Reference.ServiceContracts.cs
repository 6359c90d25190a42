namespace DorraTia.VelroTorService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/velrotor", ConfigurationName="ServiceReference1.IVelroTor", CallbackContract=typeof(DorraTia.VelroTorService.IVelroTorCallback))]
    public interface IVelroTor {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        VelroTorDataContracts.SubscribeResponse Subscribe(VelroTorDataContracts.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        VelroTorDataContracts.UnsubscribeResponse Unsubscribe(VelroTorDataContracts.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        VelroTorDataContracts.PingResponse Ping(VelroTorDataContracts.PingRequest request);
        
        string Locale {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/get_Locale", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/get_LocaleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/get_LocaleVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        get;
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/set_Locale", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/set_LocaleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/set_LocaleVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        set; }
        
        VelroTorDataContracts.SyncInfo.UserPreferences UserSettings {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/get_UserSettings", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/get_UserSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/get_UserSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        get;
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/set_UserSettings", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/set_UserSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/set_UserSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        set; }
        
        VelroTorDataContracts.SyncInfo.GlobalPreferences GlobalSettings {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/get_GlobalSettings", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/get_GlobalSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/get_GlobalSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        get; }
        
        string IconLocation {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/get_IconLocation", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/get_IconLocationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/get_IconLocationVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        get; }
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetDirectories", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetDirectoriesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetDirectoriesVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string[] GetDirectories(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetDirListing", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetDirListingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetDirListingVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.VelroTorDirListing GetDirListing(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, DorraTia.VelroTorService.DirType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetVersions", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetVersionsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetVersionsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.VelroTorFile[] GetVersions(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, DorraTia.VelroTorService.DirType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetUserInfo", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetUserInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetUserInfoVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.User GetUserInfo(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetUsers", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetUsersVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.User[] GetUsers(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetDeviceUsers", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetDeviceUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetDeviceUsersVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.DeviceUserInfo[] GetDeviceUsers(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetShares", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetSharesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetSharesVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.DeviceInfo.Share[] GetShares(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetStoragePercentage", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetStoragePercentageResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetStoragePercentageVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        uint GetStoragePercentage(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/CreateShare", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/CreateShareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/CreateShareVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void CreateShare(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string share);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/CreateDirectory", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/CreateDirectoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/CreateDirectoryVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void CreateDirectory(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/DirectoryExists", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/DirectoryExistsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/DirectoryExistsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool DirectoryExists(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSubscribe", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/WD2goSubscribeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSubscribeVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void WD2goSubscribe(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSignIn", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/WD2goSignInResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSignInVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool WD2goSignIn(string email, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSignOut", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/WD2goSignOutResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/WD2goSignOutVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void WD2goSignOut();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/AddSyncDevice", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/AddSyncDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/AddSyncDeviceVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void AddSyncDevice(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string adminUsername, string adminPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/RemoveSyncDevice", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/RemoveSyncDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/RemoveSyncDeviceVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void RemoveSyncDevice(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/UpdateDeviceSyncPairs", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/UpdateDeviceSyncPairsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/UpdateDeviceSyncPairsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void UpdateDeviceSyncPairs(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetSyncPairs", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetSyncPairsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetSyncPairsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        VelroTorDataContracts.SyncInfo.SyncPair[] GetSyncPairs(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/Pause", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/PauseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/PauseVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void Pause();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/Resume", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/ResumeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/ResumeVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void Resume();
        
        bool IsPaused {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/get_IsPaused", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/get_IsPausedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/get_IsPausedVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        get; }
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetDownloadURL", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetDownloadURLResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetDownloadURLVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string GetDownloadURL(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, bool thumbnail);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetFirmwareVersion", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetFirmwareVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetFirmwareVersionVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        System.Version GetFirmwareVersion(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/GetDeviceName", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/GetDeviceNameResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/GetDeviceNameVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string GetDeviceName(VelroTorDataContracts.DeviceInfo.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/velrotor/IVelroTor/IsBlacklisted", ReplyAction="http://www.vendor.example/velrotor/IVelroTor/IsBlacklistedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.vendor.example/velrotor/IVelroTor/IsBlacklistedVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool IsBlacklisted(string path);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IVelroTorCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/IVelroTor/OnDevicesChanged")]
        void OnDevicesChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/IVelroTor/OnSyncPairsChanged")]
        void OnSyncPairsChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/IVelroTor/OnConflicts")]
        void OnConflicts(uint count);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.vendor.example/velrotor/IVelroTor/OnPing")]
        void OnPing();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IVelroTorEvents")]
    public interface IVelroTorEvents {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVelroTorEvents/OnDevicesChanged")]
        void OnDevicesChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVelroTorEvents/OnSyncPairsChanged")]
        void OnSyncPairsChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVelroTorEvents/OnConflicts")]
        void OnConflicts(uint count);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IVelroTorEvents/OnPing")]
        void OnPing();
    }
}
