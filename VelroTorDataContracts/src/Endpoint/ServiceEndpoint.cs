using System;
using System.Configuration;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;

namespace VelroTorDataContracts
{
    /// <summary>
    /// Where the sync service and its clients meet: the binding, the address of a named service
    /// (velrotorservice, notificationservice, restoreservice) for the current user, and the
    /// user's id. Windows uses named pipes; where named pipes are unsupported (Mono), NetTcpBinding
    /// without security on localhost, on the port of the appSettings key "VelroTorServicePort"
    /// plus the service's index in ServiceNames (Mono's listeners cannot share a port).
    /// </summary>
    public static class ServiceEndpoint
    {
        #region constants
        public const String PortKey = "VelroTorServicePort";
        public const int DefaultPort = 8735;
        public const String HostName = "www.wdc.velrotor";
        public static readonly String[] ServiceNames = { "velrotorservice", "notificationservice", "restoreservice" };
        public static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(3);
        #endregion

        #region properties
        /// <summary>
        /// True where WCF named pipes work (the .NET Framework on Windows).
        /// </summary>
        public static Boolean UseNamedPipes
        {
            get { return Type.GetType("Mono.Runtime") == null && Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// The user's SID on Windows, else the user name.
        /// </summary>
        public static String UserId
        {
            get { return UseNamedPipes ? WindowsIdentity.GetCurrent().User.ToString() : Environment.UserName; }
        }

        /// <summary>
        /// The TCP port: the appSettings value, or the default when it is absent or invalid.
        /// </summary>
        public static int Port
        {
            get
            {
                int port;
                if (!int.TryParse(ConfigurationManager.AppSettings[PortKey], out port))
                {
                    port = DefaultPort;
                }
                return port;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Creates the binding for every service and client. Under Mono a client's channel is not
        /// faulted when its service dies, and its next call waits out the send timeout (a minute,
        /// which long operations such as AddSyncDevice or a restore need); a channel that only
        /// subscribes and pings takes PingTimeout, so that a ping to a dead service fails soon.
        /// </summary>
        /// <param name="subscription">True for a channel of Subscribe, Unsubscribe and Ping only</param>
        public static Binding CreateBinding(Boolean subscription = false)
        {
            if (UseNamedPipes)
            {
                return new NetNamedPipeBinding();
            }
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            if (subscription)
            {
                binding.SendTimeout = PingTimeout;
            }
            return binding;
        }

        /// <summary>
        /// Gives the address of a named service for the current user. The user id loses its
        /// non-word characters, so "S-1-5-21-1" becomes "S15211".
        /// </summary>
        /// <param name="serviceName">velrotorservice, notificationservice or restoreservice</param>
        public static Uri GetAddress(String serviceName)
        {
            String user = Regex.Replace(UserId, @"\W|_", "");
            if (UseNamedPipes)
            {
                return new Uri(String.Format("net.pipe://localhost/{0}/{1}/{2}/", HostName, user, serviceName));
            }
            int port = Port + Math.Max(0, Array.IndexOf(ServiceNames, serviceName));
            return new Uri(String.Format("net.tcp://localhost:{0}/{1}/{2}/{3}/", port, HostName, user, serviceName));
        }
        #endregion
    }
}
