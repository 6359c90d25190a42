/*
 * Adds a sync pair from a context-menu request. It reads the user settings through one endpoint
 * instance and looks up the device. It then checks the local folder and asks the user to pick a
 * remote folder. The device's updated pairs go back through a second endpoint instance. It returns
 * without changes if the local folder is empty, invalid or blacklisted, or if no remote folder is
 * picked.
 */
using VelroTorDataContracts;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Windows;
using System.Windows.Controls;
using System.Security.AccessControl;
using WDUtilities;
using VelroTorConfiguration;

namespace VelroTorSettings
{
    public static class ContextMenuHelper
    {
        public static void ContextMenuAddSyncPair(string serialNumber, string localFolder)
        {
            if (string.IsNullOrEmpty(localFolder))
            {
                return;
            }

            UserPreferences userPreferences = null;
            using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
            {
                userPreferences = endpoint.UserSettings;
            }
            // First throws InvalidOperationException when no device's serial number matches,
            // compared ignoring case.
            VelroTorDevice device = userPreferences.SyncDevices.First(x => x.SerialNumber.Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase));
            NasFolderModel model = new NasFolderModel(device);
            if (!PreferencesModel.IsFolderValid(null, localFolder, null, true, true, true) || model.IsBlacklisted(localFolder, true))
            {
                return;
            }
            string folder = model.ShowRemoteFolderBrowser();
            if (!string.IsNullOrEmpty(folder))
            {
                VelroTorDataContracts.SyncInfo.SyncPair syncPair = new VelroTorDataContracts.SyncInfo.SyncPair();
                // Both paths get a trailing separator. LocalPath stores the volume-name form from
                // GetVolumeName, while LocalDisplayPath keeps the path as given.
                localFolder = StringUtils.AddDirectorySeparatorChar(localFolder);
                syncPair.LocalDisplayPath = localFolder;
                syncPair.LocalPath = WinApi.GetVolumeName(localFolder);
                folder = StringUtils.AddDirectorySeparatorChar(folder);
                syncPair.RemotePath = folder;
                syncPair.CanDelete = true;
                // The pair is added to the in-memory device before the whole device is sent to the
                // endpoint.
                device.SyncPairs.Add(syncPair);
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    endpoint.UpdateDeviceSyncPairs(device);
                }
                PreferencesModel.AddChangedDevice(device);
            }
        }

        /// <summary>
        /// Only forwards the device to the PreferencesModel constructor.
        /// </summary>
        internal class NasFolderModel : PreferencesModel
        {
            public NasFolderModel(VelroTorDevice device) : base(device) { }
        }
    }
}
