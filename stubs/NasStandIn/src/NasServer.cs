/*
 * Stand-in for the NAS device and for the remote-access portal, which cannot be had here. One
 * loopback HTTP server speaks the plain JSON protocol of WDOrionAPI (routes in
 * WDOrionAPI.OrionSDK.OrionPaths): a share is a folder under DataFolder/shares, users and their
 * passwords come from the settings, device users are made through activation codes. The portal
 * part signs in accounts, activates device users, tells a device user's device address, and
 * records the share_event and email posts in DataFolder/portal.log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using WDOrionAPI.Common;
using WDOrionAPI.Concrete;
using WDOrionAPI.OrionSDK;
using WDOrionAPI.Serializable;

namespace NasStandIn
{
    /// <summary>
    /// The server. Start() listens on Settings.BaseUrl; Dispose() stops it.
    /// </summary>
    public class NasServer : IDisposable
    {
        #region Types

        /// <summary> An HTTP status to answer with. </summary>
        private class HttpError : Exception
        {
            public HttpError(HttpStatusCode status, string message) : base(message)
            {
                Status = status;
            }

            public HttpStatusCode Status { get; private set; }
        }

        /// <summary> Who sent a request: a user account, and the device user when the credentials were one. </summary>
        private class Caller
        {
            public User User;
            public DeviceUserInfo DeviceUser;
        }

        #endregion

        #region Fields

        private readonly object SyncRoot = new object();
        private readonly HttpListener Listener = new HttpListener();
        private readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Users Accounts = new Users();
        private readonly Dictionary<string, string> PortalAccounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private NasState State;
        private byte[] Secret;

        #endregion

        public NasServer(NasSettings settings)
        {
            Settings = settings;
        }

        public NasSettings Settings { get; private set; }

        private string SharesRoot
        {
            get { return Path.Combine(Settings.DataFolder, "shares"); }
        }

        #region Start and stop

        public void Start()
        {
            Directory.CreateDirectory(SharesRoot);
            foreach (var entry in Settings.Users.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(':');
                Passwords[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
                Accounts.Add(new User
                {
                    UserId = parts[0],
                    UserName = parts[0],
                    FullName = parts.Length > 2 ? parts[2] : parts[0],
                    IsPassword = parts.Length > 1 && parts[1].Length > 0,
                    IsAdmin = parts.Length > 3 && parts[3] == "admin"
                });
            }
            foreach (var entry in Settings.Accounts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(new[] { ':' }, 2);
                PortalAccounts[parts[0]] = parts.Length > 1 ? parts[1] : string.Empty;
            }
            State = NasState.Load(Settings.DataFolder);
            foreach (var name in Settings.Shares.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (State.FindShare(name) == null)
                {
                    State.Shares.Add(new Share { ShareName = name, PublicAccess = true, RemoteAccess = true, MediaServing = "any", ShareAccesses = new ShareAccess[0] });
                }
                Directory.CreateDirectory(Path.Combine(SharesRoot, name));
            }
            State.Save();
            Secret = Encoding.UTF8.GetBytes(Settings.SerialNumber + Settings.DataFolder);

            Listener.Prefixes.Add(Settings.BaseUrl);
            if (Settings.HttpsPort != 0)
            {
                Listener.Prefixes.Add(Settings.SecureBaseUrl);
            }
            var certificateFiles = InstallCertificate();
            Listener.Start();
            Array.ForEach(certificateFiles, File.Delete);
            new Thread(Listen) { IsBackground = true, Name = "NasStandIn" }.Start();
        }

        /// <summary>
        /// Mono's HttpListener reads the certificate of an https port, when it starts, from
        /// ApplicationData/.mono/httplistener/PORT.cer and PORT.pvk: the stand-in's self-signed
        /// one for 127.0.0.1 (localhost.cer/.pvk, embedded) is put there for the start and removed
        /// after. On Windows the port needs a certificate bound with netsh instead.
        /// </summary>
        private string[] InstallCertificate()
        {
            if (Settings.HttpsPort == 0)
            {
                return new string[0];
            }
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
            Directory.CreateDirectory(folder);
            return new[] { ".cer", ".pvk" }.Select(extension =>
            {
                var target = Path.Combine(folder, Settings.HttpsPort + extension);
                using (var resource = GetType().Assembly.GetManifestResourceStream("NasStandIn.localhost" + extension))
                using (var file = File.Create(target))
                {
                    resource.CopyTo(file);
                }
                return target;
            }).ToArray();
        }

        private void Listen()
        {
            while (Listener.IsListening)
            {
                try
                {
                    var context = Listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }
        }

        public void Dispose()
        {
            try
            {
                Listener.Stop();
                Listener.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NAS stand-in stop: " + ex.Message);
            }
        }

        #endregion

        #region Requests

        private void Handle(HttpListenerContext context)
        {
            var status = HttpStatusCode.OK;
            object answer;
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                var route = context.Request.Url.AbsolutePath.Trim('/');
                lock (SyncRoot)
                {
                    answer = Route(context.Request.HttpMethod, route, context.Request, body);
                }
            }
            catch (HttpError ex)
            {
                status = ex.Status;
                answer = new ValueAnswer { Value = ex.Message };
            }
            catch (Exception ex)
            {
                status = ex is FileNotFoundException || ex is DirectoryNotFoundException ? HttpStatusCode.NotFound : ex is IOException ? HttpStatusCode.Conflict : HttpStatusCode.InternalServerError;
                answer = new ValueAnswer { Value = ex.Message };
            }
            try
            {
                var bytes = answer as byte[] ?? (answer == null ? new byte[0] : OrionClient.ToJson(answer));
                context.Response.StatusCode = (int)status;
                context.Response.ContentType = answer is byte[] ? "application/octet-stream" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("NAS stand-in answer: " + ex.Message);
            }
        }

        private object Route(string method, string route, HttpListenerRequest request, byte[] body)
        {
            Func<string, string> q = key => request.QueryString[key];
            switch (method + " " + route)
            {
                // --- device ---
                case "GET " + OrionPaths.Login:
                    return CurrentDeviceUser(Authenticate(request));
                case "GET " + OrionPaths.System:
                    Authenticate(request);
                    return new SystemInformation { ModelName = Settings.ModelName, SerialNumber = Settings.SerialNumber, Name = Settings.Name, FirmwareVersion = Settings.FirmwareVersion };
                case "GET " + OrionPaths.Storage:
                    Authenticate(request);
                    return new StorageUsage { Size = Settings.CapacityBytes, Usage = FolderSize(new DirectoryInfo(SharesRoot)) };
                case "GET " + OrionPaths.Users:
                    return Accounts;
                case "GET " + OrionPaths.UserInfo:
                    Authenticate(request);
                    return FindUser(q("user"));
                case "GET " + OrionPaths.Shares:
                    Authenticate(request);
                    State.Shares.ForEach(s => s.Size = FolderSize(new DirectoryInfo(Path.Combine(SharesRoot, s.ShareName))));
                    return State.Shares.ToArray();
                case "POST " + OrionPaths.Shares:
                    return CreateShare(Authenticate(request), Read<ShareRequest>(body));
                case "GET " + OrionPaths.DeviceUser:
                    return CurrentDeviceUser(Authenticate(request));
                case "PUT " + OrionPaths.DeviceUser:
                    return SetDeviceUser(Authenticate(request), Read<DeviceUserRequest>(body));
                case "DELETE " + OrionPaths.DeviceUser:
                    State.DeviceUsers.Remove(RequireDeviceUser(Authenticate(request)));
                    State.Save();
                    return null;
                case "GET " + OrionPaths.DeviceUsers:
                    return ListDeviceUsers(Authenticate(request), q("username"));
                case "POST " + OrionPaths.DeviceUserDac:
                    return NewDeviceUser(Authenticate(request).User.UserName, "sync", null, false);
                case "POST " + OrionPaths.DeviceUserWeb:
                    return CreateWebUser(Authenticate(request), Read<DeviceUserRequest>(body));
                case "GET " + OrionPaths.DirListing:
                    return List(Resolve(Authenticate(request), q("path"), false), q("hidden") == bool.TrueString, q("pattern"));
                case "POST " + OrionPaths.DirListing:
                    Directory.CreateDirectory(Resolve(Authenticate(request), q("path"), true));
                    return null;
                case "GET " + OrionPaths.DirInfo:
                    return Info(Resolve(Authenticate(request), q("path"), false), true);
                case "GET " + OrionPaths.FileInfo:
                    return Info(Resolve(Authenticate(request), q("path"), false), false);
                case "DELETE " + OrionPaths.Item:
                    Delete(Resolve(Authenticate(request), q("path"), true));
                    return null;
                case "POST " + OrionPaths.Move:
                    var caller = Authenticate(request);
                    Move(Resolve(caller, q("path"), true), Resolve(caller, q("to"), true), q("overwrite") == bool.TrueString);
                    return null;
                case "POST " + OrionPaths.Modified:
                    SetModified(Resolve(Authenticate(request), q("path"), true), long.Parse(q("time")));
                    return null;
                case "GET " + OrionPaths.Range:
                    return ReadRange(Resolve(Authenticate(request), q("path"), false), long.Parse(q("offset")), int.Parse(q("count")));
                case "PUT " + OrionPaths.Range:
                    WriteRange(Resolve(Authenticate(request), q("path"), true), long.Parse(q("offset")), body);
                    return null;
                case "GET " + OrionPaths.DownloadUrl:
                    Resolve(Authenticate(request), q("path"), false);
                    return new ValueAnswer { Value = string.Format("{0}{1}?path={2}&token={3}", Settings.BaseUrl, OrionPaths.Download, Uri.EscapeDataString(q("path")), Sign(q("path"))) };
                case "GET " + OrionPaths.Download:
                    return Download(q("path"), q("token"));
                case "POST " + OrionPaths.PublicLinkShare:
                    return CreateLinkShare(Authenticate(request), Read<DeviceUserRequest>(body));
                case "POST " + OrionPaths.Links:
                    return CreateLinks(Authenticate(request), Read<SendLinks>(body));

                // --- portal ---
                case "POST " + OrionPaths.Account:
                    var account = Read<AccountRequest>(body);
                    string password;
                    if (account.Email == null || !PortalAccounts.TryGetValue(account.Email, out password) || password != account.Password)
                    {
                        throw new HttpError(HttpStatusCode.Unauthorized, "Unknown account or wrong password.");
                    }
                    return account;
                case "POST " + OrionPaths.Activate:
                    return Activate(Read<AccountRequest>(body).Dac);
                case "GET " + OrionPaths.PortalDeviceUser:
                    return new DeviceUser { DeviceUserId = RequireDeviceUser(Authenticate(request)).DeviceUserId, Device = ThisDevice() };
                case "POST " + OrionPaths.ShareEvent:
                    Record(route, request, body);
                    return new ValueAnswerSeuuid { seuuid = Guid.NewGuid().ToString("N") };
                case "POST " + OrionPaths.Email:
                    Record(route, request, body);
                    return null;
            }
            throw new HttpError(HttpStatusCode.NotFound, "No route " + method + " " + route);
        }

        private static T Read<T>(byte[] body)
        {
            if (body.Length == 0)
            {
                throw new HttpError(HttpStatusCode.BadRequest, "A JSON body is needed.");
            }
            return OrionClient.FromJson<T>(body);
        }

        #endregion

        #region Users and device users

        /// <summary> Checks the Basic credentials: a device user id with its auth code, or a user name with its password. </summary>
        private Caller Authenticate(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic "))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                var secret = pair.Length > 1 ? pair[1] : string.Empty;
                var deviceUser = State.DeviceUsers.FirstOrDefault(d => d.DeviceUserId == pair[0] && d.DeviceUserAuthCode == secret && d.Active == "true");
                if (deviceUser != null)
                {
                    return new Caller { User = FindUser(deviceUser.UserName), DeviceUser = deviceUser };
                }
                string password;
                if (Passwords.TryGetValue(pair[0], out password) && password == secret)
                {
                    return new Caller { User = FindUser(pair[0]) };
                }
            }
            throw new HttpError(HttpStatusCode.Unauthorized, "Wrong user or password.");
        }

        private User FindUser(string idOrName)
        {
            var user = Accounts.FirstOrDefault(u => string.Equals(u.UserId, idOrName, StringComparison.OrdinalIgnoreCase) || string.Equals(u.UserName, idOrName, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new HttpError(HttpStatusCode.NotFound, "No user " + idOrName);
            }
            return user;
        }

        private static DeviceUserInfo RequireDeviceUser(Caller caller)
        {
            if (caller.DeviceUser == null)
            {
                throw new HttpError(HttpStatusCode.Unauthorized, "Device user credentials are needed.");
            }
            return caller.DeviceUser;
        }

        private static DeviceUserInfo CurrentDeviceUser(Caller caller)
        {
            return caller.DeviceUser ?? new DeviceUserInfo { UserId = caller.User.UserId, UserName = caller.User.UserName, Active = "true" };
        }

        private DeviceUserInfo NewDeviceUser(string userName, string type, string email, bool active)
        {
            var random = new Random();
            var deviceUser = new DeviceUserInfo
            {
                DeviceUserId = random.Next(10000000, 99999999).ToString(),
                DeviceUserAuthCode = Guid.NewGuid().ToString("N"),
                UserId = userName,
                UserName = userName,
                Type = type,
                Email = email,
                Active = active ? "true" : "false",
                DeviceRegDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
                DAC = active ? null : random.Next(10000000, 99999999).ToString(),
                DACExpiration = active ? null : DateTime.UtcNow.AddDays(2).ToString("yyyy-MM-dd HH:mm:ss"),
                EnableWanAccess = "true"
            };
            State.DeviceUsers.Add(deviceUser);
            State.Save();
            return deviceUser;
        }

        private object SetDeviceUser(Caller caller, DeviceUserRequest change)
        {
            var deviceUser = RequireDeviceUser(caller);
            deviceUser.Type = change.Type;
            deviceUser.Name = change.Name;
            deviceUser.Application = change.Application;
            State.Save();
            return deviceUser;
        }

        private DeviceUserInfo[] ListDeviceUsers(Caller caller, string userName)
        {
            if (string.IsNullOrEmpty(userName) && !caller.User.IsAdmin)
            {
                userName = caller.User.UserName;
            }
            return State.DeviceUsers.Where(d => string.IsNullOrEmpty(userName) || string.Equals(d.UserName, userName, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary> A web user per email and user account; a second one is refused with 403. </summary>
        private object CreateWebUser(Caller caller, DeviceUserRequest request)
        {
            var userName = string.IsNullOrEmpty(request.UserName) ? caller.User.UserName : FindUser(request.UserName).UserName;
            if (State.DeviceUsers.Any(d => d.Type == "webuser" && d.Email == request.Email && d.UserName == userName))
            {
                throw new HttpError(HttpStatusCode.Forbidden, "A web user for " + request.Email + " exists.");
            }
            var webUser = NewDeviceUser(userName, "webuser", request.Email, true);
            webUser.Name = request.Name;
            State.Save();
            return webUser;
        }

        #endregion

        #region Portal

        private object Activate(string dac)
        {
            var deviceUser = State.DeviceUsers.FirstOrDefault(d => d.Active == "false" && d.DAC == dac && !string.IsNullOrEmpty(dac));
            if (deviceUser == null)
            {
                throw new HttpError(HttpStatusCode.NotFound, "Unknown activation code.");
            }
            deviceUser.Active = "true";
            deviceUser.DAC = null;
            State.Save();
            return new DeviceUserActivation { DeviceUserId = deviceUser.DeviceUserId, DeviceUserAuth = deviceUser.DeviceUserAuthCode };
        }

        /// <summary> This server's addresses (http, and https when it has a port) as the device's local ones; no remote address. </summary>
        private RemoteDevice ThisDevice()
        {
            return new RemoteDevice
            {
                Name = Settings.Name,
                FriendlyName = Settings.Name,
                SerialNumber = Settings.SerialNumber,
                TypeName = Settings.ModelName,
                LocalIp = Settings.Address,
                LocalHttpPort = Settings.Port,
                LocalDnsName = Settings.Address,
                LocalHttpsPort = Settings.HttpsPort,
                ServerDomain = "localhost",
                UserSubDomain = "local",
                Connection = 0
            };
        }

        private void Record(string route, HttpListenerRequest request, byte[] body)
        {
            var line = string.Format("{0:o}\t{1}{2}\t{3}{4}", DateTime.UtcNow, route, request.Url.Query, Encoding.UTF8.GetString(body), Environment.NewLine);
            File.AppendAllText(Path.Combine(Settings.DataFolder, "portal.log"), line);
        }

        #endregion

        #region Shares and links

        private object CreateShare(Caller caller, ShareRequest request)
        {
            if (string.IsNullOrEmpty(request.ShareName) || request.ShareName.IndexOfAny(new[] { '/', '\\', '.' }) == 0 || State.FindShare(request.ShareName) != null)
            {
                throw new HttpError(HttpStatusCode.Conflict, "Share exists or has no name.");
            }
            var user = FindUser(string.IsNullOrEmpty(request.UserName) ? caller.User.UserName : request.UserName);
            var share = new Share
            {
                ShareName = request.ShareName,
                Description = request.Description,
                PublicAccess = request.PublicAccess,
                RemoteAccess = request.RemoteAccess,
                MediaServing = request.MediaServing,
                ShareAccesses = new[] { new ShareAccess { UserId = user.UserId, UserName = user.UserName, Access = "RW" } }
            };
            Directory.CreateDirectory(Path.Combine(SharesRoot, share.ShareName));
            State.Shares.Add(share);
            State.Save();
            return share;
        }

        private string Sign(string value)
        {
            using (var hmac = new HMACSHA256(Secret))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)), 0, 16).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        private object CreateLinkShare(Caller caller, DeviceUserRequest request)
        {
            State.LinkShares[request.Name] = string.IsNullOrEmpty(request.DeviceUserId) ? RequireDeviceUser(caller).DeviceUserId : request.DeviceUserId;
            State.Save();
            return new ValueAnswer { Value = Sign(request.Name) };
        }

        private object CreateLinks(Caller caller, SendLinks body)
        {
            foreach (var link in body.Links ?? new List<SendLink>())
            {
                var linkShare = (link.LinkPath ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (linkShare == null || !State.LinkShares.ContainsKey(linkShare))
                {
                    throw new HttpError(HttpStatusCode.NotFound, "No public link share for " + link.LinkPath);
                }
                Resolve(caller, link.TargetPath, false);
                State.Links[link.LinkPath] = link.TargetPath;
            }
            State.Save();
            return null;
        }

        /// <summary> A file, or a folder's listing, for a signed path or for a link of a public link share with its hmac. </summary>
        private object Download(string path, string token)
        {
            string target;
            var linkShare = (path ?? string.Empty).Split('/').FirstOrDefault(s => s.Length > 0);
            if (State.Links.TryGetValue(path ?? string.Empty, out target) && token == Sign(linkShare))
            {
                path = target;
            }
            else if (token != Sign(path))
            {
                throw new HttpError(HttpStatusCode.Forbidden, "Bad token.");
            }
            var local = Resolve(new Caller { User = new User { IsAdmin = true } }, path, false);
            return Directory.Exists(local) ? (object)List(local, false, null) : File.ReadAllBytes(local);
        }

        #endregion

        #region Files and folders

        /// <summary> The local path of a device path "/Share/a/b" that the caller may reach (write: needs RW); "/" is the shares folder. </summary>
        private string Resolve(Caller caller, string path, bool write)
        {
            var segments = (path ?? string.Empty).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == "." || s == ".."))
            {
                throw new HttpError(HttpStatusCode.BadRequest, "Bad path " + path);
            }
            if (segments.Length == 0)
            {
                // "/": the device root, whose folders are the shares; it cannot be changed.
                if (write)
                {
                    throw new HttpError(HttpStatusCode.Forbidden, "The device root cannot be changed.");
                }
                return SharesRoot;
            }
            var share = State.FindShare(segments[0]);
            if (share == null)
            {
                throw new HttpError(HttpStatusCode.NotFound, "No share " + segments[0]);
            }
            var access = (share.ShareAccesses ?? new ShareAccess[0]).FirstOrDefault(a => string.Equals(a.UserName, caller.User.UserName, StringComparison.OrdinalIgnoreCase));
            if (!share.PublicAccess && !caller.User.IsAdmin && (access == null || (write && access.Access != "RW")))
            {
                throw new HttpError(HttpStatusCode.Forbidden, "No access to " + share.ShareName);
            }
            segments[0] = share.ShareName;
            return Path.Combine(SharesRoot, Path.Combine(segments));
        }

        /// <summary> The device path of a local path under the shares folder. </summary>
        private string DevicePath(string local)
        {
            return "/" + local.Substring(SharesRoot.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
        }

        private MetaDirectoryInfo Info(string local, bool directory)
        {
            if (directory ? !Directory.Exists(local) : !File.Exists(local))
            {
                throw new HttpError(HttpStatusCode.NotFound, "Not found.");
            }
            return Describe(directory ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local));
        }

        private MetaDirectoryInfo Describe(FileSystemInfo item)
        {
            var file = item as FileInfo;
            var info = file != null ? new MetaFileInfo { Size = (ulong)file.Length } : new MetaDirectoryInfo();
            info.Name = item.Name;
            info.Path = DevicePath(item.FullName);
            info.Modified = item.LastWriteTimeUtc;
            info.Created = item.CreationTimeUtc;
            return info;
        }

        private DirListing List(string local, bool includeHidden, string pattern)
        {
            var folder = new DirectoryInfo(local);
            if (!folder.Exists)
            {
                throw new HttpError(HttpStatusCode.NotFound, "No folder.");
            }
            pattern = string.IsNullOrEmpty(pattern) ? "*" : pattern;
            Func<FileSystemInfo, bool> shown = i => includeHidden || !i.Name.StartsWith(".");
            return new DirListing
            {
                Directories = folder.GetDirectories(pattern).Where(shown).Select(d => Describe(d)).ToArray(),
                Files = folder.GetFiles(pattern).Where(shown).Select(f => (MetaFileInfo)Describe(f)).ToArray()
            };
        }

        private static ulong FolderSize(DirectoryInfo folder)
        {
            return folder.Exists ? (ulong)folder.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length) : 0;
        }

        private static void Delete(string local)
        {
            if (Directory.Exists(local))
            {
                Directory.Delete(local, true);
            }
            else if (File.Exists(local))
            {
                File.Delete(local);
            }
            else
            {
                throw new HttpError(HttpStatusCode.NotFound, "Not found.");
            }
        }

        private static void Move(string local, string target, bool overwrite)
        {
            var isFolder = Directory.Exists(local);
            if (!isFolder && !File.Exists(local))
            {
                throw new HttpError(HttpStatusCode.NotFound, "Not found.");
            }
            if (Directory.Exists(target) || File.Exists(target))
            {
                if (!overwrite)
                {
                    throw new HttpError(HttpStatusCode.Conflict, "Target exists.");
                }
                Delete(target);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (isFolder)
            {
                Directory.Move(local, target);
            }
            else
            {
                File.Move(local, target);
            }
        }

        private static void SetModified(string local, long ms)
        {
            var time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ms);
            if (Directory.Exists(local))
            {
                Directory.SetLastWriteTimeUtc(local, time);
            }
            else
            {
                File.SetLastWriteTimeUtc(local, time);
            }
        }

        private static byte[] ReadRange(string local, long offset, int count)
        {
            using (var stream = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = Math.Min(offset, stream.Length);
                var buffer = new byte[Math.Max(0, Math.Min(count, stream.Length - stream.Position))];
                var read = 0;
                while (read < buffer.Length)
                {
                    read += stream.Read(buffer, read, buffer.Length - read);
                }
                return buffer;
            }
        }

        /// <summary> A write at offset 0 starts the file anew; a later one needs the file to exist. </summary>
        private static void WriteRange(string local, long offset, byte[] data)
        {
            using (var stream = new FileStream(local, offset == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write, FileShare.Read))
            {
                stream.Position = offset;
                stream.Write(data, 0, data.Length);
            }
        }

        #endregion
    }
}
