using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Text.RegularExpressions;
using VelroTorDataContracts;

namespace VelroTorConfiguration
{
    /// <summary>
    /// This class is used to create a communication endpoint with the VelroTor service.
    /// </summary>
    public class VelroTorCommunicationEndpoint : VelroTorService.VelroTorClient, IDisposable
    {
        public static VelroTorCommunicationEndpoint GetInstance()
        {
            // Each user has a separate service address (ServiceEndpoint).
            Uri endpoint = ServiceEndpoint.GetAddress("velrotorservice");
            return new VelroTorCommunicationEndpoint(endpoint);
        }

        private VelroTorCommunicationEndpoint(Uri endpoint) :
            base(ServiceEndpoint.CreateBinding(),
            new EndpointAddress(endpoint))
        {
            // For now, this class does nothing different from the base class - we use default bindings.
        }

        public void Dispose()
        {
            try
            {
                try
                {
                    // Close on a faulted channel throws, so a faulted channel is aborted instead.
                    if (State != CommunicationState.Faulted)
                        Close();
                    else
                        Abort();
                }
                catch
                {
                    // Close can still throw, for example on timeout; Abort releases the channel
                    // anyway.
                    Abort();
                }
            }
            catch
            {
            }
        }
    }
}
