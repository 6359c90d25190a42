/*
 * The main WCF contract of the sync service and its callbacks. Like INotification and IRestore,
 * IVelroTor inherits Subscribe, Unsubscribe and Ping from ISubscriptionService, so a client can
 * register for callback events by operation name and check the channel. Device calls take a
 * VelroTorDevice. Settings are contract properties whose get and set are separate operations, and
 * IVelroTorEvents carries one-way pushes about devices, pairs, conflicts and pings.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;

using VelroTorDataContracts;
using VelroTorDataContracts.SyncInfo;
using VelroTorDataContracts.DeviceInfo;

using VelroTor.Exceptions;
using VelroTor.SyncService;

namespace VelroTor.SyncService
{
    /// <summary>
    /// Only VelroTorFault is declared, so other exceptions reach clients as undeclared faults, and
    /// a sessionful channel is faulted.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example/velrotor", SessionMode = SessionMode.Allowed, ProtectionLevel = System.Net.Security.ProtectionLevel.None, CallbackContract = typeof(IVelroTorEvents))]
    public interface IVelroTor : ISubscriptionService
    {
        /// <summary>
        /// Each accessor of a contract property is its own operation, named after its accessor
        /// method, so reading and setting Locale are two separate calls on the wire.
        /// </summary>
        String Locale
        {
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            get;
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            set;
        }

        UserPreferences UserSettings
        {
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            get;
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            set;
        }

        /// <summary>
        /// Only a getter is exposed, so clients can read the global settings but cannot change them
        /// through this contract.
        /// </summary>
        GlobalPreferences GlobalSettings
        {
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            get;
        }

        String IconLocation
        {
            [OperationContract]
            [FaultContract(typeof(VelroTorFault))]
            get;
        }

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        IEnumerable<String> GetDirectories(VelroTorDevice device, String path);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        VelroTorDirListing GetDirListing(VelroTorDevice device, String path, DirType type);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        IEnumerable<VelroTorFile> GetVersions(VelroTorDevice device, String path, DirType type);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        User GetUserInfo(VelroTorDevice device);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        IEnumerable<User> GetUsers(VelroTorDevice device);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        IEnumerable<DeviceUserInfo> GetDeviceUsers(VelroTorDevice device);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        IEnumerable<Share> GetShares(VelroTorDevice device);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        uint GetStoragePercentage(VelroTorDevice device);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        void CreateShare(VelroTorDevice device, String share);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        void CreateDirectory(VelroTorDevice device, String path);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        Boolean DirectoryExists(VelroTorDevice device, String path);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        void WD2goSubscribe(VelroTorDevice device, String email);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        Boolean WD2goSignIn(String email, String password);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        void WD2goSignOut();

        /// <summary>
        /// The null defaults of the admin credentials are C# defaults only. A generated WCF proxy
        /// does not carry them, so remote callers pass both values themselves.
        /// </summary>
        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        void AddSyncDevice(VelroTorDevice device, String adminUsername = null, String adminPassword = null);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        void RemoveSyncDevice(VelroTorDevice device);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        void UpdateDeviceSyncPairs(VelroTorDevice device);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        List<SyncPair> GetSyncPairs(VelroTorDevice device);

        /// <summary>
        /// Pause and Resume change the state that the get-only IsPaused property reports, and each
        /// is its own operation.
        /// </summary>
        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        void Pause();

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        void Resume();

        Boolean IsPaused
        {
            [FaultContract(typeof(VelroTorFault))]
            [OperationContract]
            get;
        }

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        String GetDownloadURL(VelroTorDevice device, String path, Boolean thumbnail);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        System.Version GetFirmwareVersion(VelroTorDevice device);

        /// <summary>
        /// Looked up by device key, not by VelroTorDevice, so it can be called without a connected
        /// device.
        /// </summary>
        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        System.Version GetMinimumFirmwareVersion(String deviceKey);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        String GetDeviceName(VelroTorDevice device);

        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        Boolean IsBlacklisted(String path);

        /// <summary>
        /// Unlike the device calls, these two take a URL, a path and credentials directly.
        /// GetAutoMigrate returns an int of the same kind that SetAutoMigrate takes as flags.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(VelroTorFault))]
        int GetAutoMigrate(String url, String path, String user, String password);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        void SetAutoMigrate(String url, String path, int flags, String user, String password);

        [FaultContract(typeof(VelroTorFault))]
        [OperationContract]
        UInt64 GetStorage(VelroTorDevice device);

    }

    /// <summary>
    /// The shared base of the three service contracts here, each of which adds its own callback
    /// contract. eventOperation names the event a client wants pushed or stopped.
    /// </summary>
    [ServiceContract]
    public interface ISubscriptionService
    {
        [OperationContract]
        void Subscribe(String eventOperation);

        [OperationContract]
        void Unsubscribe(String eventOperation);

        /// <summary>
        /// A call with no arguments or result, which a client can use to check that the channel
        /// still works. OnPing is a one-way call in the other direction.
        /// </summary>
        [OperationContract]
        void Ping();
    }

    /// <summary>
    /// Every callback is one-way and returns nothing, so the service sends each one without waiting
    /// for a reply from the client.
    /// </summary>
    [ServiceContract]
    public interface IVelroTorEvents
    {
        [OperationContract(IsOneWay = true)]
        void OnDevicesChanged();

        [OperationContract(IsOneWay = true)]
        void OnSyncPairsChanged();

        [OperationContract(IsOneWay = true)]
        void OnConflicts(uint count);

        [OperationContract(IsOneWay = true)]
        void OnPing();
    }
}
