namespace WDNotifyVelroTor
{
    using System;
    using System.ServiceModel;
    using VelroTorDataContracts;
    using WDNotifyVelroTor.VelroTorPublishService;

    /// <summary>
    /// Short-lived client of the user's velrotorservice; Dispose closes it, or aborts it when it
    /// has faulted.
    /// </summary>
    public class VelroTorCommunicationEndpoint : VelroTorClient, IDisposable
    {
        public static VelroTorCommunicationEndpoint GetInstance(IVelroTorCallback callback)
        {
            return new VelroTorCommunicationEndpoint(callback, ServiceEndpoint.GetAddress("velrotorservice"));
        }

        private VelroTorCommunicationEndpoint(IVelroTorCallback callback, Uri endpoint) : base(new InstanceContext(callback), ServiceEndpoint.CreateBinding(), new EndpointAddress(endpoint))
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                try
                {
                    if (State != CommunicationState.Faulted)
                        Close();
                    else
                        Abort();
                }
                catch
                {
                    Abort();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
