/*
 * Runs the onboarding steps that set up sync with a network storage device. A device reached by a
 * DNS host name counts as remote and uses WD2go token credentials; any other address counts as
 * local (LAN) and uses a device user login. GetAutoMigrate runs first: it checks the device can be
 * configured and meets the minimum firmware, builds the default sync pair's local path, fills in
 * credentials and the remote folder, and reads which auto-migrate folders are already enabled.
 * ConfigureForSync then reuses DefaultSyncPair, the Device credentials and AdminUser to add folder
 * pairs, register the device with the service and create shortcuts. Both log exceptions instead of
 * passing them out, and each service call takes its own endpoint and disposes it.
 */
using VelroTorConfiguration.VelroTorService;
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using MVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Windows;
using WDLocale;
using WDUtilities;
using DevicePlugin = ObsaVio.DevicePlugin;

namespace VelroTorConfiguration.ViewModels
{
    /// <summary>
    /// Holds state across the two onboarding calls: DefaultSyncPair, AdminUser and Users are filled
    /// during GetAutoMigrate and read again by ConfigureForSync, so one instance has to serve both
    /// calls in that order.
    /// </summary>
    public class NASSyncDeviceViewModel : SyncDeviceViewModel
    {
        /// <summary>
        /// Backing text for the share selection dialog, which binds to this view model;
        /// PromptForSyncFolder fills these four from localized format strings just before it shows
        /// the dialog.
        /// </summary>
        private string _deviceUserLoginHeader = string.Empty;
        private string _selectShareHeader = string.Empty;
        private string _publicShareInfo = string.Empty;
        private string _privateShareInfo = string.Empty;

        public NASSyncDeviceViewModel(OnBoardModel model, DevicePlugin.IDeviceViewModel deviceviewmodel) : base(model, deviceviewmodel) { }

        public override string Name
        {
            get
            {
                // Log lines, warnings and dialog headers all use this same display name.
                return FriendlyName;
            }
        }

        public override DevicePlugin.IDeviceModel DeviceModel
        {
            get
            {
                return DeviceViewModel.DeviceModel;
            }
            // The value must implement INASDeviceModel; if it does not, nasmodel is null and the
            // next dereference throws NullReferenceException.
            set
            {
                DeviceViewModel.DeviceModel = value;
                var nasmodel = value as DevicePlugin.INASDeviceModel;
                Device.Type.DeviceTypeID = nasmodel.ModelName;
                // The host name type decides remote or local: Dns copies the WD2go token pair, and
                // any other type copies the URL. Both branches set LocalDiscoverType to the
                // product id.
                switch (nasmodel.URL.HostNameType)
                {
                    case UriHostNameType.Dns:
                        NASDeviceModel.WD2goTokenID = nasmodel.WD2goTokenID;
                        NASDeviceModel.WD2goTokenAuthCode = nasmodel.WD2goTokenAuthCode;
                        Device.Type.LocalDiscoverType = DeviceModel.ProductID;
                        break;
                    default:
                        //IPv4
                        NASDeviceModel.URL = nasmodel.URL;
                        Device.Type.LocalDiscoverType = DeviceModel.ProductID;
                        break;
                }
            }
        }

        /// <summary>
        /// Typed view of DeviceModel that is recalculated on every read; it is null when the model
        /// is not a NAS model, and most members here then throw.
        /// </summary>
        DevicePlugin.INASDeviceModel NASDeviceModel
        {
            get
            {
                return DeviceModel as DevicePlugin.INASDeviceModel;
            }
        }

        /// <summary>
        /// The storage figure comes from the service, using Device with its Url pointed at the NAS
        /// address. Any failure in that call is swallowed, and the base value is used instead.
        /// </summary>
        public override ulong Capacity
        {
            get
            {
                try
                {
                    using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        //Storage must be sent directly to the service
                        Device.Url = new Uri(NASDeviceModel.URL.AbsoluteUri);
                        return endpoint.GetStorage(Device);
                    }

                }
                catch
                {
                }
                // Reached only when the service call throws, because the using block returns on
                // success.
                return base.Capacity;
            }
        }

        /// <summary>
        /// Returns false only when the firmware version is known and Device.IsCompatible stays
        /// false, or when any exception is caught. A device whose version cannot be read still
        /// returns true after a warning. The local flag is only passed on to WarnNotCompatible. The
        /// firmware version is fetched only if Device is not already compatible once MinVersion has
        /// been set.
        /// </summary>
        bool IsCompatible(bool local)
        {
            bool result = false;
            try
            {
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    //Most calls to the service assume that the Device object is already populated with the device's name.
                    //We have to create the initial Device object locally to get the device name to pass to the service.
                    IContextChannel channel = endpoint.InnerChannel;
                    // Five-minute timeout for the calls made on this channel.
                    channel.OperationTimeout = new TimeSpan(0, 5, 0);

                    Device.MinVersion = endpoint.GetMinimumFirmwareVersion(DeviceModel.ProductID);
                    if(!Device.IsCompatible)
                    {
                        Device.FWVersion = endpoint.GetFirmwareVersion(Device);
                        if (VelroTorDevice.NoVersion == Device.FWVersion)
                        {
                            Model.LogMessage(String.Concat("Could not get device firmware version for ", Device.Name), null);
                            Model.WarnNoFirmwareVersion();
                        }
                        else if (!Device.IsCompatible)
                        {
                            Model.LogMessage(string.Format("Firmware version = {0}, Minimum version required for {1} = {2}",
                                Convert.ToString(Device.FWVersion),
                                Device.Name,
                                Convert.ToString(Device.MinVersion)), null);
                            Model.WarnNotCompatible(local);
                            // Leaves before result is set to true, so the caller gets false.
                            return false;
                        }      
                    }
                }
                // Also reached when the version could not be read, because that branch only warns.
                result = true;
            }
            catch(System.ServiceModel.FaultException<VelroTorFault> ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            catch (Exception ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            return result;
        }

        /// <summary>
        /// Returns true at once when a WD2go token id is stored. Otherwise it lists the device
        /// users and stops at the first "webuser" with a non-empty email. An exception for one user
        /// is swallowed and the loop moves on; an exception from GetDeviceUsers itself passes out
        /// to the caller.
        /// </summary>
        protected bool HasWD2goAccount()
        {
            bool result = !string.IsNullOrEmpty(NASDeviceModel.WD2goTokenID);
            if (!result)
            {
                IEnumerable<DeviceUserInfo> users = null;
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    users = endpoint.GetDeviceUsers(Device);
                    if (users != null)
                    {
                        foreach (var user in users)
                        {
                            try
                            {
                                if (user.Type == "webuser" && !string.IsNullOrEmpty(user.Email))
                                {
                                    result = true;
                                    // Read-modify-write: the settings object is fetched, changed
                                    // and assigned back, so the endpoint receives the updated
                                    // WD2goAccessed flag.
                                    var settings = endpoint.UserSettings;
                                    settings.WD2goAccessed = true;
                                    endpoint.UserSettings = settings;
                                    break;
                                }
                            }
                            catch
                            {

                            }
                        }//rof
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Never returns null: false when the device reports no shares (after a warning), true once
        /// the remote path is set. The WD2go token pair is stored as Device.WD2goDeviceUser, and
        /// GetAutoMigrate later sends it to the service.
        /// </summary>
        bool? ConfigureForRemoteSync(SyncPair syncPair)
        {
            bool? result = false;
            Model.LogMessage(string.Format("Configuring {0} for sync (remote).", Name), null);
            Device.WD2goDeviceUser = new DeviceUser();
            Device.WD2goDeviceUser.User = NASDeviceModel.WD2goTokenID;
            Device.WD2goDeviceUser.Password = NASDeviceModel.WD2goTokenAuthCode;
            Device.Url = NASDeviceModel.URL;
            // First pass at the user, either the existing Device.User or the service's user info.
            // The call at 192 then fills in the name and share from the share list.
            Device.User = GetUser();
            var shares = GetShares();
            if (shares == null)
            {
                Model.WarnNoShares(Name);
                return result;
            }

            Device.User = GetUser(shares);
            syncPair.RemotePath = GetRemoteFolder();
            result = true;
            return result;
        }

        /// <summary>
        /// Clears Users, AdminUser and Device.User, then lists the device users again. An empty or
        /// null list throws a localized exception, which GetAutoMigrate catches and logs. The
        /// result is true when the login dialog is skipped, and otherwise it is what the dialog
        /// returned.
        /// </summary>
        bool? ConfigureForLocalSync(SyncPair syncPair)
        {
            bool? result = true;
            Users = null;
            Model.LogMessage(string.Format("Configuring {0} for sync (local).", Name), null);
            AdminUser = null;
            Device.User = null;
            Device.Url = NASDeviceModel.URL;
            using (var endpoint = VelroTorCommunicationEndpoint.GetInstance())
            {
                Users = endpoint.GetUsers(Device);
            }

            if (Users == null || Users.Length == 0)
            {
                throw new Exception(LocaleMgr.Instance.LookupString("ASSIST_NO_USERS_FOUND_hdr", "VelroTor"));
            }
            if (1 == Users.Length)//If there's only one user then they must be the admin user (e.g. just got the device out of the box).
            {
                Device.User = Users[0];
            }
            var viewmodel = new DeviceUserCredentialsViewModel(Model, NASDeviceModel.URL);
            viewmodel.Users = Users.OrderBy(x => x.UserName);
            // Users are sorted by name, so the dialog opens on the first admin in alphabetical
            // order, or on no user if there is no admin.
            viewmodel.User = viewmodel.Users.FirstOrDefault(x => x.IsAdmin);
            viewmodel.Name = Name;
            // The login dialog is skipped only when exactly one user exists and that user has no
            // password. Even then, Device.User is replaced at 236 by the user the dialog view
            // model chose.
            if (Device.User == null || Device.User.IsPassword)
            {
                // Dispatcher.Invoke runs the dialog synchronously on the UI thread, so result is
                // set before the check below.
                VelroTorBA.Dispatcher.Invoke(() =>
                {
                    DeviceUserLogin dlg = new DeviceUserLogin();
                    dlg.Owner = VelroTorBA.View;
                    dlg.DataContext = viewmodel;
                    // Setting DialogResult to true closes the modal dialog and makes ShowDialog
                    // return true.
                    viewmodel.CloseAction = () => { dlg.DialogResult = true; };
                    result = dlg.ShowDialog();
                });
            }
            if (result.Value)
            {
                Device.User = viewmodel.User;
                Device.DeviceUser = new DeviceUser();
                Device.DeviceUser.User = Device.User.UserName;
                // A missing password is stored as an empty string, not null.
                Device.DeviceUser.Password = (string.IsNullOrEmpty(viewmodel.Password) ? string.Empty : viewmodel.Password);
                if (Device.User.IsAdmin)
                {
                    // Set before GetRemoteFolder so that an admin login already fills AdminUser
                    // and no share prompt is needed there.
                    SetAdminUser(Device.User.UserName, Device.DeviceUser.Password);
                }
                syncPair.RemotePath = GetRemoteFolder();
            }

            return result;
        }

        /// <summary>
        /// Created at the start of GetAutoMigrate and read by ConfigureForSync and
        /// AddAutoMigrationPair; it is null before GetAutoMigrate has run.
        /// </summary>
        private SyncPair DefaultSyncPair { get; set; }

        public override void GetAutoMigrate()
        {
            AutoMigrateFlags flags = AutoMigrateFlags.AutoMigrateDocuments | AutoMigrateFlags.AutoMigratePictures | AutoMigrateFlags.AutoMigrateMovies | AutoMigrateFlags.AutoMigrateMusic;
            try
            {//Use a try finally to ensure that the final screen (Page Auto Migrate) is shown.
                DefaultSyncPair = new SyncPair();
                Model.ShowProgressDesc(LocaleMgr.Instance.LookupString("CONFIGURING_DEVICE_inf", "VelroTor"), false);//This may be over-kill for local (LAN) configuration since it should be much faster.
                // An early return here still runs the finally block, which hides the progress
                // text.
                if (!IsConfigurable())
                {
                    Model.LogMessage(string.Format("Already syncing to {0}.", Name), null);
                    return;
                }
                // Dns means remote. IsCompatible receives the opposite, because its flag means
                // local.
                bool isremote = NASDeviceModel.URL.HostNameType == UriHostNameType.Dns;
                Device.Url = NASDeviceModel.URL;
                if (!IsCompatible(!isremote))
                {
                    Model.LogMessage(string.Format("{0} does not meet minimum F/W requirements.", Name));
                    return;
                }
                string localfolder = GetLocalFolder();
                DefaultSyncPair.CanDelete = false; //The default sync pair cannot be deleted.
                // The display path keeps the drive-letter form, while LocalPath below may be
                // rewritten to the volume name.
                DefaultSyncPair.LocalDisplayPath = GetLocalFolder();
                string root = Path.GetPathRoot(localfolder);
                // Buffer of 261 characters for the Win32 volume name.
                StringBuilder volumeId = new StringBuilder(261);
                // When the call succeeds, the drive root (for example "C:\") is replaced by the
                // volume name the call returns, so LocalPath names the volume rather than the
                // letter. On failure the drive-letter path is kept.
                if (WinApi.GetVolumeNameForVolumeMountPoint(root, volumeId, volumeId.Capacity))
                {
                    localfolder = localfolder.Replace(root, volumeId.ToString());
                }
                DefaultSyncPair.LocalPath = localfolder;
                // The remote step returns only true or false; the local step may return the
                // dialog's result.
                bool? auth = true;
                if (isremote)
                {
                    auth = ConfigureForRemoteSync(DefaultSyncPair);
                }
                else //local
                {
                    auth = ConfigureForLocalSync(DefaultSyncPair);
                }//fi

                Model.LogMessage(string.Format("Remote path: {0}", DefaultSyncPair.RemotePath));
                // Reading Value on a null result throws InvalidOperationException, which the catch
                // below logs.
                if (auth.Value)
                {
                    Model.ShowProgressDesc(LocaleMgr.Instance.LookupString("CONFIGURING_DEVICE_inf", "VelroTor"), false);//This may be over-kill for local (LAN) configuration since device configuration should be much faster.

                    // The remote path never sets AdminUser, so an empty DeviceUser is created
                    // here; ConfigureForSync reads AdminUser.User and AdminUser.Password without a
                    // null check.
                    if (AdminUser == null) AdminUser = new DeviceUser();

                    using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        //Takes a long time on the sentinel.
                        IContextChannel channel = endpoint.InnerChannel;
                        channel.OperationTimeout = new TimeSpan(0, 5, 0);

                        // The remote path sends the WD2go token pair and the local path sends the
                        // device login. The integer reply is cast back to flags, which replace the
                        // starting value.
                        flags = (AutoMigrateFlags)endpoint.GetAutoMigrate(NASDeviceModel.URL.AbsoluteUri, DefaultSyncPair.RemotePath, isremote ? Device.WD2goDeviceUser.User : Device.DeviceUser.User, isremote ? Device.WD2goDeviceUser.Password : Device.DeviceUser.Password);
                    }

                    // Each flag bit becomes its own model setting, which the auto-migrate page
                    // uses as its initial choices.
                    Model.AutoMigrateDocuments = (flags & AutoMigrateFlags.AutoMigrateDocuments) != 0;
                    Model.AutoMigratePictures = (flags & AutoMigrateFlags.AutoMigratePictures) != 0;
                    Model.AutoMigrateMovies = (flags & AutoMigrateFlags.AutoMigrateMovies) != 0;
                    Model.AutoMigrateMusic = (flags & AutoMigrateFlags.AutoMigrateMusic) != 0;

                    Model.CurrentPage = OnBoardModel.PageType.Page_AutoMigrate;
                }
            }
            catch (FaultException<VelroTorFault> ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            catch (Exception ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            finally
            {
                // Runs on every exit, including the early returns and caught exceptions, so the
                // progress display is always cleared.
                Model.ShowProgressDesc(String.Empty, true);
            }
        }

        private void AddAutoMigrationPair(Environment.SpecialFolder folder, string name)
        {
            string foldername = LocaleMgr.Instance.LookupString(name, "VelroTor");
            // The remote path is a sibling of the default pair's last folder. For example,
            // "/Public/DALMEVIA Sync-bob/" splits into ["Public","DALMEVIA Sync-bob"], drops the
            // last token and yields "/Public/<localized name>/". An empty remote path gives
            // "/<localized name>/", and a null one throws.
            string[] tokens = DefaultSyncPair.RemotePath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder("/");
            foreach (var token in tokens.Take(tokens.Length - 1))
            {
                builder.AppendFormat("{0}/", token);
            }
            builder.AppendFormat("{0}/", foldername);
            string remotepath = builder.ToString();
            // The special folder path is taken without checking that it exists (DoNotVerify).
            string localpath = Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
            SyncPair pair = new SyncPair();
            // Unlike the default pair, these extra pairs may be deleted.
            pair.CanDelete = true;
            pair.LocalDisplayPath = localpath;
            string root = Path.GetPathRoot(localpath);
            StringBuilder volumeId = new StringBuilder(261);
            if (WinApi.GetVolumeNameForVolumeMountPoint(root, volumeId, volumeId.Capacity))
            {
                localpath = localpath.Replace(root, volumeId.ToString());
            }
            pair.LocalPath = localpath;
            pair.RemotePath = remotepath;
            // Device.SyncPairs must already exist; ConfigureForSync creates it before calling this
            // method.
            Device.SyncPairs.Add(pair);
        }

        public override void ConfigureForSync(bool documents, bool pictures, bool movies, bool music)
        {
            try
            {//Use a try finally to ensure that the final screen (Congrats) is shown.
                Model.ShowProgressDesc(LocaleMgr.Instance.LookupString("CONFIGURING_DEVICE_inf", "VelroTor"), false);//This may be over-kill for local (LAN) configuration since device configuration should be much faster.
                bool isremote = NASDeviceModel.URL.HostNameType == UriHostNameType.Dns;
                // The list is rebuilt on every call, so the default pair always comes first and
                // pairs from an earlier call are not repeated.
                Device.SyncPairs = new List<SyncPair>();
                Device.SyncPairs.Add(DefaultSyncPair);
                // Flags build up from the four choices; for example, documents and music give
                // AutoMigrateDocuments | AutoMigrateMusic, and the pairs are added in the fixed
                // order documents, pictures, movies, music.
                AutoMigrateFlags flags = AutoMigrateFlags.AutoMigrateNone;
                if (documents)
                {
                    flags |= AutoMigrateFlags.AutoMigrateDocuments;
                    AddAutoMigrationPair(Environment.SpecialFolder.Personal, "AUTOMIGRATE_DOCUMENTS_WIN_lbl");
                }
                if (pictures)
                {
                    flags |= AutoMigrateFlags.AutoMigratePictures;
                    AddAutoMigrationPair(Environment.SpecialFolder.MyPictures, "AUTOMIGRATE_PICTURES_WIN_lbl");
                }
                if (movies)
                {
                    flags |= AutoMigrateFlags.AutoMigrateMovies;
                    AddAutoMigrationPair(Environment.SpecialFolder.MyVideos, "AUTOMIGRATE_MOVIES_WIN_lbl");
                }
                if (music)
                {
                    flags |= AutoMigrateFlags.AutoMigrateMusic;
                    AddAutoMigrationPair(Environment.SpecialFolder.MyMusic, "AUTOMIGRATE_MUSIC_WIN_lbl");
                }
                // Identity fields are copied onto Device before registration, because
                // AddSyncDevice receives the whole Device object.
                Device.SerialNumber = SerialNumber;
                Device.ModelName = DeviceModel.DeviceName;
                Device.ModelNumber = DeviceModel.ModelNumber;
                Device.ID = DeviceUniqueID;
                Device.Name = Name;
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    //Takes a long time on the sentinel.
                    IContextChannel channel = endpoint.InnerChannel;
                    channel.OperationTimeout = new TimeSpan(0, 5, 0);
                    // Registers with the admin credentials saved earlier; on the remote path these
                    // come from the empty DeviceUser created in GetAutoMigrate.
                    endpoint.AddSyncDevice(Device, AdminUser.User, AdminUser.Password);
                    // Set only after AddSyncDevice has returned without throwing.
                    Model.NewDeviceConfigured = true;
                    Model.LogMessage(string.Format("Sync pair created for user {0} on {1} - Local = {2}, Remote = {3}", Device.User.UserName, Name, DefaultSyncPair.LocalDisplayPath, DefaultSyncPair.RemotePath));
                    try
                    {
                        // SetAutoMigrate is called only when at least one folder was chosen. A
                        // failure there is printed to the console and does not stop the remaining
                        // steps.
                        if(AutoMigrateFlags.AutoMigrateNone != flags)
                        {
                            endpoint.SetAutoMigrate(NASDeviceModel.URL.AbsoluteUri, DefaultSyncPair.RemotePath, (int)flags, isremote ? Device.WD2goDeviceUser.User : Device.DeviceUser.User, isremote ? Device.WD2goDeviceUser.Password : Device.DeviceUser.Password);
                        }
                    }
                    catch(Exception e)
                    {//Older devices may not support this call.
                        Console.WriteLine(e.Message);
                    }
                }

                // Shortcut creation is best effort: any exception is swallowed so the next page is
                // still chosen.
                try
                {
                    //Favorites
                    string favorites = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                    // The same default local folder is linked into both the Favorites folder and
                    // the profile's Links folder.
                    Model.CreateLink(DefaultSyncPair.LocalDisplayPath, favorites);

                    //Links
                    //On Windows 7 and higher it is C:\users\<user>\Links.
                    favorites = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Links");
                    Model.CreateLink(DefaultSyncPair.LocalDisplayPath, favorites);

                    //Auto migrated folders.  The local display path is the default local migration folder if VelroTor is the first service to be added.
                    if (documents)
                    {
                        string foldername = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        // Looks for a .lnk file inside the folder named after the folder itself,
                        // for example "C:\Users\me\Documents\Documents.lnk", and calls
                        // Shell.CreateShortcut only when that file is missing. The same pattern
                        // repeats for the other three folders.
                        string linkname = Path.Combine(foldername, Path.GetFileName(foldername.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) + ".lnk");
                        if (!File.Exists(linkname))
                        {
                            Shell.CreateShortcut(foldername, DefaultSyncPair.LocalDisplayPath, null, null, 0);
                        }
                    }
                    if (pictures)
                    {
                        string foldername = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                        string linkname = Path.Combine(foldername, Path.GetFileName(foldername.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) + ".lnk");
                        if (!File.Exists(linkname))
                        {
                            Shell.CreateShortcut(foldername, DefaultSyncPair.LocalDisplayPath, null, null, 0);
                        }
                    }
                    if (movies)
                    {
                        string foldername = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                        string linkname = Path.Combine(foldername, Path.GetFileName(foldername.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) + ".lnk");
                        if (!File.Exists(linkname))
                        {
                            Shell.CreateShortcut(foldername, DefaultSyncPair.LocalDisplayPath, null, null, 0);
                        }
                    }
                    if (music)
                    {
                        string foldername = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                        string linkname = Path.Combine(foldername, Path.GetFileName(foldername.TrimEnd(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })) + ".lnk");
                        if (!File.Exists(linkname))
                        {
                            Shell.CreateShortcut(foldername, DefaultSyncPair.LocalDisplayPath, null, null, 0);
                        }
                    }
                }
                catch
                {

                }

                // Remote devices finish on the congratulations page. Local devices go to the WD2go
                // page if an account is found, and otherwise to the nearly-done page. An exception
                // in HasWD2goAccount is caught below and leaves the page unchanged.
                switch (NASDeviceModel.URL.HostNameType)
                {
                    case (UriHostNameType.Dns):
                        Model.CurrentPage = OnBoardModel.PageType.Page_Congrats;
                        break;
                    default:
                        //IPv4
                        Model.CurrentPage = (HasWD2goAccount() ? OnBoardModel.PageType.Page_WD2go : OnBoardModel.PageType.Page_NearlyDone);
                        break;
                }

            }
            catch (FaultException<VelroTorFault> ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            catch (Exception ex)
            {
                string logLocation = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Model.LogError(ex.Message, logLocation, ex);
            }
            finally
            {
                Model.ShowProgressDesc(String.Empty, true);
            }
        }

        /// <summary>
        /// Credentials passed to AddSyncDevice. While it is null, GetRemoteFolder searches Users
        /// for a passwordless admin and, if none is found, prompts.
        /// </summary>
        DeviceUser AdminUser;

        /// <summary>
        /// Returns whatever the service gives, possibly null, which ConfigureForRemoteSync treats
        /// as no shares. Exceptions pass out to the caller.
        /// </summary>
        Share[] GetShares()
        {
            Share[] shares = null;
            using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
            {
                shares = endpoint.GetShares(Device);
            }
            return shares;
        }

        /// <summary>
        /// Filled by ConfigureForLocalSync and scanned by GetAdminUsers; it stays null on the
        /// remote path unless set elsewhere.
        /// </summary>
        User[] Users;
        
        User GetUser()
        {
            // An existing Device.User with a non-empty name is returned as it is. Otherwise
            // service user info is used, falling back to the current Device.User if that call
            // throws.
            User result = Device.User;
            string username = (Device.User == null ? string.Empty : Device.User.UserName);
            if(string.IsNullOrEmpty(username))
            {
                try
                {
                    using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        result = endpoint.GetUserInfo(Device);
                    }
                }
                catch
                {
                    result = Device.User;
                }
            }
            return result;
        }

        public User GetUser(IEnumerable<Share> shares)
        {
            // When Device.User is set, the same object is changed in place, so the name and share
            // filled in below also show up on Device.User.
            User user = Device.User;
            if(user == null)//We don't want to ask twice in GetRemoteFolder if we don't need to.
            {
                using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                {
                    user = endpoint.GetUserInfo(Device);
                }
            }

            if (user == null)
            {
                user = new User();
            }

            ShareAccess shareAccess = null;
            // shares must not be null. The loop takes the user name from the first share access
            // that has one, then stops at the share whose name matches the user name ignoring
            // case; for example, user "sam" with shares ["Public","SAM"] gets ShareName "SAM". It
            // also stops at once if ShareName is already set, and per-share exceptions are
            // skipped.
            foreach (var share in shares)
            {
                try
                {
                    shareAccess = share.ShareAccess;
                    if (string.IsNullOrEmpty(user.UserName) && shareAccess != null && !string.IsNullOrEmpty(shareAccess.UserName)) //We could have gotten the user information above from the API.  If not, we can get it from the Share information.
                    {
                        user.UserName = shareAccess.UserName;
                        user.UserID = shareAccess.UserId;
                    }
                    if (!string.IsNullOrEmpty(user.UserName))
                    {
                        if (string.IsNullOrEmpty(user.ShareName))
                        {
                            if (string.Equals(share.ShareName, user.UserName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                user.ShareName = share.ShareName;
                                break;
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch
                {
                }
            }

            return user;
        }

        private string GetUserShareName(IEnumerable<Share> shares, string username)
        {
            // Returns the first share whose name equals the user name ignoring case, or an empty
            // string when shares is null or nothing matches.
            string result = string.Empty;

            if (shares != null)
            {
                foreach (var share in shares)
                {
                    if (share.ShareName.Equals(username, StringComparison.InvariantCultureIgnoreCase))
                    {
                        result = share.ShareName;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Precedence runs as follows. An exact, case-sensitive "admin" uses "WDSync". Otherwise it
        /// tries a share named after the user, then an admin's own name, then "Public/DALMEVIA
        /// Sync-&lt;user&gt;/" if that exists on the device, and finally the user name. Device.User
        /// must be set, and the share name found is cached on Device.User.ShareName. The result has
        /// no leading slash; GetRemoteFolder adds it.
        /// </summary>
        private string GetSyncShare()
        {
            string result = "Public";

            if ("admin" == Device.User.UserName)
            {
                result = "WDSync";
            }
            else // not admin
            {
                if (string.IsNullOrEmpty(Device.User.ShareName))
                {
                    var shares = GetShares();
                    // The lookup result is cached on Device.User even when it is empty, and the
                    // following checks then try the fallbacks.
                    Device.User.ShareName = GetUserShareName(shares, Device.User.UserName);
                }
                if (string.IsNullOrEmpty(Device.User.ShareName) && Device.User.IsAdmin)
                {
                    Device.User.ShareName = Device.User.UserName;
                }
                if (string.IsNullOrEmpty(Device.User.ShareName))
                {
                    bool exists = false;
                    using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
                    {
                        //This should be enough to validate that we are using the default public sync folder.
                        result = "Public/DALMEVIA Sync-" + Device.User.UserName + "/";
                        exists = endpoint.DirectoryExists(Device, result);
                    }
                    if(exists)
                    {
                        Device.User.ShareName = result;
                    }
                }
                if (string.IsNullOrEmpty(Device.User.ShareName))
                {
                    result = Device.User.UserName;
                }
                else
                {
                    result = Device.User.ShareName;
                }
            }
            return result;
        }

        private void SetAdminUser(string user, string password = null)
        {
            // AdminUser is created on demand, and both fields are overwritten on every call. Only
            // the user name is logged.
            if (AdminUser == null) AdminUser = new DeviceUser();
            AdminUser.User = user;
            AdminUser.Password = password;
            Model.LogMessage("Set admin user = " + AdminUser.User);
        }

        /// <summary>
        /// Scans Users only while no admin is known. It collects admins up to and including the
        /// first admin without a password, who becomes AdminUser with a null password. For example,
        /// [a(admin, password), b(admin, none), c(admin)] returns [a, b] and sets AdminUser to b.
        /// It returns an empty list when AdminUser is already set or Users is null.
        /// </summary>
        private List<User> GetAdminUsers()
        {
            List<User> admins = new List<User>();
            if (AdminUser == null && Users != null)
            {
                foreach (var user in Users)
                {
                    try
                    {
                        if (user.IsAdmin)
                        {
                            admins.Add(user);
                            if(!user.IsPassword)
                            {
                                SetAdminUser(user.UserName, null);
                                break;
                            }
                        }
                    }
                    catch
                    {

                    }
                }//rof
            }

            return admins;
        }

        public string DeviceUserLoginHeader
        {
            get
            {
                return _deviceUserLoginHeader;
            }
            set
            {
                _deviceUserLoginHeader = value;
                // Raises a change notification so the bound dialog text updates; the other three
                // header properties do the same.
                NotifyPropertyChanged(() => DeviceUserLoginHeader);
            }
        }
        public string SelectShareHeader
        {
            get
            {
                return _selectShareHeader;
            }
            set
            {
                _selectShareHeader = value;
                NotifyPropertyChanged(() => SelectShareHeader);
            }
        }

        public string PublicShareInfo
        {
            get
            {
                return _publicShareInfo;
            }
            set
            {
                _publicShareInfo = value;
                NotifyPropertyChanged(() => PublicShareInfo);
            }
        }
        public string PrivateShareInfo
        {
            get
            {
                return _privateShareInfo;
            }
            set
            {
                _privateShareInfo = value;
                NotifyPropertyChanged(() => PrivateShareInfo);
            }
        }
        /// <summary>
        /// Its setter raises no notification, so PromptForSyncFolder raises one by hand after
        /// setting it.
        /// </summary>
        public bool MakePublicShare { get; set; }
        private string PromptForSyncFolder(string folder, List<User> adminUsers)
        {
            // Starts from the folder passed in. The private choice keeps that folder and only
            // stores the admin credentials entered in the dialog.
            string selectedFolder = folder;
            bool canceled = false;
            VelroTorBA.Dispatcher.Invoke(() =>
            {
                NonAdminUserShareSelection dlg = new NonAdminUserShareSelection(adminUsers);
                dlg.Owner = VelroTorBA.View;
                // The dialog binds to this view model for its headers and the public/private
                // choice.
                dlg.DataContext = this;
                string header = LocaleMgr.Instance.LookupString("SELECT_SHARE_hdr", "VelroTor");
                SelectShareHeader = string.Format(header, FriendlyName);
                header = LocaleMgr.Instance.LookupString("MAKE_VELROTOR_PUBLIC_lbl", "VelroTor");
                PublicShareInfo = string.Format(header, FriendlyName);
                header = LocaleMgr.Instance.LookupString("MAKE_VELROTOR_PRIVATE_lbl", "VelroTor");
                PrivateShareInfo = string.Format(header, FriendlyName);
                // Public is the default choice each time the dialog is shown.
                MakePublicShare = true;
                NotifyPropertyChanged(() => MakePublicShare);
                var result = dlg.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    if (MakePublicShare)
                    {
                        // Public gives the per-user folder under /Public with leading and trailing
                        // slashes.
                        selectedFolder = "/Public/DALMEVIA Sync-" + Device.User.UserName + "/";
                        Model.LogMessage("User selects public share = " + selectedFolder);
                    }
                    else
                    {
                        SetAdminUser(dlg.AdminUsername, dlg.AdminPassword);
                        Model.LogMessage("User selects private share = " + selectedFolder);
                    }
                }
                else
                {
                    // Closing the dialog without confirming counts as cancel.
                    canceled = true;
                }
            });

            if (canceled)
            {
                // Thrown after the dispatcher call returns, so the exception reaches
                // GetRemoteFolder's caller, where GetAutoMigrate catches and logs it.
                throw new OperationCanceledException();
            }

            return selectedFolder;
        }

        public string GetRemoteFolder()
        {
            // Use most-recent share
            string folder = "/" + GetSyncShare();
            // Normalizes to a leading and trailing slash; for example, "WDSync" becomes
            // "/WDSync/", and "Public/DALMEVIA Sync-sam/" is already correct after the leading
            // slash is added.
            if (!folder.EndsWith("/"))
            {
                folder += "/";
            }

            // A per-user public folder is used as it is. Any other share gets a "DALMEVIA Sync/"
            // subfolder, so user "bob" with share "bob" gives "/bob/DALMEVIA Sync/".
            string oldFolder = folder.StartsWith("/Public/DALMEVIA Sync-") ? folder : folder + "DALMEVIA Sync/";


            // The existence check is made on the share folder itself, not on oldFolder.
            bool exists = false;
            using (VelroTorCommunicationEndpoint endpoint = VelroTorCommunicationEndpoint.GetInstance())
            {
                exists = endpoint.DirectoryExists(Device, folder);
            }
            // When the share folder is missing, a remote device falls back to the per-user public
            // folder. A local device first looks for a passwordless admin, and prompts only if
            // none is found. When the folder exists, oldFolder is returned unchanged.
            if (!exists)
            {
                Model.LogMessage(folder + " does not exist on " + FriendlyName);
                if (Device.Url.HostNameType == UriHostNameType.Dns)
                {
                    oldFolder = "/Public/DALMEVIA Sync-" + Device.User.UserName + "/";
                    Model.LogMessage(FriendlyName + " is remote.  Set remote folder = " + oldFolder);
                }
                else
                {
                    // May set AdminUser as a side effect, which is what lets the check below skip
                    // the prompt.
                    var admins = GetAdminUsers();
                    if (AdminUser == null)
                    {
                        //Prompt the user to select the user and share where the VelroTor data is to be stored.
                        Model.LogMessage("Prompt to select user and share for " + FriendlyName);
                        oldFolder = PromptForSyncFolder(oldFolder, admins);
                    }
                }
            }

            return oldFolder;
        }

    }
}
