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
        /// <summary>
        /// How long a close waits for the service. Mono's duplex channels wait out the whole time
        /// (a minute by default) for a message after the session ends, then abort.
        /// </summary>
        internal static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(1);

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
                        ((ICommunicationObject)this).Close(CloseTimeout);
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
