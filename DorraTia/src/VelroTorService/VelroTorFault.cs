namespace DorraTia.VelroTorService
{
    /// <summary>
    /// Detail of the service's FaultException&lt;VelroTorFault&gt;; the menu reads only the
    /// fault's message.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VelroTorFault", Namespace="http://schemas.datacontract.org/2004/07/VelroTor.Exceptions")]
    public class VelroTorFault
    {
    }
}
