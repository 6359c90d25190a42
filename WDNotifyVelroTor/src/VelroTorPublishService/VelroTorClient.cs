namespace WDNotifyVelroTor.VelroTorPublishService
{
    using System.ServiceModel;
    using VelroTorDataContracts.SyncInfo;

    /// <summary>
    /// Duplex client of IVelroTor with the one member the notifier reads.
    /// </summary>
    public class VelroTorClient : DuplexClientBase<IVelroTor>
    {
        public VelroTorClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        public UserPreferences UserSettings
        {
            get
            {
                return base.Channel.get_UserSettings();
            }
        }
    }
}
