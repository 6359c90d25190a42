// Part of the stand-in for the NAS device and the remote-access portal (see NasServer.cs).
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace NasStandIn
{
    /// <summary> The links body that a public link share gets: {"links":[{"target_path","link_path"}]}. </summary>
    [DataContract]
    public class SendLinks
    {
        [DataMember(Name = "links")]
        public List<SendLink> Links { get; set; }
    }

    [DataContract]
    public class SendLink
    {
        [DataMember(Name = "target_path")]
        public string TargetPath { get; set; }

        [DataMember(Name = "link_path")]
        public string LinkPath { get; set; }
    }

    /// <summary> The portal's answer to a share_event post. </summary>
    [DataContract]
    public class ValueAnswerSeuuid
    {
        [DataMember(Name = "seuuid")]
        public string seuuid { get; set; }
    }
}
