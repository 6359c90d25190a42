namespace DorraTia
{
    using System;
    using System.ServiceModel;
    using System.Text.RegularExpressions;
    using DorraTia.VelroTorService;
    using System.Security.Principal;

    public class VelroTorCommunicationEndpoint : VelroTorClient, IDisposable
    {
        public static VelroTorCommunicationEndpoint GetInstance(IVelroTorCallback callback)
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            // Every non-word character and underscore is stripped from the user's SID, so
            // "S-1-5-21-1" becomes "S15211", leaving a single path segment for the pipe address.
            string user = Regex.Replace(id.User.ToString(), @"\W|_", "");
            string endpointString = string.Format("net.pipe://localhost/www.wdc.velrotor/{0}/velrotorservice/", user);
            Uri endpoint = new Uri(endpointString);
            return new VelroTorCommunicationEndpoint(callback, endpoint);
        }

        private VelroTorCommunicationEndpoint(IVelroTorCallback callback, Uri endpoint) : base(new InstanceContext(callback), new NetNamedPipeBinding(), new EndpointAddress(endpoint))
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
