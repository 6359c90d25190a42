namespace DorraTia
{
    using System;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using DorraTia.VelroTorService;
    using System.Security.Principal;
    using VelroTorDataContracts;

    public class VelroTorCommunicationEndpoint : VelroTorClient, IDisposable
    {
        /// <summary>
        /// How long a close waits for the service. Mono's duplex channels wait out the whole time
        /// (a minute by default) for a message after the session ends, then abort.
        /// </summary>
        internal static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(1);

        public static VelroTorCommunicationEndpoint GetInstance(IVelroTorCallback callback)
        {
            Uri endpoint = ServiceEndpoint.GetAddress("velrotorservice");
            return new VelroTorCommunicationEndpoint(callback, endpoint);
        }

        private VelroTorCommunicationEndpoint(IVelroTorCallback callback, Uri endpoint) : base(new InstanceContext(callback), ServiceEndpoint.CreateBinding(), new EndpointAddress(endpoint))
        {

        }

        #region IDisposable Members

        public void Dispose()
        {
            // Abort can throw as well; the outer catch keeps Dispose from ever throwing.
            try
            {
                try
                {
                    // Close on a faulted channel throws, so a faulted channel is only aborted.
                    // Close can also fail on a channel that faults while closing, which falls to
                    // Abort below.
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
