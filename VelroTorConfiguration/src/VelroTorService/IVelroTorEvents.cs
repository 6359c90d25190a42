namespace VelroTorConfiguration.VelroTorService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName = "VelroTorEvents.IVelroTorEvents")]
    public interface IVelroTorEvents
    {
        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://tempuri.org/IVelroTorEvents/OnDevicesChanged")]
        void OnDevicesChanged();

        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://tempuri.org/IVelroTorEvents/OnSyncPairsChanged")]
        void OnSyncPairsChanged();

        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://tempuri.org/IVelroTorEvents/OnConflicts")]
        void OnConflicts(uint count);

        [System.ServiceModel.OperationContractAttribute(IsOneWay = true, Action = "http://tempuri.org/IVelroTorEvents/OnPing")]
        void OnPing();
    }
}
