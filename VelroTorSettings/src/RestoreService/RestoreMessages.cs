namespace VelroTorSettings.RestoreService
{
    /// <summary>
    /// The restore's argument: the service's Tuple&lt;string, string, Guid?&gt; (the version's
    /// transport path, the local path to restore to, the job's id) as its data contract, the
    /// tuple's fields in the System namespace.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TupleOfstringstringNullableOfguidxJG7nVzP", Namespace="http://schemas.datacontract.org/2004/07/System")]
    public partial class TupleOfstringstringNullableOfguidxJG7nVzP
    {
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string m_Item1 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string m_Item2 { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Nullable<System.Guid> m_Item3 { get; set; }
    }

}
