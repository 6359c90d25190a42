namespace VelroTorConfiguration.VelroTorService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class VelroTorClient : System.ServiceModel.ClientBase<VelroTorConfiguration.VelroTorService.IVelroTor>, VelroTorConfiguration.VelroTorService.IVelroTor {
        
        public VelroTorClient() {
        }
        
        public VelroTorClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VelroTorClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VelroTorClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VelroTorClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string Locale {
            get {
                return base.Channel.Locale;
            }
            set {
                base.Channel.Locale = value;
            }
        }
        
        public string IconLocation {
            get {
                return base.Channel.IconLocation;
            }
        }
        
        public VelroTorDataContracts.SyncInfo.UserPreferences UserSettings {
            get {
                return base.Channel.UserSettings;
            }
            set {
                base.Channel.UserSettings = value;
            }
        }
        
        public VelroTorDataContracts.SyncInfo.GlobalPreferences GlobalSettings {
            get {
                return base.Channel.GlobalSettings;
            }
        }

        public string[] GetDirectories(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path) {
            return base.Channel.GetDirectories(device, path);
        }
        
        public VelroTorDataContracts.DeviceInfo.VelroTorDirListing GetDirListing(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, VelroTorDataContracts.DeviceInfo.DirType type) {
            return base.Channel.GetDirListing(device, path, type);
        }
        
        public VelroTorDataContracts.DeviceInfo.VelroTorFile[] GetVersions(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, VelroTorDataContracts.DeviceInfo.DirType type) {
            return base.Channel.GetVersions(device, path, type);
        }
        
        public VelroTorDataContracts.DeviceInfo.User GetUserInfo(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetUserInfo(device);
        }
        
        public VelroTorDataContracts.DeviceInfo.User[] GetUsers(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetUsers(device);
        }
        
        public VelroTorDataContracts.DeviceInfo.DeviceUserInfo[] GetDeviceUsers(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetDeviceUsers(device);
        }
        
        public VelroTorDataContracts.DeviceInfo.Share[] GetShares(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetShares(device);
        }
        
        public uint GetStoragePercentage(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetStoragePercentage(device);
        }
        
        public ulong GetStorage(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetStorage(device);
        }
        
        public void CreateShare(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string share) {
            base.Channel.CreateShare(device, share);
        }
        
        public void CreateDirectory(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path) {
            base.Channel.CreateDirectory(device, path);
        }
        
        public bool DirectoryExists(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path) {
            return base.Channel.DirectoryExists(device, path);
        }
        
        public void WD2goSubscribe(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string email) {
            base.Channel.WD2goSubscribe(device, email);
        }

        public bool WD2goSignIn(string email, string password) {
            return base.Channel.WD2goSignIn(email, password);
        }
        
        public void WD2goSignOut() {
            base.Channel.WD2goSignOut();
        }

        public void AddSyncDevice(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string adminUsername, string adminPassword) {
            base.Channel.AddSyncDevice(device, adminUsername, adminPassword);
        }
        
        public void RemoveSyncDevice(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            base.Channel.RemoveSyncDevice(device);
        }
        
        public void UpdateDeviceSyncPairs(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            base.Channel.UpdateDeviceSyncPairs(device);
        }
        
        public VelroTorDataContracts.SyncInfo.SyncPair[] GetSyncPairs(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetSyncPairs(device);
        }
        
        public void Pause() {
            base.Channel.Pause();
        }
        
        public void Resume() {
            base.Channel.Resume();
        }
        
        public bool IsPaused {
            get {
                return base.Channel.IsPaused;
            }
        }

        public string GetDownloadURL(VelroTorDataContracts.DeviceInfo.VelroTorDevice device, string path, bool thumbnail) {
            return base.Channel.GetDownloadURL(device, path, thumbnail);
        }
        
        public System.Version GetFirmwareVersion(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetFirmwareVersion(device);
        }
        
        public System.Version GetMinimumFirmwareVersion(string deviceKey) {
            return base.Channel.GetMinimumFirmwareVersion(deviceKey);
        }
        
        public string GetDeviceName(VelroTorDataContracts.DeviceInfo.VelroTorDevice device) {
            return base.Channel.GetDeviceName(device);
        }

        public bool IsBlacklisted(string path) {
            return base.Channel.IsBlacklisted(path);
        }

        public int GetAutoMigrate(string url, string path, string user, string password) {
            return base.Channel.GetAutoMigrate(url, path, user, password);
        }

        public void SetAutoMigrate(string url, string path, int flags, string user, string password) {
            base.Channel.SetAutoMigrate(url, path, flags, user, password);
        }
    }
}
