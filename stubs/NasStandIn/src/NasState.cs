// Part of the stand-in for the NAS device and the remote-access portal (see NasServer.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using WDOrionAPI.Common;
using WDOrionAPI.Serializable;

namespace NasStandIn
{
    /// <summary>
    /// What the stand-in keeps in DataFolder/state.json between starts: device users (with the
    /// activation codes still open), the shares' access lists, public link shares and their links.
    /// User accounts and portal accounts come from the settings at each start.
    /// </summary>
    [DataContract]
    public class NasState
    {
        [DataMember(Name = "device_users")]
        public List<DeviceUserInfo> DeviceUsers { get; set; }

        [DataMember(Name = "shares")]
        public List<Share> Shares { get; set; }

        /// <summary> Public link share name → owning device user id. </summary>
        [DataMember(Name = "link_shares")]
        public Dictionary<string, string> LinkShares { get; set; }

        /// <summary> Link path → target path. </summary>
        [DataMember(Name = "links")]
        public Dictionary<string, string> Links { get; set; }

        [IgnoreDataMember]
        public string FileName { get; private set; }

        public static NasState Load(string dataFolder)
        {
            var fileName = Path.Combine(dataFolder, "state.json");
            var state = File.Exists(fileName) ? OrionClient.FromJson<NasState>(File.ReadAllBytes(fileName)) : new NasState();
            state.FileName = fileName;
            state.DeviceUsers = state.DeviceUsers ?? new List<DeviceUserInfo>();
            state.Shares = state.Shares ?? new List<Share>();
            state.LinkShares = state.LinkShares ?? new Dictionary<string, string>();
            state.Links = state.Links ?? new Dictionary<string, string>();
            return state;
        }

        public void Save()
        {
            File.WriteAllBytes(FileName, OrionClient.ToJson(this));
        }

        public Share FindShare(string name)
        {
            return Shares.FirstOrDefault(s => string.Equals(s.ShareName, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
