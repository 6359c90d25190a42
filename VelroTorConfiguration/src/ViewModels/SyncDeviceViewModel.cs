namespace VelroTorConfiguration.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using MVVM;
    using VelroTorDataContracts.DeviceInfo;
    using VelroTorDataContracts.SyncInfo;
    using WDLocale;
    using DevicePlugin = ObsaVio.DevicePlugin;

    /// <summary>
    /// A device the wizard can set up for sync: the device plug-in's view model of it, and the
    /// VelroTorDevice that is filled in step by step and handed to the service.
    /// </summary>
    public abstract class SyncDeviceViewModel : ObservableObject
    {
        #region Constructor
        protected SyncDeviceViewModel(OnBoardModel model, DevicePlugin.IDeviceViewModel deviceviewmodel)
        {
            Model = model;
            DeviceViewModel = deviceviewmodel;
            Device = new VelroTorDevice { Type = new DeviceType(), SyncPairs = new List<SyncPair>() };
        }
        #endregion Constructor

        #region Properties
        public OnBoardModel Model { get; private set; }

        public DevicePlugin.IDeviceViewModel DeviceViewModel { get; private set; }

        /// <summary>
        /// The device as the service takes it.
        /// </summary>
        public VelroTorDevice Device { get; private set; }

        /// <summary>
        /// The device's model name, from the plug-in's name key.
        /// </summary>
        public virtual string Name
        {
            get { return LocaleMgr.Instance.LookupString(DeviceViewModel.DeviceName, "VelroTor"); }
        }

        public string FriendlyName
        {
            get { return DeviceModel.FriendlyName; }
        }

        public string SerialNumber
        {
            get { return DeviceModel.SerialNumber; }
        }

        public string DeviceUniqueID
        {
            get { return DeviceModel.DeviceUniqueID; }
        }

        public virtual DevicePlugin.IDeviceModel DeviceModel
        {
            get { return DeviceViewModel.DeviceModel; }
            set { DeviceViewModel.DeviceModel = value; }
        }

        public virtual ulong Capacity
        {
            get { return DeviceModel.Capacity; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Logs in to the device, reads its auto-migrate choices and shows the auto-migrate page.
        /// </summary>
        public abstract void GetAutoMigrate();

        /// <summary>
        /// Adds the device with its sync pairs to the service.
        /// </summary>
        public abstract void ConfigureForSync(bool documents, bool pictures, bool movies, bool music);

        /// <summary>
        /// False when the service already syncs this device (by serial number); the user is told.
        /// </summary>
        protected bool IsConfigurable()
        {
            bool result = true;
            using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
            {
                UserPreferences settings = endpoint.UserSettings;
                if (null != settings && null != settings.SyncDevices && settings.SyncDevices.Any(x => string.Equals(x.SerialNumber, SerialNumber)))
                {
                    result = false;
                    Log.ShowMessage(string.Format(LocaleMgr.Instance.LookupString("ALREADY_SYNCING_VAR_inf", "VelroTor"), FriendlyName), false);
                }
            }
            return result;
        }

        /// <summary>
        /// The device's local sync folder: "DALMEVIA Sync\&lt;device name&gt;" in the user's
        /// profile.
        /// </summary>
        protected string GetLocalFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DALMEVIA Sync", FriendlyName);
        }
        #endregion Methods
    }
}
