using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace VelroTorConfiguration
{
    /// <summary>
    /// This class is used to create a communicaiton endpoint with the VelroTor service.
    /// </summary>
    public class VelroTorCommunicationEndpoint : VelroTorService.VelroTorClient, IDisposable
    {
        public static VelroTorCommunicationEndpoint GetInstance()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            // Non-word characters are stripped from the SID, so "S-1-5-21-1004" becomes
            // "S15211004", giving each Windows user a separate pipe path.
            string q = Regex.Replace(user.User.ToString(), @"\W|_", "");
            Uri endpoint = new Uri(String.Format(@"net.pipe://localhost/www.norvenor.velrotor/{0}/velrotorservice/", q));
            return new VelroTorCommunicationEndpoint(endpoint);
        }

        private VelroTorCommunicationEndpoint(Uri endpoint) :
            base(new NetNamedPipeBinding(),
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
