namespace DorraTia.VelroTorService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.norvenor.com/velrotor", ConfigurationName="ServiceReference1.IVelroTor", CallbackContract=typeof(DorraTia.VelroTorService.IVelroTorCallback))]
    public interface IVelroTor {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Subscribe", ReplyAction="http://tempuri.org/ISubscriptionService/SubscribeResponse")]
        DorraTia.VelroTorService.SubscribeResponse Subscribe(DorraTia.VelroTorService.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Unsubscribe", ReplyAction="http://tempuri.org/ISubscriptionService/UnsubscribeResponse")]
        DorraTia.VelroTorService.UnsubscribeResponse Unsubscribe(DorraTia.VelroTorService.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISubscriptionService/Ping", ReplyAction="http://tempuri.org/ISubscriptionService/PingResponse")]
        DorraTia.VelroTorService.PingResponse Ping(DorraTia.VelroTorService.PingRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/get_Locale", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/get_LocaleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/get_LocaleVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string get_Locale();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/set_Locale", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/set_LocaleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/set_LocaleVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void set_Locale(string value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/get_UserSettings", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/get_UserSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/get_UserSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.UserPreferences get_UserSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/set_UserSettings", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/set_UserSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/set_UserSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void set_UserSettings(DorraTia.VelroTorService.UserPreferences value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/get_GlobalSettings", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/get_GlobalSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/get_GlobalSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.GlobalPreferences get_GlobalSettings();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/set_GlobalSettings", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/set_GlobalSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/set_GlobalSettingsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void set_GlobalSettings(DorraTia.VelroTorService.GlobalPreferences value);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/get_IconLocation", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/get_IconLocationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/get_IconLocationVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string get_IconLocation();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetDirectories", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetDirectoriesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetDirectoriesVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string[] GetDirectories(DorraTia.VelroTorService.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetDirListing", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetDirListingResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetDirListingVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.VelroTorDirListing GetDirListing(DorraTia.VelroTorService.VelroTorDevice device, string path, DorraTia.VelroTorService.DirType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetVersions", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetVersionsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetVersionsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.VelroTorFile[] GetVersions(DorraTia.VelroTorService.VelroTorDevice device, string path, DorraTia.VelroTorService.DirType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetUserInfo", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetUserInfoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetUserInfoVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.User GetUserInfo(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetUsers", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetUsersVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.User[] GetUsers(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceUsers", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceUsersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceUsersVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.DeviceUserInfo[] GetDeviceUsers(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetShares", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetSharesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetSharesVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.Share[] GetShares(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetStoragePercentage", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetStoragePercentageResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetStoragePercentageVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        uint GetStoragePercentage(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/CreateShare", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/CreateShareResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/CreateShareVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void CreateShare(DorraTia.VelroTorService.VelroTorDevice device, string share);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/CreateDirectory", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/CreateDirectoryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/CreateDirectoryVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void CreateDirectory(DorraTia.VelroTorService.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/DirectoryExists", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/DirectoryExistsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/DirectoryExistsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool DirectoryExists(DorraTia.VelroTorService.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSubscribe", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/WD2goSubscribeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSubscribeVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void WD2goSubscribe(DorraTia.VelroTorService.VelroTorDevice device, string email);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignIn", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignInResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignInVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool WD2goSignIn(string email, string password);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignOut", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignOutResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/WD2goSignOutVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void WD2goSignOut();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/AddSyncDevice", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/AddSyncDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/AddSyncDeviceVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void AddSyncDevice(DorraTia.VelroTorService.VelroTorDevice device, string adminUsername, string adminPassword);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/RemoveSyncDevice", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/RemoveSyncDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/RemoveSyncDeviceVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void RemoveSyncDevice(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/UpdateDeviceSyncPairs", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/UpdateDeviceSyncPairsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/UpdateDeviceSyncPairsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void UpdateDeviceSyncPairs(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetSyncPairs", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetSyncPairsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetSyncPairsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.SyncPair[] GetSyncPairs(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/Pause", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/PauseResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/PauseVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void Pause();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/Resume", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/ResumeResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/ResumeVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void Resume();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/get_IsPaused", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/get_IsPausedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/get_IsPausedVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool get_IsPaused();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetConflictItems", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetConflictItemsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetConflictItemsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        DorraTia.VelroTorService.ItemConflict[] GetConflictItems();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/ResolveConflicts", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/ResolveConflictsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/ResolveConflictsVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        void ResolveConflicts(DorraTia.VelroTorService.ItemConflict[] conflicts);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetDownloadURL", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetDownloadURLResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetDownloadURLVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string GetDownloadURL(DorraTia.VelroTorService.VelroTorDevice device, string path);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetFirmwareVersion", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetFirmwareVersionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetFirmwareVersionVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        System.Version GetFirmwareVersion(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceName", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceNameResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/GetDeviceNameVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        string GetDeviceName(DorraTia.VelroTorService.VelroTorDevice device);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.norvenor.com/velrotor/IVelroTor/IsBlacklisted", ReplyAction="http://www.norvenor.com/velrotor/IVelroTor/IsBlacklistedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DorraTia.VelroTorService.VelroTorFault), Action="http://www.norvenor.com/velrotor/IVelroTor/IsBlacklistedVelroTorFaultFault", Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
        bool IsBlacklisted(string path);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IVelroTorCallback {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.norvenor.com/velrotor/IVelroTor/OnDevicesChanged")]
        void OnDevicesChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.norvenor.com/velrotor/IVelroTor/OnSyncPairsChanged")]
        void OnSyncPairsChanged();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.norvenor.com/velrotor/IVelroTor/OnConflicts")]
        void OnConflicts(uint count);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.norvenor.com/velrotor/IVelroTor/OnPing")]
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
