using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using WDOrionAPI.Common;
using WDOrionAPI.Concrete;
using WDOrionAPI.OrionSDK;
using WDOrionAPI.Serializable;

namespace WDOrionAPI
{
    /// <summary>
    /// Client of one device. Every call sends DeviceUserID and DeviceUserAuthCode as its
    /// credentials; the device takes either a device user id with its auth code or a user name
    /// with its password. HTTP errors are raised as WebException (401: credentials refused).
    /// </summary>
    public class Orion : OrionClient
    {
        #region Static

        /// <summary> True when the appSettings key "LogLevel" is set to anything but "None". </summary>
        public static bool IsLogging
        {
            get
            {
                var level = ConfigurationManager.AppSettings["LogLevel"];
                return !string.IsNullOrEmpty(level) && !level.Equals("None", StringComparison.OrdinalIgnoreCase);
            }
        }

        public static void LogString(string message, string location, bool forceLogging)
        {
            if (IsLogging || forceLogging)
            {
                Trace.WriteLine(string.Format("WDOrionAPI: {0}{1}", message, string.IsNullOrEmpty(location) ? string.Empty : " Location=" + location));
            }
        }

        public static void LogError(string message, string location, bool forceLogging)
        {
            if (IsLogging || forceLogging)
            {
                Trace.TraceError(string.Format("WDOrionAPI: {0}{1}", message, string.IsNullOrEmpty(location) ? string.Empty : " Location=" + location));
            }
        }

        /// <summary>
        /// Creates the client for a device of the given type (its UPnP device type URN; empty
        /// when unknown) at url, with the credentials the calls will send.
        /// </summary>
        public static Orion CreateInstanceById(string id, Uri url, string deviceUserId, string deviceUserAuthCode, int waitTimeout)
        {
            var orion = OrionFactory.Current.Create(url.AbsoluteUri, waitTimeout);
            orion.DeviceUserID = deviceUserId;
            orion.DeviceUserAuthCode = deviceUserAuthCode;
            return orion;
        }

        /// <summary> As above, without credentials yet; url may use '\' for '/'. </summary>
        public static Orion CreateInstanceById(string id, string url, int waitTimeout)
        {
            return OrionFactory.Current.Create(url, waitTimeout);
        }

        #endregion

        #region Construction

        internal Orion(string url, int timeout) : base(url, timeout)
        {
        }

        #endregion

        #region Properties

        public string DeviceUserID { get; set; }
        public string DeviceUserAuthCode { get; set; }

        protected override string CredentialUser { get { return DeviceUserID; } }
        protected override string CredentialSecret { get { return DeviceUserAuthCode; } }

        #endregion

        #region Session

        /// <summary> Checks the credentials; writes the device's answer to trace when given. </summary>
        public void Login(TextWriter trace)
        {
            var answer = Call<DeviceUserInfo>("GET", BuildUri(OrionPaths.Login));
            if (trace != null)
            {
                trace.WriteLine("Logged in as {0} ({1})", answer == null ? DeviceUserID : answer.UserName, BaseUri);
            }
        }

        public SystemInformation GetSystemInformation()
        {
            return Call<SystemInformation>("GET", BuildUri(OrionPaths.System));
        }

        public StorageUsage GetStorageUsage()
        {
            return Call<StorageUsage>("GET", BuildUri(OrionPaths.Storage));
        }

        #endregion

        #region Users and device users

        /// <summary> Lists the device's user accounts; needs no credentials. </summary>
        public Users GetUsers()
        {
            return Call<Users>("GET", BuildUri(OrionPaths.Users));
        }

        public User GetUserInfo(string userId)
        {
            return Call<User>("GET", BuildUri(OrionPaths.UserInfo, "user", userId));
        }

        /// <summary> The device user these credentials belong to. </summary>
        public DeviceUserInfo GetDeviceUserInfo()
        {
            return Call<DeviceUserInfo>("GET", BuildUri(OrionPaths.DeviceUser));
        }

        /// <summary> The device users of a user account; every one visible to the caller for an empty name. </summary>
        public DeviceUserInfo[] GetDeviceUserInfoList(string userName)
        {
            return Call<DeviceUserInfo[]>("GET", BuildUri(OrionPaths.DeviceUsers, "username", userName));
        }

        public DeviceUserInfo[] GetDeviceUsers(string userName)
        {
            return GetDeviceUserInfoList(userName);
        }

        /// <summary> Makes a new, not yet activated device user for the caller's account and gives its activation code. </summary>
        public DeviceUserDAC GetDAC()
        {
            return Call<DeviceUserDAC>("POST", BuildUri(OrionPaths.DeviceUserDac));
        }

        /// <summary> Names the current device user: its type number, client name and application. </summary>
        public void SetDeviceUser(uint type, string name, string application)
        {
            Call<DeviceUserInfo>("PUT", BuildUri(OrionPaths.DeviceUser), new DeviceUserRequest { Type = type.ToString(), Name = name, Application = application });
        }

        public void DeleteDeviceUser()
        {
            Call<DeviceUserInfo>("DELETE", BuildUri(OrionPaths.DeviceUser));
        }

        /// <summary>
        /// Makes a remote-access web user for email on the user account userName (the caller's
        /// when empty); the device registers it with the portal, which may answer 403.
        /// </summary>
        public void CreateWD2goDeviceUser(string email, string userName, string name)
        {
            Call<DeviceUserInfo>("POST", BuildUri(OrionPaths.DeviceUserWeb), new DeviceUserRequest { Email = email, UserName = userName, Name = name });
        }

        #endregion

        #region Shares and links

        public Share[] GetShares()
        {
            return Call<Share[]>("GET", BuildUri(OrionPaths.Shares));
        }

        /// <summary> Creates a share and gives userName RW access to it. </summary>
        public void CreateShare(string shareName, string userName, bool publicAccess, string description, string mediaServing, bool remoteAccess)
        {
            Call<Share>("POST", BuildUri(OrionPaths.Shares), new ShareRequest
            {
                ShareName = shareName,
                UserName = userName,
                PublicAccess = publicAccess,
                Description = description,
                MediaServing = mediaServing,
                RemoteAccess = remoteAccess
            });
        }

        /// <summary> A URL that downloads the file (or the folder) at path without credentials. </summary>
        public string GetDownloadURL(string path, bool isDirectory, bool thumbnail, string portalUrl, string brand)
        {
            var answer = Call<ValueAnswer>("GET", BuildUri(OrionPaths.DownloadUrl, "path", path, "dir", isDirectory.ToString(), "thumbnail", thumbnail.ToString(), "portal", portalUrl, "brand", brand));
            return answer.Value;
        }

        /// <summary> Creates a public share of links owned by a device user; gives its hmac. </summary>
        public string CreatePublicLinkShare(string name, string deviceUserId)
        {
            var answer = Call<ValueAnswer>("POST", BuildUri(OrionPaths.PublicLinkShare), new DeviceUserRequest { Name = name, DeviceUserId = deviceUserId });
            return answer.Value;
        }

        /// <summary> Adds links to a public share; the stream holds {"links":[{"target_path","link_path"}]}. </summary>
        public void CreateLinks(Stream json)
        {
            using (var memory = new MemoryStream())
            {
                json.CopyTo(memory);
                Send("POST", BuildUri(OrionPaths.Links), memory.ToArray());
            }
        }

        #endregion

        #region Files and folders

        /// <summary> The folders and files in a folder; names that begin with '.' only with includeHidden. </summary>
        public DirListing GetDirListing(string path, bool includeHidden, string pattern)
        {
            return Call<DirListing>("GET", BuildUri(OrionPaths.DirListing, "path", path, "hidden", includeHidden.ToString(), "pattern", pattern));
        }

        /// <summary> The folder at path, or null when there is none. </summary>
        public MetaDirectoryInfo GetDirInfo(string path)
        {
            return Find<MetaDirectoryInfo>(BuildUri(OrionPaths.DirInfo, "path", path));
        }

        /// <summary> The file at path, or null when there is none. </summary>
        public MetaFileInfo GetFileInfo(string path)
        {
            return Find<MetaFileInfo>(BuildUri(OrionPaths.FileInfo, "path", path));
        }

        /// <summary> Creates the folder and any missing parents. </summary>
        public void CreateDirectory(string path)
        {
            Send("POST", BuildUri(OrionPaths.DirListing, "path", path), null);
        }

        /// <summary> Deletes a file, or a folder with all it holds. </summary>
        public void Delete(string path)
        {
            Send("DELETE", BuildUri(OrionPaths.Item, "path", path), null);
        }

        /// <summary> Moves a file or folder; an existing target is replaced only with overwrite. </summary>
        public void Move(string path, string newPath, bool overwrite)
        {
            Send("POST", BuildUri(OrionPaths.Move, "path", path, "to", newPath, "overwrite", overwrite.ToString()), null);
        }

        public void SetModified(string path, DateTime modifiedUtc)
        {
            Send("POST", BuildUri(OrionPaths.Modified, "path", path, "time", MetaDirectoryInfo.ToMs(modifiedUtc).ToString()), null);
        }

        /// <summary> Reads up to count bytes from offset into buffer; gives the number read, 0 at the end. </summary>
        public int GetRange(string path, long offset, byte[] buffer, int count)
        {
            var data = Send("GET", BuildUri(OrionPaths.Range, "path", path, "offset", offset.ToString(), "count", count.ToString()), null);
            var read = Math.Min(data.Length, count);
            Array.Copy(data, buffer, read);
            return read;
        }

        /// <summary>
        /// Writes count bytes of buffer, from bufferOffset on, at offset in the file. A write at
        /// offset 0 starts the file anew, so a file is written from its start to its end.
        /// </summary>
        public void PutRange(string path, long offset, byte[] buffer, int count, int bufferOffset)
        {
            var data = new byte[count];
            Array.Copy(buffer, bufferOffset, data, 0, count);
            Send("PUT", BuildUri(OrionPaths.Range, "path", path, "offset", offset.ToString()), data, "application/octet-stream");
        }

        #endregion
    }
}
