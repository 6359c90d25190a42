/*
 * Exposes a WCF service, one instance per client session, for managing network storage devices
 * used for syncing: WD2go account sign-in, device users, shares, storage use, folder listings,
 * file version history, and adding or removing sync devices. Most device calls open an Orion
 * connection through SyncController.OrionLogin, make a few requests, dispose it, and pass any
 * exception to Common.HandleException while returning a default value. Folder and version listings
 * instead log in to a transport session keyed by a MyCloud path built from the device serial
 * number. Shared sync state lives in SyncController and the user configuration. Device and
 * sync-pair changes run on background tasks, followed by an event to subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using VelroTor.SyncOps;
using VelroTor.SyncInfo.Configuration;
using Microsoft.Win32;
using System.Security.Cryptography;
using WDTransport.Factories;
using WDTransport.Helpers;
using WDTransport.Functions;
using WDOrionAPI;
using WDOrionAPI.Concrete;
using WDOrionAPI.Serializable;
using WDUtilities;
using System.ServiceModel.Description;
using VelroTorDataContracts.DeviceInfo;
using VelroTor.SyncOps.Sync;
using System.Reflection;
using WDManifest;
using VelroTorDataContracts.SyncInfo;
using User = VelroTorDataContracts.DeviceInfo.User;
using Share = VelroTorDataContracts.DeviceInfo.Share;
using ShareAccess = VelroTorDataContracts.DeviceInfo.ShareAccess;
using DeviceUserInfo = VelroTorDataContracts.DeviceInfo.DeviceUserInfo;
using IItem = WDTransport.Functions.IItem;

namespace VelroTor.SyncService
{
    /// <summary>
    /// The known-type attributes let these contract types be serialized where a base or interface
    /// type is declared. With PerSession, WCF keeps one instance per client session, so instance
    /// fields such as _locale belong to one client. Reentrant concurrency lets a call re-enter the
    /// instance while it makes outgoing calls.
    /// </summary>
    [ServiceKnownType(typeof(Device))]
    [ServiceKnownType(typeof(VelroTorDevice))]
    [ServiceKnownType(typeof(User))]
    [ServiceKnownType(typeof(Share))]
    [ServiceBehavior(
    ConcurrencyMode = ConcurrencyMode.Reentrant,
    InstanceContextMode = InstanceContextMode.PerSession)]
    public class VelroTorService : SubscriptionManager<IVelroTorEvents>, IVelroTor, ISubscriptionService
    {
        /// <summary>
        /// Holds the locale set by this session's client; it stays null until the Locale setter
        /// runs, and only the getter reads it.
        /// </summary>
        private string _locale = null;

        /// <summary>
        /// Runs once per process, before the service type is first used, so device change
        /// monitoring is started before any session handles a call.
        /// </summary>
        static VelroTorService()
        {
            DeviceChangeMonitor.Init();
        }

        /// <summary>
        /// Stored per instance, so each session sees only the value it set itself.
        /// </summary>
        public string Locale
        {
            [STAOperationBehavior]
            get { return this._locale; }
            [STAOperationBehavior]
            set { this._locale = value; }
        }

        /// <summary>
        /// Yields the local path of the assembly that contains VelroTorService. The empty string at
        /// the end is reached only when HandleException returns normally.
        /// </summary>
        public string IconLocation
        {
            [STAOperationBehavior]
            get 
            {
                try
                {
                    Assembly assm = Assembly.GetAssembly(typeof(VelroTorService));
                    // CodeBase is a URI; its local path is the plain local path. A failure is
                    // reported as a fault by HandleException.
                    return new Uri(assm.CodeBase).LocalPath;
                }
                catch (Exception ex)
                {
                    // The label joins the runtime type name with the current method's signature,
                    // for example "VelroTorService: System.String get_IconLocation()", so the
                    // handler can report where the error came from.
                    string source = GetType().Name + ": " + MethodBase.GetCurrentMethod();
                    Common.HandleException(source, ex, null);
                }
                return string.Empty; 
            }
        }

        /// <summary>
        /// Reads and writes go straight to the static SyncController.UserSettings, so the value is
        /// shared by every session, unlike Locale.
        /// </summary>
        public VelroTorDataContracts.SyncInfo.UserPreferences UserSettings
        {
            [STAOperationBehavior]
            get { return SyncController.UserSettings; }
            [STAOperationBehavior]
            set { SyncController.UserSettings = value; }
        }

        /// <summary>
        /// Read-only here; clients cannot set the global settings through this service.
        /// </summary>
        public VelroTorDataContracts.SyncInfo.GlobalPreferences GlobalSettings
        {
            [STAOperationBehavior]
            get { return SyncController.GlobalSettings; }
        }

        #region WD2go

        /// <summary>
        /// Every logged-in connection in this class comes through here. The admin arguments are
        /// forwarded unchanged and default to a non-admin login. The caller owns the returned
        /// object and disposes it with using.
        /// </summary>
        private Orion OrionLogin(VelroTorDevice device, string adminUsername = null, string adminPassword = null, bool adminLogin = false)
        {
            return SyncController.OrionLogin(device, adminUsername, adminPassword, adminLogin);
        }

        /// <summary>
        /// Registers an email for the device with WD2go. With no user on the device, it builds an
        /// instance from the device type and URL without logging in and passes empty user and
        /// password. Otherwise it logs in and passes the user ID, falling back to the user name,
        /// then to empty. HttpStatusCode.Forbidden is handed to the handler along with any
        /// exception.
        /// </summary>
        [STAOperationBehavior]
        public void WD2goSubscribe(VelroTorDevice device, string email)
        {
            try
            {
                if (null == device.User)
                {
                    // The two null arguments are passed where the logged-in path would supply
                    // credentials; the timeout comes from SyncController.
                    using (Orion orion = Orion.CreateInstanceById(device.Type.LocalDiscoverType, device.Url, null, null, SyncController.OrionTimeout))
                    {
                        orion.CreateWD2goDeviceUser(email, string.Empty, string.Empty);
                    }
                }
                else
                {
                    using (var orion = OrionLogin(device))
                    {
                        // This branch is reached only when device.User was non-null, so this check
                        // passes unless the login itself changed device.User.
                        if (null != device.User)
                        {
                            // Example: UserID "" and UserName "admin" gives "admin"; with both
                            // empty the user argument is an empty string.
                            var user = string.IsNullOrEmpty(device.User.UserID) ? (string.IsNullOrEmpty(device.User.UserName) ? string.Empty : device.User.UserName) : device.User.UserID;
                            orion.CreateWD2goDeviceUser(email, user, string.Empty);
                        }
                    }
                }
                // The email is saved with an empty password only after the device call returns, so
                // a failed call leaves the stored account info unchanged.
                VelroTorUserConfiguration.WD2GoInfo(email, string.Empty);
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, new HttpStatusCode[] { HttpStatusCode.Forbidden });
            }
        }

        /// <summary>
        /// Authenticates against the central server at the configured WD2go URL and brand.
        /// Credentials are stored and signedIn set only after AuthenticateWD2goAccount returns, so
        /// any failure leaves the result false.
        /// </summary>
        [STAOperationBehavior]
        public bool WD2goSignIn(string email, string password)
        {
            bool signedIn = false;
            try
            {
                using (var orion = new OrionCentralServer(UserSettings.WD2goUrl, UserSettings.WD2goBrand))
                {
                    orion.AuthenticateWD2goAccount(email, password);
                    VelroTorUserConfiguration.WD2GoInfo(email, password);
                    signedIn = true;
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return signedIn;
        }

        /// <summary>
        /// Clears the stored account info by writing null email and password; no server call is
        /// made.
        /// </summary>
        [STAOperationBehavior]
        public void WD2goSignOut()
        {
            try
            {
                VelroTorUserConfiguration.WD2GoInfo(null, null);
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Copies the Orion user fields into the contract type one to one; src must be non-null.
        /// </summary>
        protected User CreateUser(WDOrionAPI.Serializable.User src)
        {
            return new User
            {
                UserID = src.UserId,
                UserName = src.UserName,
                FullName = src.FullName,
                IsPassword = src.IsPassword,
                IsAdmin = src.IsAdmin,
            };
        }

        /// <summary>
        /// Field-by-field copy into the contract type sent to clients; no value is transformed.
        /// </summary>
        protected DeviceUserInfo CreateDeviceUserInfo(WDOrionAPI.Serializable.DeviceUserInfo src)
        {
            return new DeviceUserInfo
                {
                    Active = src.Active,
                    Application = src.Application,
                    DAC = src.DAC,
                    DACExpiration = src.DACExpiration,
                    DeviceRegDate = src.DeviceRegDate,
                    DeviceUserAuthCode = src.DeviceUserAuthCode,
                    DeviceUserId = src.DeviceUserId,
                    Email = src.Email,
                    EnableWanAccess = src.EnableWanAccess,
                    Name = src.Name,
                    Type = src.Type,
                    TypeName = src.TypeName,
                    UserId = src.UserId,
                    UserName = src.UserName,
                };
        }

        /// <summary>
        /// Copies only the single ShareAccess of the source. When it is null, the result is an
        /// empty ShareAccess rather than null, so clients always get an object. The ShareAccesses
        /// list that GetShares filters on is not copied.
        /// </summary>
        protected ShareAccess CreateShareAccess(WDOrionAPI.Serializable.Share src)
        {
            ShareAccess shareAccess = new ShareAccess();
            if (null != src.ShareAccess)
            {
                shareAccess.Access = src.ShareAccess.Access;
                shareAccess.UserId = src.ShareAccess.UserId;
                shareAccess.UserName = src.ShareAccess.UserName;
            }

            return shareAccess;
        }

        /// <summary>
        /// Builds the client contract for a share; the nested access entry comes from
        /// CreateShareAccess, so it is never null.
        /// </summary>
        protected Share CreateShare(WDOrionAPI.Serializable.Share src)
        {
            return new Share
            {
                ShareName = src.ShareName,
                Description = src.Description,
                Size = src.Size,
                RemoteAccess = src.RemoteAccess,
                PublicAccess = src.PublicAccess,
                MediaServing = src.MediaServing,
                USBHandle = src.USBHandle,
                ShareAccess = CreateShareAccess(src)
            };
        }

        #endregion

        /// <summary>
        /// Reads the device user info for the logged-in connection, then looks up full details by
        /// UserId, or by UserName when UserId is empty. Returns null when any step fails and
        /// HandleException returns.
        /// </summary>
        [STAOperationBehavior]
        public User GetUserInfo(VelroTorDevice device)
        {
            User user = null;
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    WDOrionAPI.Serializable.DeviceUserInfo userInfo = orion.GetDeviceUserInfo();
                    // Example: UserId "" with UserName "admin" queries GetUserInfo("admin").
                    var userid = string.IsNullOrEmpty(userInfo.UserId) ? userInfo.UserName : userInfo.UserId;
                    WDOrionAPI.Serializable.User userDetails = orion.GetUserInfo(userid);

                    // UserID falls back to the key used for the lookup and UserName to the name
                    // from the device user info, so both are filled whenever either source had
                    // them.
                    user = new User()
                    {
                        UserID = string.IsNullOrEmpty(userDetails.UserId) ? userid : userDetails.UserId,
                        UserName = string.IsNullOrEmpty(userDetails.UserName) ? userInfo.UserName : userDetails.UserName,
                        FullName = userDetails.FullName,
                        IsAdmin = userDetails.IsAdmin,
                        IsPassword = userDetails.IsPassword,
                    };
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return user;
        }

        /// <summary>
        /// Lists all users without logging in: the instance is built from the device type and URL
        /// with null for the two middle arguments. Each Orion user is converted with CreateUser. On
        /// failure the result stays null, not an empty list.
        /// </summary>
        [STAOperationBehavior]
        public IEnumerable<User> GetUsers(VelroTorDevice device)
        {
            User[] users = null;
            try
            {
                // Only device.Type and device.Url are read here, so a device without stored
                // credentials still works with this call.
                using (Orion orion = Orion.CreateInstanceById(device.Type.LocalDiscoverType, device.Url, null, null, SyncController.OrionTimeout))
                {
                    Users orionUsers = orion.GetUsers();
                    users = orionUsers.Select(x => CreateUser(x)).ToArray();
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return users;
        }

        /// <summary>
        /// Lists device users for the device's user name over a logged-in connection. device.User
        /// must be non-null, since its UserName is read before the connection opens. The result is
        /// null when any step fails.
        /// </summary>
        [STAOperationBehavior]
        public IEnumerable<DeviceUserInfo> GetDeviceUsers(VelroTorDevice device)
        {
            DeviceUserInfo[] users = null;
            try
            {
                // A null UserName becomes an empty string before the query.
                string username = string.IsNullOrEmpty(device.User.UserName) ? string.Empty : device.User.UserName;

                using (Orion orion = OrionLogin(device))
                {
                    WDOrionAPI.Serializable.DeviceUserInfo[] duis = orion.GetDeviceUserInfoList(username);
                    users = duis.Select(x => CreateDeviceUserInfo(x)).ToArray();
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return users;
        }
        /// <summary>
        /// Returns the percentage of capacity in use, or 0 when the request fails or Size is zero.
        /// </summary>
        [STAOperationBehavior]
        public uint GetStoragePercentage(VelroTorDevice device)
        {
            uint storageUsed = 0;
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    StorageUsage storageUsage = orion.GetStorageUsage();
                    // Usage and Size are divided as decimals, so the ratio keeps its fraction (a
                    // Size of 0 throws DivideByZeroException) and the cast to uint truncates the
                    // percentage. For example, 250 used of 1000 gives 25. Usage above Size would
                    // give a result over 100.
                    storageUsed = (uint)(100m * storageUsage.Usage / storageUsage.Size);
                }
            }
            catch (DivideByZeroException)
            {
                /* User is not authorized to access storage usage information */
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return storageUsed;
        }

        /// <summary>
        /// Returns 0 when the request fails. No division happens here, so the DivideByZeroException
        /// handler matters only if GetStorageUsage itself throws one.
        /// </summary>
        [STAOperationBehavior]
        public ulong GetStorage(VelroTorDevice device)
        {
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    StorageUsage storageUsage = orion.GetStorageUsage();
                    // Only the total capacity is returned. Failures other than a
                    // DivideByZeroException are reported as a fault.
                    return storageUsage.Size;
                }
            }
            catch (DivideByZeroException)
            {
                /* User is not authorized to access storage usage information */
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return 0;
        }

        /// <summary>
        /// Builds the folder location that transport sessions use: a MyCloud prefix with the serial
        /// number, followed by the parent folder of the remote path. Example on Windows: serial ABC
        /// and remote path /Share/a/file.txt give directory \Share\a, trimmed to Share\a, so the
        /// result is MyCloud:ABC\Share\a.
        /// </summary>
        protected string GetLocation(VelroTorDevice device, string path, DirType type)
        {
            string devicePath = string.Format(@"MyCloud:{0}\", device.SerialNumber);
            string relativePath = GetRemotePath(device, path, type);
            string dirname = Path.GetDirectoryName(relativePath);
            // Only one leading separator is dropped, so the backslash that ends the prefix is not
            // doubled.
            if (dirname.StartsWith(Path.DirectorySeparatorChar.ToString()) || dirname.StartsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                dirname = dirname.Substring(1);
            }
            return devicePath + dirname;
        }

        /// <summary>
        /// Maps a path to a remote path for the listing type. Main paths are returned unchanged.
        /// For Changed and Deleted, the first folder of the matching sync pair's RemotePath is kept
        /// as subpath and cut from the path, then the history folder is placed between them.
        /// Finally, backslashes become forward slashes and doubled slashes are collapsed.
        /// </summary>
        protected string GetRemotePath(VelroTorDevice device, string path, DirType type)
        {
            if (type == DirType.Main)  // relative path 
            {
                return path;
            }

            string remotePath = path;
            try
            {
                string subpath = string.Empty;
                foreach (SyncPair pair in device.SyncPairs)
                {
                    try
                    {
                        // The first sync pair whose RemotePath is a prefix of path wins. The loop
                        // stops there even when the remote path has no slash after the share name,
                        // in which case subpath stays empty.
                        if (path.StartsWith(pair.RemotePath))
                        {
                            string remote = pair.RemotePath.TrimStart('/');
                            // The index is found in the remote path with its leading slashes
                            // trimmed and then applied to path to drop the share part.
                            int index = remote.IndexOf('/');
                            if (-1 < index)
                            {
                                subpath = remote.Substring(0, index + 1);
                                remotePath = remotePath.Substring(index + 1);
                            }
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                    }
                }

                GetSyncDevice(device);
                switch (type)
                {
                    case DirType.Changed:
                        string changed = @".WDSyncHistory\Changed\";
                        // Example: RemotePath /Share/Docs and path /Share/Docs/a.txt give index 5,
                        // subpath Share/ and remotePath /Docs/a.txt. The string here is
                        // Share/.WDSyncHistory\Changed\/Docs/a.txt, which the replacements below
                        // turn into Share/.WDSyncHistory/Changed/Docs/a.txt.
                        remotePath = subpath + changed + remotePath;
                        break;
                    case DirType.Deleted:
                        string deleted = @".WDSyncHistory\Deleted\";
                        remotePath = subpath + deleted + remotePath;
                        break;
                    // Any other type leaves the path as it is, apart from the separator changes
                    // below.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the path built so far is still normalized and returned.
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }

            // This also converts the backslashes in the history folder names. A single Replace
            // pass turns "//" into "/" but leaves "///" as "//".
            remotePath = remotePath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            remotePath = remotePath.Replace("//", "/");
            return remotePath;
        }

        /// <summary>
        /// Only directory names are taken from the listing; a null Directories collection gives an
        /// empty array.
        /// </summary>
        [STAOperationBehavior]
        public IEnumerable<string> GetDirectories(VelroTorDevice device, string path)
        {
            List<string> directories = new List<string>();

            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    var dirs = orion.GetDirListing(path, false, null);
                    // Files in the listing are ignored.
                    if (null != dirs.Directories)
                    {
                        directories.AddRange(dirs.Directories.Select(x => x.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            // The names are copied to an array; a failed call is reported as a fault.
            return directories.ToArray();
        }

        /// <summary>
        /// Lists the files and subfolders at the location for path and type through a logged-in
        /// MyCloud transport session. Files and folders are gathered in two separate passes. An
        /// item that fails to convert, or a pass that fails while enumerating, is skipped without
        /// logging, so a partial listing can come back.
        /// </summary>
        [STAOperationBehavior]
        public VelroTorDirListing GetDirListing(VelroTorDevice device, string path, DirType type = DirType.Main)
        {
            // Both lists are created up front, so callers receive empty lists rather than null
            // when listing the folder fails; a failed session or login is reported as a fault.
            VelroTorDirListing dirListing = new VelroTorDirListing();
            dirListing.Directories = new List<VelroTorDirectory>();
            dirListing.Files = new List<VelroTorFile>();

            try
            {
                // Example: serial ABC gives the session key MyCloud:ABC\, paired with the user
                // configuration path.
                string devicePath = string.Format(@"MyCloud:{0}\", device.SerialNumber);
                using (ISession session = SessionFactory.GetSession(devicePath, VelroTorUserConfiguration.ConfigPath))
                {
                    ((ISessionMyCloud)session).Login();
                    // GetLocation gives the parent folder of path, so the listing is of the folder
                    // that contains path, moved into a history folder for Changed and Deleted.
                    string location = GetLocation(device, path, type);
                    IFolder folder = session.Folder.Folder(location);
                    try
                    {
                        // Items are requested as files with pattern *, and OfType drops any entry
                        // that is not an IFile.
                        foreach (IFile file in folder.Items(FilterBy.File, "*").OfType<IFile>())
                        {
                            try
                            {
                                var version = CreateVersionFile(file);
                                dirListing.Files.Add(version);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Same as the file pass, but for folders; a failure here does not discard
                        // files already collected.
                        foreach (IFolder subfolder in folder.Items(FilterBy.Folder, "*").OfType<IFolder>())
                        {
                            try
                            {
                                var version = CreateVersionFolder(subfolder);
                                dirListing.Directories.Add(version);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                } // session disposed
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }

            return dirListing;
        }

        /// <summary>
        /// Returns the stored versions of a file from the history folder chosen by type, which
        /// defaults to Changed. A file that fails to convert is skipped; a failure to open the
        /// session or folder leaves the list empty.
        /// </summary>
        [STAOperationBehavior]
        public IEnumerable<VelroTorFile> GetVersions(VelroTorDevice device, string path, DirType type = DirType.Changed)
        {
            List<VelroTorFile> versions = new List<VelroTorFile>();

            try
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                string extension = Path.GetExtension(path);
                // Example: path docs/report.txt gives "report" + SyncController.VersionPattern +
                // ".txt", so version names keep the original extension.
                string versionName = filename + SyncController.VersionPattern + extension;

                string devicePath = string.Format(@"MyCloud:{0}\", device.SerialNumber);
                using (ISession session = SessionFactory.GetSession(devicePath, VelroTorUserConfiguration.ConfigPath))
                {
                    ((ISessionMyCloud)session).Login();
                    string location = GetLocation(device, path, type);
                    IFolder folder = session.Folder.Folder(location);
                    // Only files matching versionName are requested from the folder.
                    IItems<IItem> files = folder.Items(FilterBy.File, versionName);
                    try
                    {
                        foreach (IFile file in files.OfType<IFile>())
                        {
                            try
                            {
                                var version = CreateVersionFile(file);
                                versions.Add(version);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                } // session disposed
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }

            // The collected versions are copied to an array.
            return versions.ToArray();
        }

        /// <summary>
        /// Modified is the last write time converted from UTC to this machine's local time, written
        /// as fourteen digits (year, month, day, 24-hour hour, minute, second) with no separators,
        /// so the strings sort in time order. file.Parent must be non-null.
        /// </summary>
        protected VelroTorFile CreateVersionFile(IFile file)
        {
            return new VelroTorFile
            {
                Name = file.Name,
                FullPath = file.FullName,
                TransportPath = file.TransportPath,
                ParentPath = file.Parent.TransportPath,
                Modified = file.LastWriteTimeUTC.ToLocalTime().ToString("yyyyMMddHHmmss"),
                Size = file.Size
            };
        }

        /// <summary>
        /// Same mapping as CreateVersionFile, for folders and without a size.
        /// </summary>
        protected VelroTorDirectory CreateVersionFolder(IFolder folder)
        {
            return new VelroTorDirectory
            {
                Name = folder.Name,
                FullPath = folder.FullName,
                TransportPath = folder.TransportPath,
                ParentPath = folder.Parent.TransportPath,
                Modified = folder.LastWriteTimeUTC.ToLocalTime().ToString("yyyyMMddHHmmss")
            };
        }

        /// <summary>
        /// Returns the shares the device's user can use. Shares with a USBHandle are always left
        /// out. With no user name known, every other share is kept; otherwise public shares are
        /// kept, along with shares where an access entry for that user has RW access.
        /// </summary>
        [STAOperationBehavior]
        public IEnumerable<Share> GetShares(VelroTorDevice device)
        {
            List<WDOrionAPI.Serializable.Share> shares = new List<WDOrionAPI.Serializable.Share>();

            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    // A missing device user gives an empty name here rather than an exception.
                    var username = null == device.User ? string.Empty : device.User.UserName;

                    // The name is read from the device user info only when the connection has a
                    // DeviceUserID.
                    if (string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(orion.DeviceUserID))
                    {
                        WDOrionAPI.Serializable.DeviceUserInfo info = orion.GetDeviceUserInfo();
                        username = info.UserName;
                    }

                    WDOrionAPI.Serializable.Share[] deviceShares = orion.GetShares();
                    // A null share array leaves the result empty.
                    if (null != deviceShares)
                    {
                        foreach (WDOrionAPI.Serializable.Share share in deviceShares)
                        {
                            try
                            {
                                // Shares with a USB handle are skipped.
                                if (string.IsNullOrEmpty(share.USBHandle))
                                {
                                    // An empty user name means no filtering, so every non-USB
                                    // share is kept.
                                    if (string.IsNullOrEmpty(username) || share.PublicAccess)
                                    {
                                        shares.Add(share);
                                    }
                                    else if (null != share.ShareAccesses)
                                    {
                                        foreach (WDOrionAPI.Serializable.ShareAccess acc in share.ShareAccesses)
                                        {
                                            try
                                            {
                                                // ToUpper makes "rw" match as well. A null Access
                                                // throws, which is logged for this entry only. Each
                                                // matching entry adds the share again, since the
                                                // loop does not stop at the first match.
                                                if (acc.UserName == username && acc.Access.ToUpper() == "RW")
                                                {
                                                    shares.Add(share);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            // Conversion happens after the connection is disposed. A share whose check fails is
            // only logged; other errors are reported as a fault.
            return shares.Select(x => CreateShare(x)).ToArray();
        }

        /// <summary>
        /// Creates a share with the given name for device.DeviceUser.User, passing false, two nulls
        /// and true as the remaining options.
        /// </summary>
        [STAOperationBehavior]
        public void CreateShare(VelroTorDevice device, string share)
        {
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    orion.CreateShare(share, device.DeviceUser.User, false, null, null, true);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Creates the directory at path on the device over a logged-in connection; errors go to
        /// HandleException.
        /// </summary>
        [STAOperationBehavior]
        public void CreateDirectory(VelroTorDevice device, string path)
        {
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    orion.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Returns false when the request fails and HandleException returns.
        /// </summary>
        [STAOperationBehavior]
        public bool DirectoryExists(VelroTorDevice device, string path)
        {
            bool exists = false;
            try
            {
                using (Orion orion = OrionLogin(device))
                {
                    MetaDirectoryInfo meta = orion.GetDirInfo(path);
                    // A null result means the directory does not exist. Errors are reported as a
                    // fault.
                    exists = null != meta;
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return exists;

        }

        #region Sync Device

        /// <summary>
        /// Builds the configuration element for a device from its contract object. device.Type,
        /// device.VelroTorDeviceUser, device.User and device.Url are all dereferenced, so each must
        /// be non-null. AddSyncDevice sets VelroTorDeviceUser before calling this. The caller fills
        /// the element's SyncPairs.
        /// </summary>
        protected DeviceElement GetDeviceElement(VelroTorDevice device)
        {
            return new DeviceElement()
            {
                DeviceID = device.ID,
                Name = device.Name,
                SerialNumber = device.SerialNumber,
                ModelName = device.ModelName,
                ModelNumber = device.ModelNumber,
                DeviceType = device.Type.LocalDiscoverType,
                HttpLocalPort = device.Type.HttpLocalPort,
                HttpsLocalPort = device.Type.HttpsLocalPort,
                DeviceUserID = device.VelroTorDeviceUser.User,
                DeviceUserAuthenticationCode = device.VelroTorDeviceUser.Password,
                UserName = device.User.UserName,
                Url = device.Url.AbsoluteUri
            };
        }

        /// <summary>
        /// The conversion is done by SyncController.GetSyncPairElement; this adds no logic.
        /// </summary>
        protected SyncPairElement GetSyncPairElement(ISyncPair pair)
        {
            return SyncController.GetSyncPairElement(pair);
        }

        /// <summary>
        /// Creates the local folder if it is missing, logs it, then has the SyncController instance
        /// initialize it for the device. Failures are only logged, so AddSyncDevice goes on to the
        /// remote side even when the local folder could not be made.
        /// </summary>
        protected void CreateLocalSyncFolder(VelroTorDevice device, string path)
        {
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                SyncLog.LogMessage("Local folder - " + path, null, SyncLog.LogType.Engine);

                // Initialization runs after the folder is known to exist.
                SyncController.Instance.InitFolder(device, path);
                
            }
            catch (Exception e)
            {
                SyncLog.LogError(string.Empty, e, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// Makes sure the share and subfolders named by a remote path exist. The share is looked up
        /// without case through the orionUser connection and created through orion only when
        /// missing.
        /// </summary>
        protected void CreateRemoteSyncFolder(VelroTorDevice device, string path, Orion orion, Orion orionUser)
        {
            // If the device has no user name yet, it is fetched first; GetUserInfo opens its own
            // connection and returns null on failure, after which device.User.UserName would
            // throw.
            if (null == device.User || string.IsNullOrEmpty(device.User.UserName))
            {
                device.User = GetUserInfo(device);
            }

            // Example: /Share/dir1/dir2 gives Share, dir1 and dir2, and the first part is the
            // share. An empty or slash-only path gives an empty array, and share_path[0] then
            // throws.
            string[] share_path = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries); //  path = Share/dir1/dir2
            // A blank Share stands for "not found"; its empty ShareName is what the check after
            // the loop tests.
            WDOrionAPI.Serializable.Share share = new WDOrionAPI.Serializable.Share();

            // A null result means no shares are known, so the share is created.
            WDOrionAPI.Serializable.Share[] existingShares = orionUser.GetShares();
            if (null != existingShares)
            {
                foreach (WDOrionAPI.Serializable.Share s in existingShares)
                {
                    if (s.ShareName.Equals(share_path[0], StringComparison.InvariantCultureIgnoreCase))
                    {
                        share = s;
                        break;
                    }
                }
            }
            if (string.IsNullOrEmpty(share.ShareName))
            {
                // Only the name is filled in after creation; the other share fields keep their
                // defaults.
                orion.CreateShare(share_path[0], device.User.UserName, false, null, null, true);
                share.ShareName = share_path[0];
            }
            SyncLog.LogMessage("Share - " + share.ShareName, null, SyncLog.LogType.Engine);

            // Folders below the share are created only when the path has more than the share part.
            if (1 < share_path.Length)
            {
                // Replace swaps the name as typed for the name as stored on the device, fixing its
                // case: /share/docs with an existing Share gives /Share/docs. Replace acts on
                // every occurrence of the text, including inside later folder names.
                var dirpath = path.Replace(share_path[0], share.ShareName);
                orionUser.CreateDirectory(dirpath);
                SyncLog.LogMessage("Remote folder - " + dirpath, null, SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// The element is built first because its SourceDisplayFolder and DestinationFolder supply
        /// the local and remote paths. The local folder is then set up before the remote one.
        /// </summary>
        protected SyncPairElement SetUpSyncPair(VelroTorDevice device, ISyncPair pair, Orion orion, Orion orionUser)
        {
            SyncPairElement spe = GetSyncPairElement(pair);
            CreateLocalSyncFolder(device, spe.SourceDisplayFolder);
            CreateRemoteSyncFolder(device, spe.DestinationFolder, orion, orionUser);
            return spe;
        }

        /// <summary>
        /// Adds a device for syncing. After checking that a type and at least one sync pair are
        /// given, it opens a normal and an admin connection, reads the device access code, and
        /// activates it with the central server. It then registers this machine as a device user,
        /// runs SyncController.SetUpMyCloud, and sets up each pair's folders. Finally, the device
        /// goes to the SyncController instance on a background task and subscribers are told the
        /// device list changed.
        /// </summary>
        [STAOperationBehavior]
        public void AddSyncDevice(VelroTorDevice device, string adminUsername = null, string adminPassword = null)
        {
            try
            {
                // The ArgumentExceptions are thrown inside the try, so they are logged and passed
                // to HandleException like any other failure.
                if (null == device.Type)
                {
                    throw new ArgumentException("IDeviceType must be specified.");
                }

                if (null == device.SyncPairs || 0 == device.SyncPairs.Count)
                {
                    throw new ArgumentException("At least one SyncPair must be specified.");
                }
                
                // Both connections are opened in one using statement and both are disposed at the
                // end. The second passes the admin name and password with adminLogin set to true.
                using (Orion orion = OrionLogin(device), orionUser = OrionLogin(device, adminUsername, adminPassword, true))
                {
                    // The access code read here is what the central server activates next.
                    WDOrionAPI.Serializable.DeviceUserDAC dac = orion.GetDAC();
                    using (var server = new OrionCentralServer(UserSettings.WD2goUrl, UserSettings.WD2goBrand))
                    {
                        WDOrionAPI.Serializable.DeviceUserActivation activation = server.ActivateDevice(dac.Dac);
                        // The new ID and code are set on this connection before the calls that
                        // follow on it.
                        orion.DeviceUserID = activation.DeviceUserId;
                        orion.DeviceUserAuthCode = activation.DeviceUserAuth;
                        // 6u and the fixed application name are passed as they stand, with the
                        // machine name as the device user's name.
                        orion.SetDeviceUser(6u, Environment.MachineName, "WD Sync");
                        SyncLog.LogMessage("Activated " + device.Name, null, SyncLog.LogType.Engine);

                        // The activated credentials are stored on the device; GetDeviceElement
                        // reads them later as DeviceUserID and DeviceUserAuthenticationCode.
                        device.VelroTorDeviceUser = new VelroTorDataContracts.DeviceInfo.DeviceUser() { User = activation.DeviceUserId, Password = activation.DeviceUserAuth };

                        // Only the model name is taken from the system information.
                        WDOrionAPI.Serializable.SystemInformation si = orion.GetSystemInformation();
                        device.ModelName = si.ModelName;
                    }

                    // device is replaced by the object SetUpMyCloud returns, so everything after
                    // this, including the background task, uses that object.
                    device = SyncController.SetUpMyCloud(device);

                    DeviceElement device_element = GetDeviceElement(device);
                    // Pairs are set up in order. A remote-folder failure throws and ends the whole
                    // call, while local-folder errors are only logged.
                    foreach (SyncPair pair in device.SyncPairs)
                    {
                        SyncPairElement spe = SetUpSyncPair(device, pair, orionUser, orion);

                        device_element.SyncPairs.Add(spe);
                        SyncLog.LogMessage(string.Format("Added sync pair - Local = {0}, Remote = {1}.",
                            pair.LocalDisplayPath, pair.RemotePath), null, SyncLog.LogType.Engine);
                    }

                    // AddDevice runs on a task that is not awaited, so this method returns, and
                    // subscribers are notified, before the device is added. Exceptions inside the
                    // task are not seen here.
                    Task.Factory.StartNew(() => SyncController.Instance.AddDevice(device, device_element, true));
                    try
                    {
                        // The event is raised in its own try, so a notification failure is only
                        // logged and does not fail the call.
                        using (VelroTorEvents events = VelroTorEvents.GetInstance())
                        {
                            events.OnDevicesChanged();
                        }
                    }
                    catch (Exception ex)
                    {
                        SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                    }
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Reads the flags stored in the .automigrate file next to path on the device. Any failure
        /// prints the message to the console and returns ushort.MaxValue, 65535, instead of going
        /// to HandleException.
        /// </summary>
        public int GetAutoMigrate(string url, string path, string user, string password)
        {
            var device = new VelroTorDevice { Url = new Uri(url), Type = new DeviceType { LocalDiscoverType = string.Empty } };
            // A host given as a name gives Dns; a numeric IPv4 or IPv6 host does not. Only a named
            // host gets the credentials as a device user.
            bool deviceUserLogin = (device.Url.HostNameType == UriHostNameType.Dns);
            if (deviceUserLogin)
            {
                device.VelroTorDeviceUser = new VelroTorDataContracts.DeviceInfo.DeviceUser { User = user, Password = password };
            }
            try
            {
                // adminLogin is the inverse of deviceUserLogin, so a numeric host logs in with the
                // credentials as admin.
                using (var orionUser = OrionLogin(device, user, password, !deviceUserLogin))
                {
                    var file = path + ".automigrate";
                    byte[] buf = new byte[100];
                    orionUser.GetRange(file, 0, buf, buf.Length);
                    // Only the first four of the requested bytes are converted, as an Int32 in the
                    // machine's byte order.
                    return BitConverter.ToInt32(buf, 0);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return ushort.MaxValue;
            }
        }

        /// <summary>
        /// Writes flags to the .automigrate file next to path, using the same login choice as
        /// GetAutoMigrate. BitConverter.GetBytes gives four bytes in the machine's byte order,
        /// which GetAutoMigrate reads back the same way. Unlike the read, failures go to
        /// HandleException.
        /// </summary>
        public void SetAutoMigrate(string url, string path, int flags, string user, string password)
        {
            var device = new VelroTorDevice { Url = new Uri(url), Type = new DeviceType { LocalDiscoverType = string.Empty } };
            bool deviceUserLogin = (device.Url.HostNameType == UriHostNameType.Dns);
            if (deviceUserLogin)
            {
                device.VelroTorDeviceUser = new VelroTorDataContracts.DeviceInfo.DeviceUser { User = user, Password = password };
            }
            try
            {
                using (var orionUser = OrionLogin(device, user, password, !deviceUserLogin))
                {
                    var file = path + ".automigrate";
                    byte[] buf = BitConverter.GetBytes(flags);
                    orionUser.PutRange(file, 0, buf, buf.Length, 0);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Runs on a background task. It first removes the device from the SyncController instance,
        /// then logs in and deletes the device user on the device. Failures are only logged, and a
        /// failed removal skips the device-user deletion because both steps share one try.
        /// </summary>
        private void OnRemoveSyncDevice(VelroTorDevice device)
        {
            try
            {
                SyncController.Instance.RemoveDevice(device);
                using (Orion orion = OrionLogin(device))
                {
                    orion.DeleteDeviceUser();
                }
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, System.Reflection.MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
        }

        /// <summary>
        /// Starts the removal without waiting for it and notifies subscribers at once, so they may
        /// be told before the removal finishes.
        /// </summary>
        [STAOperationBehavior]
        public void RemoveSyncDevice(VelroTorDevice device)
        {
            try
            {
                Task.Factory.StartNew(() => OnRemoveSyncDevice(device));
                try
                {
                    using (VelroTorEvents events = VelroTorEvents.GetInstance())
                    {
                        events.OnDevicesChanged();
                    }
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Same pattern as RemoveSyncDevice: the SyncController instance updates the sync pairs on
        /// an unawaited task, and subscribers get OnSyncPairsChanged at once.
        /// </summary>
        [STAOperationBehavior]
        public void UpdateDeviceSyncPairs(VelroTorDevice device)
        {
            try
            {
                Task.Factory.StartNew(() => SyncController.Instance.UpdateSyncPairs(device));
                try
                {
                    using (VelroTorEvents events = VelroTorEvents.GetInstance())
                    {
                        events.OnSyncPairsChanged();
                    }
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(string.Empty, ex, System.Reflection.MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + System.Reflection.MethodBase.GetCurrentMethod();
                SyncLog.LogError(string.Empty, ex, System.Reflection.MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                Common.HandleException(source, ex, null);
            }
        }
        #endregion

        /// <summary>
        /// Returns the sync user from the SyncController instance, or null after logging if it
        /// throws. Nothing goes to HandleException here, so clients get null rather than a fault.
        /// </summary>
        [STAOperationBehavior]
        public SyncUser GetSyncUser()
        {
            SyncUser user = null;
            try
            {
                user = SyncController.Instance.GetSyncUser();
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }
            return user;
        }

        /// <summary>
        /// Looks up the sync device for device under the current sync user and the user
        /// configuration path. Returns null when there is no sync user or the lookup throws; errors
        /// are only logged.
        /// </summary>
        [STAOperationBehavior]
        public SyncDevice GetSyncDevice(VelroTorDevice device)
        {
            SyncDevice syncDevice = null;
            // GetSyncUser handles its own errors, so this line does not throw from the lookup.
            SyncUser syncUser = GetSyncUser();
            if (null != syncUser)
            {
                try
                {
                    syncDevice = syncUser.GetSyncDevice(device, VelroTorUserConfiguration.ConfigPath);
                }
                catch (Exception ex)
                {
                    SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                }
            }
            return syncDevice;
        }

        [STAOperationBehavior]
        public List<SyncPair> GetSyncPairs(VelroTorDevice device)
        {
            List<SyncPair> syncPairs = device.SyncPairs;
            try
            {
                SyncDevice syncDevice = GetSyncDevice(device);
                // The sync device's pairs are preferred; the pairs already on device are the
                // fallback. The list is returned as it is, not copied.
                syncPairs = null == syncDevice ? syncPairs : syncDevice.SyncPairs;
            }
            catch (Exception ex)
            {
                SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
            }

            return syncPairs;
        }

        /// <summary>
        /// Writes the paused flag to configuration first, then stops sync on an unawaited task, so
        /// IsPaused can report true before sync has actually stopped.
        /// </summary>
        [STAOperationBehavior]
        public void Pause()
        {
            try
            {
                VelroTorUserConfiguration.Pause(true);
                Task.Factory.StartNew(() => SyncController.Instance.StopSync());
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }

        /// <summary>
        /// Clears the paused flag first, then starts sync on an unawaited task, the mirror of
        /// Pause.
        /// </summary>
        [STAOperationBehavior]
        public void Resume()
        {
            try
            {
                VelroTorUserConfiguration.Pause(false);
                Task.Factory.StartNew(() => SyncController.Instance.StartSync());
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
        }
        /// <summary>
        /// Reads Paused from the configuration that GetVelroTorConfiguration returns on each get;
        /// on failure it returns false.
        /// </summary>
        public bool IsPaused
        {
            [STAOperationBehavior]
            get
            {
                bool paused = false;
                try
                {
                    var configFile = VelroTorUserConfiguration.GetVelroTorConfiguration();
                    paused = configFile.Paused;
                }
                catch (Exception ex)
                {
                    string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                    Common.HandleException(source, ex, null);
                }
                return paused;
            }
        }

        /// <summary>
        /// Passes null as the second argument to Common.IsBlackListed. Unlike most operations here,
        /// exceptions are not caught.
        /// </summary>
        [STAOperationBehavior]
        public bool IsBlacklisted(string path)
        {
            return Common.IsBlackListed(path, null);
        }
        /// <summary>
        /// Returns a download URL for a local file or folder inside a sync pair. The local path is
        /// matched without case against each pair's LocalDisplayPath, and the rest is joined to the
        /// pair's RemotePath with forward slashes. When no pair matches, an ArgumentException
        /// naming the path goes to HandleException and an empty string is the fallback.
        /// </summary>
        [STAOperationBehavior]
        public string GetDownloadURL(VelroTorDevice device, string path, bool thumbnail)
        {
            string url = string.Empty;
            try
            {
                string remotePath = string.Empty;
                VelroTorUserConfiguration configuration = VelroTorUserConfiguration.GetVelroTorConfiguration();
                DeviceElement de = configuration.Devices[device.ID];

                // The first matching pair wins; errors on one pair are logged and the loop goes on
                // to the next.
                foreach (var pair in device.SyncPairs)
                {
                    try
                    {
                        if (path.StartsWith(pair.LocalDisplayPath, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: LocalDisplayPath C:\Sync and path C:\Sync\docs\a.txt give
                            // subpath docs/a.txt. With RemotePath /Share/, remote is Share, so
                            // remotePath is /Share/docs/a.txt.
                            string subpath = path.Substring(pair.LocalDisplayPath.Length).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            string remote = pair.RemotePath.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                            remotePath = Path.AltDirectorySeparatorChar + remote + Path.AltDirectorySeparatorChar + subpath;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SyncLog.LogError(string.Empty, ex, MethodBase.GetCurrentMethod(), SyncLog.LogType.Engine);
                    }
                }
                // An empty remotePath here means no pair matched the local path.
                if (string.IsNullOrEmpty(remotePath))
                {
                    throw new ArgumentException(path);
                }

                using (Orion orion = OrionLogin(device))
                {
                    // File.GetAttributes reads the local path, so the item must exist on this
                    // machine; a missing one throws and is handled like other failures. The
                    // Directory bit decides whether the URL is for a folder.
                    FileAttributes fa = File.GetAttributes(path);
                    bool dir = (fa & FileAttributes.Directory) == FileAttributes.Directory;
                    url = orion.GetDownloadURL(remotePath, dir, thumbnail, UserSettings.WD2goUrl, UserSettings.WD2goBrand);
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }

            return url;
        }

        /// <summary>
        /// Asks the central server for the device record with the device's own credentials,
        /// preferring VelroTorDeviceUser over WD2goDeviceUser. If neither is set, a new DeviceUser
        /// with no values assigned is sent. On success, the name from the server replaces the
        /// stored one.
        /// </summary>
        [STAOperationBehavior]
        public string GetDeviceName(VelroTorDevice device)
        {
            // The name already stored on the device is the starting value; a failed server
            // lookup is reported as a fault.
            string name = null== device ? string.Empty : device.Name;

            try
            {
                using (var orion = new OrionCentralServer(UserSettings.WD2goUrl, UserSettings.WD2goBrand))
                {
                    // User and Password are copied field by field from whichever credential set is
                    // present.
                    VelroTorDataContracts.DeviceInfo.DeviceUser user = new VelroTorDataContracts.DeviceInfo.DeviceUser();
                    if (null != device.VelroTorDeviceUser)
                    {
                        user.User = device.VelroTorDeviceUser.User;
                        user.Password = device.VelroTorDeviceUser.Password;
                    }
                    else if (null != device.WD2goDeviceUser)
                    {
                        user.User = device.WD2goDeviceUser.User;
                        user.Password = device.WD2goDeviceUser.Password;
                    }
                    // The device name is taken from the Device inside the returned record.
                    WDOrionAPI.Serializable.DeviceUser du = orion.DeviceUser(user.User, user.Password);

                    name = du.Device.Name;
                }
            }
            catch (Exception ex)
            {
                string source = this.GetType().Name + ": " + MethodBase.GetCurrentMethod();
                Common.HandleException(source, ex, null);
            }
            return name;
        }

        /// <summary>
        /// Delegates to SyncController without exception handling, so any error there reaches the
        /// client unhandled.
        /// </summary>
        [STAOperationBehavior]
        public System.Version GetFirmwareVersion(VelroTorDevice device)
        {
            return SyncController.GetFirmwareVersion(device);
        }

        /// <summary>
        /// Any failure in the lookup yields Device.NoVersion instead of a fault.
        /// </summary>
        [STAOperationBehavior]
        public System.Version GetMinimumFirmwareVersion(string deviceKey)
        {
            try
            {
                return SyncController.GetMinimumFirmwareVersion(deviceKey);
            }
            catch
            {
                return Device.NoVersion;
            }
        }
    }
}
