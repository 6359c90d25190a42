namespace DorraTia.VelroTorService
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VelroTorClient : System.ServiceModel.DuplexClientBase<IVelroTor>, IVelroTor
    {
        
        public VelroTorClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance)
        {
        }
        
        public VelroTorClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName) : 
                base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public VelroTorClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public VelroTorClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public VelroTorClient(System.ServiceModel.InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(callbackInstance, binding, remoteAddress)
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorDataContracts.SubscribeResponse DorraTia.VelroTorService.IVelroTor.Subscribe(VelroTorDataContracts.SubscribeRequest request)
        {
            return base.Channel.Subscribe(request);
        }
        
        public void Subscribe(string eventOperation)
        {
            VelroTorDataContracts.SubscribeRequest inValue = new VelroTorDataContracts.SubscribeRequest();
            inValue.eventOperation = eventOperation;
            VelroTorDataContracts.SubscribeResponse retVal = ((DorraTia.VelroTorService.IVelroTor)(this)).Subscribe(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorDataContracts.UnsubscribeResponse DorraTia.VelroTorService.IVelroTor.Unsubscribe(VelroTorDataContracts.UnsubscribeRequest request)
        {
            return base.Channel.Unsubscribe(request);
        }
        
        public void Unsubscribe(string eventOperation)
        {
            VelroTorDataContracts.UnsubscribeRequest inValue = new VelroTorDataContracts.UnsubscribeRequest();
            inValue.eventOperation = eventOperation;
            VelroTorDataContracts.UnsubscribeResponse retVal = ((DorraTia.VelroTorService.IVelroTor)(this)).Unsubscribe(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        VelroTorDataContracts.PingResponse DorraTia.VelroTorService.IVelroTor.Ping(VelroTorDataContracts.PingRequest request)
        {
            return base.Channel.Ping(request);
        }
        
        public void Ping()
        {
            VelroTorDataContracts.PingRequest inValue = new VelroTorDataContracts.PingRequest();
            VelroTorDataContracts.PingResponse retVal = ((DorraTia.VelroTorService.IVelroTor)(this)).Ping(inValue);
        }
        
        public string Locale
        {
            get
            {
                return base.Channel.Locale;
            }
            set
            {
                base.Channel.Locale = value;
            }
        }
        
        public UserPreferences UserSettings
        {
            get
            {
                return base.Channel.UserSettings;
            }
            set
            {
                base.Channel.UserSettings = value;
            }
        }
        
        public GlobalPreferences GlobalSettings
        {
            get
            {
                return base.Channel.GlobalSettings;
            }
        }
        
        public string IconLocation
        {
            get
            {
                return base.Channel.IconLocation;
            }
        }
        
        public string[] GetDirectories(VelroTorDevice device, string path)
        {
            return base.Channel.GetDirectories(device, path);
        }
        
        public VelroTorDirListing GetDirListing(VelroTorDevice device, string path, DirType type)
        {
            return base.Channel.GetDirListing(device, path, type);
        }
        
        public VelroTorFile[] GetVersions(VelroTorDevice device, string path, DirType type)
        {
            return base.Channel.GetVersions(device, path, type);
        }
        
        public User GetUserInfo(VelroTorDevice device)
        {
            return base.Channel.GetUserInfo(device);
        }
        
        public User[] GetUsers(VelroTorDevice device)
        {
            return base.Channel.GetUsers(device);
        }
        
        public DeviceUserInfo[] GetDeviceUsers(VelroTorDevice device)
        {
            return base.Channel.GetDeviceUsers(device);
        }
        
        public Share[] GetShares(VelroTorDevice device)
        {
            return base.Channel.GetShares(device);
        }
        
        public uint GetStoragePercentage(VelroTorDevice device)
        {
            return base.Channel.GetStoragePercentage(device);
        }
        
        public void CreateShare(VelroTorDevice device, string share)
        {
            base.Channel.CreateShare(device, share);
        }
        
        public void CreateDirectory(VelroTorDevice device, string path)
        {
            base.Channel.CreateDirectory(device, path);
        }
        
        public bool DirectoryExists(VelroTorDevice device, string path)
        {
            return base.Channel.DirectoryExists(device, path);
        }
        
        public void WD2goSubscribe(VelroTorDevice device, string email)
        {
            base.Channel.WD2goSubscribe(device, email);
        }
        
        public bool WD2goSignIn(string email, string password)
        {
            return base.Channel.WD2goSignIn(email, password);
        }
        
        public void WD2goSignOut()
        {
            base.Channel.WD2goSignOut();
        }
        
        public void AddSyncDevice(VelroTorDevice device, string adminUsername, string adminPassword)
        {
            base.Channel.AddSyncDevice(device, adminUsername, adminPassword);
        }
        
        public void RemoveSyncDevice(VelroTorDevice device)
        {
            base.Channel.RemoveSyncDevice(device);
        }

        public void UpdateDeviceSyncPairs(VelroTorDevice device)
        {
            base.Channel.UpdateDeviceSyncPairs(device);
        }

        public SyncPair[] GetSyncPairs(VelroTorDevice device)
        {
            return base.Channel.GetSyncPairs(device);
        }
        
        public void Pause()
        {
            base.Channel.Pause();
        }
        
        public void Resume()
        {
            base.Channel.Resume();
        }
        
        public bool IsPaused
        {
            get
            {
                return base.Channel.IsPaused;
            }
        }
        
        public string GetDownloadURL(VelroTorDevice device, string path, bool thumbnail)
        {
            return base.Channel.GetDownloadURL(device, path, thumbnail);
        }

        public System.Version GetFirmwareVersion(VelroTorDevice device)
        {
            return base.Channel.GetFirmwareVersion(device);
        }

        public string GetDeviceName(VelroTorDevice device)
        {
            return base.Channel.GetDeviceName(device);
        }

        public bool IsBlacklisted(string path)
        {
            return base.Channel.IsBlacklisted(path);
        }
    }
}
