/*
 * Emails a share invitation for local files that lie inside one of the user's synced device
 * folders. Send reads urlParameters, whose getter does all the network work in a fixed order: it
 * loads user settings, picks the device whose sync pair holds the first item's folder, logs in to
 * that device, resolves web-user credentials, creates a public link share with one link per item,
 * and registers a share event to get its id. The getter then returns the query parameters built
 * from that state, and Send posts one email request per recipient. The steps hand data to each
 * other only through instance properties and the static LocalPath, RemotePath and Share, so they
 * must run in this order.
 */
using VelroTorDataContracts.DeviceInfo;
using VelroTorDataContracts.SyncInfo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using VelroTorConfiguration;

namespace WDSyncUI
{
    class SendEmailRequest
    {
        private const string commandPath = "/api/1.0/rest/email";
        
        private readonly string Recipient;
        private readonly string Subject;
        private readonly string Message;
        /// <summary>
        /// Full local paths. AddLinks removes LocalPath.Length characters from each one, so every
        /// item must start with the local path of the sync pair matched for the first item.
        /// </summary>
        private readonly IEnumerable<string> Items;

        private string _serverAddress;
        private string _webfilesServerAddress;

        /// <summary>
        /// Replaced with a new dictionary on every read of urlParameters.
        /// </summary>
        Dictionary<string, string> parameters;
        
        public SendEmailRequest(string recipient, string subject, string message, IEnumerable<string> items)
        {
            this.Recipient = recipient;
            this.Subject = subject;
            this.Message = message;
            this.Items = items;
        }

        /// <summary>
        /// These are static, so all instances share them. They hold the last sync pair matched by
        /// IsSyncedToDevice, and AddLinks reads LocalPath and RemotePath from here.
        /// </summary>
        private static string LocalPath { get; set; }
        private static string RemotePath { get; set; }
        private static string Share { get; set; }

        /// <summary>
        /// Checks whether the folder lies within one of the device's sync pairs
        /// </summary>
        internal static bool IsSyncedToDevice(VelroTorDevice device, string folderPath)
        {
            List<SyncPair> syncPairList = device.SyncPairs;

            // A separator is appended before the case-insensitive prefix test so that sibling
            // folders do not match. For example, "C:\Sync" becomes "C:\Sync\", which matches
            // "C:\Sync\Docs\" but not "C:\SyncOld\". The loop stops at the first matching pair.
            foreach (SyncPair syncPair in syncPairList)
            {
                var localPath = syncPair.LocalDisplayPath;
                if (!localPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    localPath += Path.DirectorySeparatorChar;
                }

                if (folderPath.StartsWith(localPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    //derive local path
                    LocalPath = syncPair.LocalDisplayPath;
                    RemotePath = syncPair.RemotePath;
                    // This takes the first non-empty segment of the remote path, e.g.
                    // "/Public/Docs" gives "Public".
                    Share = syncPair.RemotePath.Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                    return true;
                }
            }

            return false;
        }

        private string Server { get; set; }

        private string device_user_id { get; set; }
        private string device_user_auth { get; set; }
        /// <summary>
        /// Looks up the device user with the given id, then a "webuser" entry with the same user
        /// name and a non-empty email. The credentials are set only when that entry exists;
        /// otherwise they keep their current values. The share event and email bodies send these
        /// credentials.
        /// </summary>
        private void SetWebUserAuth(WDOrionAPI.Orion orion, string deviceuserid)
        {
            if (orion != null)
            {
                var deviceUsers = orion.GetDeviceUsers("");
                var user = deviceUsers.FirstOrDefault(x => x.DeviceUserId == deviceuserid);
                var webuser = deviceUsers.FirstOrDefault(x => x.Type.Equals("webuser", StringComparison.InvariantCultureIgnoreCase) && x.UserName == user.UserName && !string.IsNullOrEmpty(x.Email));

                if (webuser != null)
                {
                    device_user_id = webuser.DeviceUserId;
                    device_user_auth = webuser.DeviceUserAuthCode;
                }
            }
        }

        private string PublicLS_hmac { get; set; }
        private string PublicLS { get; set; }
        /// <summary>
        /// An existing share name is kept. Otherwise a GUID in "N" format (32 hex digits, no
        /// dashes) becomes the name. ShareEvent puts the returned hmac into its path.
        /// </summary>
        private void CreatePublicLS(WDOrionAPI.Orion orion)
        {
            if (string.IsNullOrEmpty(PublicLS))
            {
                PublicLS = Guid.NewGuid().ToString("N");
            }

            PublicLS_hmac = orion.CreatePublicLinkShare(PublicLS, device_user_id);
        }

        private void AddLinks(WDOrionAPI.Orion orion)
        {
            var body = new links_body();
            body.Links = new List<link>();


            foreach (var item in Items)
            {
                // Traced with LocalPath "C:\Sync", RemotePath "/Public/Docs" and item
                // "C:\Sync\a\b.txt": the relative path is "a/b.txt", TargetPath is
                // "/Public/Docs/a/b.txt", and LinkPath is "/<PublicLS>/b.txt".
                var relativePath = item.Substring(LocalPath.Length).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                
                var remoteRoot = RemotePath.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

                var TargetPath = $"{Path.AltDirectorySeparatorChar}{remoteRoot}{Path.AltDirectorySeparatorChar}{relativePath}";
                var file = item.Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Last();
                var LinkPath = $"{Path.AltDirectorySeparatorChar}{PublicLS}{Path.AltDirectorySeparatorChar}{file}";

                body.Links.Add(new link() { LinkPath = LinkPath, TargetPath = TargetPath });
            }

            {
                var stream = new MemoryStream();
                SetObjectJson(stream, body);

                // Writing leaves the stream position at the end, so it is rewound to let
                // CreateLinks read the JSON from its first byte.
                stream.Seek(0, SeekOrigin.Begin);
                orion.CreateLinks(stream);
            }
        }

        private string ShareEventID { get; set; }

        private string ServerAddress
        {
            get
            {
                return _serverAddress;
            }
            set
            {
                _serverAddress = value;
                if (!_serverAddress.Contains(@"://"))
                {
                    _serverAddress = @"https://" + _serverAddress;
                }
                if (!_serverAddress.EndsWith(@"/"))
                {
                    _serverAddress = _serverAddress + @"/";
                }
            }
        }
        private string WebFilesServerAddress
        {
            get
            {
                return _webfilesServerAddress;
            }
            set
            {
                _webfilesServerAddress = value;
                if (!_webfilesServerAddress.Contains(@"://"))
                {
                    _webfilesServerAddress = @"https://" + _webfilesServerAddress;
                }
                if (!_webfilesServerAddress.EndsWith(@"/"))
                {
                    _webfilesServerAddress = _webfilesServerAddress + @"/";
                }
            }
        }

        /// <summary>
        /// Needs ServerAddress, the web-user credentials and PublicLS with its hmac set first. It
        /// posts the body as JSON and stores the returned seuuid in ShareEventID.
        /// HttpWebRequest.GetResponse throws a WebException for an error status, so a failed
        /// registration propagates to the caller.
        /// </summary>
        private void ShareEvent()
        {
            //receive seuuid
            var body = new share_event_body()
            {
                DeviceUserID = device_user_id,
                DeviceUserAuth = device_user_auth,
                Name = PublicLS,
                Path = $"/{PublicLS}/?hmac={PublicLS_hmac}",
                Protocol = "https",
            };

            var uri = $"{ServerAddress}api/1.0/rest/share_event";

            var request = WebRequest.Create(uri) as HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/json";

            using (Stream stream = request.GetRequestStream())
            {
                SetObjectJson(stream, body);
            }

            share_event_response shareEventRes = null;

            using (WebResponse response = request.GetResponse())
            {
                var ser = new DataContractJsonSerializer(typeof(share_event_response));
                shareEventRes = (share_event_response)ser.ReadObject(response.GetResponseStream());
            }

            ShareEventID = shareEventRes.seuuid;
        }

        /// <summary>
        /// Thin DataContractJsonSerializer wrappers. SetObjectJson neither rewinds nor closes the
        /// stream, so AddLinks rewinds its memory stream and the request streams are disposed by
        /// their using blocks.
        /// </summary>
        internal static T GetObjectJson<T>(Stream json)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            return (T)ser.ReadObject(json);
        }

        internal static void SetObjectJson<T>(Stream json, T obj)
        {
            var ser = new DataContractJsonSerializer(typeof(T));
            ser.WriteObject(json, obj);
        }

        private VelroTorDevice Device { get; set; }

        /// <summary>
        /// Each read repeats the whole login, link-share and share-event sequence, and Send reads
        /// it once. When the first item is missing or empty, the getter returns an empty
        /// dictionary, makes no network calls and leaves ServerAddress unset.
        /// </summary>
        private Dictionary<string, string> urlParameters
        {
            get
            {
                parameters = new Dictionary<string, string>();

                var item = Items.FirstOrDefault();

                if (!string.IsNullOrEmpty(item))
                {
                    parameters.Add("REQUESTOR_URL_WD2GO", "http://www.portal.example");

                    parameters.Add("REQUESTOR_TEXT_CUSTOM_MESSAGE", this.Message);

                    using (var host = VelroTorConfiguration.VelroTorCommunicationEndpoint.GetInstance())
                    {
                        var userSettings = host.UserSettings;
                        // Assigning through the properties normalizes both addresses.
                        ServerAddress = userSettings.WD2goUrl;
                        WebFilesServerAddress = userSettings.WebFilesUrl;

                        var deviceList = userSettings.SyncDevices;

                        var folderPath = Path.GetDirectoryName(item);

                        // A trailing separator makes a folder that is itself a sync root pass
                        // IsSyncedToDevice's prefix test.
                        if (!folderPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                            folderPath += Path.DirectorySeparatorChar;
                        }
                        // Calling IsSyncedToDevice for each device until one matches also sets the
                        // static LocalPath, RemotePath and Share as a side effect.
                        Device = deviceList.FirstOrDefault(x => IsSyncedToDevice(x, folderPath));

                        using (WDOrionAPI.OrionCentralServer central = new WDOrionAPI.OrionCentralServer(userSettings.WD2goUrl, userSettings.WD2goBrand))
                        {
                            // The central server turns the stored device-user credentials into
                            // device details, including the local and remote host names and ports
                            // used below.
                            var user = central.DeviceUser(Device.VelroTorDeviceUser.User, Device.VelroTorDeviceUser.Password);

                            Server = user.Device.ServerDomain;

                            string discoverUrl = String.Format(@"https://{0}:{1}", user.Device.LocalDnsName, user.Device.LocalHttpsPort);

                            var orion = WDOrionAPI.Orion.CreateInstanceById(Device.Type.LocalDiscoverType, discoverUrl, 300000);

                            // Login is tried first on the local DNS name and port. Any exception
                            // triggers one retry on the remote DnsName and HttpsPort, and an
                            // exception from that retry propagates.
                            try
                            {
                                orion.DeviceUserID = Device.VelroTorDeviceUser.User;
                                orion.DeviceUserAuthCode = Device.VelroTorDeviceUser.Password;
                                orion.Login(null);
                            }
                            catch (Exception)
                            {
                                discoverUrl = String.Format(@"https://{0}:{1}", user.Device.DnsName, user.Device.HttpsPort);
                                orion = WDOrionAPI.Orion.CreateInstanceById(Device.Type.LocalDiscoverType, discoverUrl, 300000);
                                orion.DeviceUserID = Device.VelroTorDeviceUser.User;
                                orion.DeviceUserAuthCode = Device.VelroTorDeviceUser.Password;
                                orion.Login(null);
                            }

                            // The order matters. CreatePublicLS passes device_user_id, AddLinks
                            // needs PublicLS, and ShareEvent needs both the credentials and the
                            // hmac.
                            SetWebUserAuth(orion, Device.VelroTorDeviceUser.User);

                            CreatePublicLS(orion);

                            AddLinks(orion);

                            ShareEvent();
                        }

                        // Only backslashes are trimmed, so the "/" added by the setter stays.
                        parameters.Add("REQUESTOR_URL_WEBFILES", WebFilesServerAddress.TrimEnd("\\".ToCharArray()));
                        parameters.Add("REQUESTOR_URL_PARAM_PUBLIC_SEUUID", $"seuuid={ShareEventID}");
                        parameters.Add("REQUESTOR_URL_PARAM_PUBLIC_NAME", $"name={PublicLS}");

                        // Keys are numbered from 1 in item order: the second item adds
                        // REQUESTOR_TEXT_CONTENT_2_NAME with its last path segment and
                        // REQUESTOR_URL_CONTENT_2 with its download URL.
                        int index = 1;
                        foreach (var itemPath in Items)
                        {
                            var pathSegments = itemPath.Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            var name = pathSegments.LastOrDefault();
                            var REQUESTOR_TEXT_CONTENT_KEY = $"REQUESTOR_TEXT_CONTENT_{index}_NAME";
                            var download_url = host.GetDownloadURL(Device, itemPath, true);
                            var REQUESTOR_URL_CONTENT_KEY = $"REQUESTOR_URL_CONTENT_{index}";

                            parameters.Add(REQUESTOR_TEXT_CONTENT_KEY, name);
                            parameters.Add(REQUESTOR_URL_CONTENT_KEY, download_url);

                            index++;
                        }
                    }
                }
                return parameters;
            }
        }

        /// <summary>
        /// Joins pairs as key=value separated by "&amp;". Only values go through EscapeDataString;
        /// the final replacements then cover parentheses, "!" and "'" across the whole string. For
        /// example, ("name", "a b(1)") gives "name=a%20b%281%29".
        /// </summary>
        internal static string BuildParameters(IEnumerable<KeyValuePair<string, string>> pairs)
        {
            var builder = new StringBuilder();

            foreach (var pair in pairs)
            {
                if (builder.Length != 0)
                    builder.Append('&');

                builder.AppendFormat("{0}={1}", pair.Key, System.Uri.EscapeDataString(pair.Value));
            }

            return builder.ToString()
                .Replace("(", "%28")
                .Replace(")", "%29")
                .Replace("!", "%21")
                .Replace("'", "%27");
        }

        public void Send()
        {
            // Reading urlParameters is what sets ServerAddress and the web-user credentials, so it
            // has to happen before the email bodies are built.
            var parameters = SendEmailRequest.BuildParameters(urlParameters);

            // Recipients are split on spaces, commas and semicolons with empty entries dropped, so
            // "one; two" sends two separate requests with the same query string.
            var recipientSplit = Recipient.Split(" ,;".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            foreach (var recipient in recipientSplit)
            {
                var body = new email_body()
                {
                    DeviceUser = device_user_id,
                    DeviceUserAuth = device_user_auth,
                    TemplateName = "invitation1",
                    To = recipient,
                    AccessDestination = "webfiles",
                    Brand = MirrormanHelper.IsMirrorman?"wdcloud-jp":"webfiles"
                };

                var uri = $"{ServerAddress}api/1.0/rest/email?" + parameters;

                var request = WebRequest.Create(uri) as HttpWebRequest;

                request.Method = "POST";
                request.ContentType = "application/json";

                using (Stream stream = request.GetRequestStream())
                {
                    SetObjectJson(stream, body);
                }


                // The response is only opened and disposed, never read. An error status still
                // surfaces as a WebException here and stops the remaining recipients.
                using (WebResponse response = request.GetResponse())
                {
                }
            }
        }

        /// <summary>
        /// DataMember names set the JSON keys, so this body serializes as
        /// {"template_name":...,"to":...} and so on.
        /// </summary>
        [Serializable]
        [DataContractAttribute]
        public class email_body
        {
            [DataMember(Name = "template_name")]
            public string TemplateName { get; set; }

            [DataMember(Name = "to")]
            public string To { get; set; }

            [DataMember(Name = "device_user_id")]
            public string DeviceUser { get; set; }

            [DataMember(Name = "device_user_auth")]
            public string DeviceUserAuth { get; set; }

            [DataMember(Name = "access_destination")]
            public string AccessDestination { get; set; }

            [DataMember(Name = "brand")]
            public string Brand { get; set; }
        }

        [Serializable]
        [DataContractAttribute]
        public class share_event_body
        {
            [DataMember(Name = "device_user_id")]
            public string DeviceUserID { get; set; }

            [DataMember(Name = "device_user_auth")]
            public string DeviceUserAuth { get; set; }

            [DataMember(Name = "path")]
            public string Path { get; set; }

            [DataMember(Name = "name")]
            public string Name { get; set; }

            [DataMember(Name = "protocol")]
            public string Protocol { get; set; }
        }

        [Serializable]
        [DataContractAttribute]
        public class share_event_response
        {
            /// <summary>
            /// Only seuuid is mapped, and DataContractJsonSerializer ignores the other members of
            /// the response.
            /// </summary>
            [DataMember(Name = "seuuid")]
            public string seuuid { get; set; }
        }

        [Serializable]
        [DataContractAttribute]
        public class link
        {
            [DataMember(Name = "target_path")]
            public string TargetPath { get; set; }

            [DataMember(Name = "link_path")]
            public string LinkPath { get; set; }
        }
        
        [Serializable]
        [DataContractAttribute]
        public class links_body
        {
            /// <summary>
            /// Serialized as a "links" array of objects with target_path and link_path.
            /// </summary>
            [DataMember(Name = "links")]
            public List<link> Links { get; set; }
        }
    }
}
