namespace VelroTorConfiguration.VelroTorService
{
    using System.Runtime.Serialization;
    using WDUtilities;

    /// <summary>
    /// Detail of the service's FaultException&lt;VelroTorFault&gt;: its error code picks the
    /// message shown to the user (Extensions.ToMessage, Log.LogError).
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "VelroTorFault", Namespace = "http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
    public class VelroTorFault
    {
        [DataMember]
        public ErrorString.ErrorCode Error { get; set; }
    }
}
