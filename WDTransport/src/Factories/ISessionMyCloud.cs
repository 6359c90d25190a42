namespace WDTransport.Factories
{
    using System;
    using System.Threading;

    /// <summary>
    /// A session on a network storage device.
    /// </summary>
    public interface ISessionMyCloud : ISession, ISessionAuthentication
    {
        /// <summary>The address the device is reached at</summary>
        Uri Url { get; set; }

        /// <summary>Whether the local network is reached through https</summary>
        bool useLanSecure { get; set; }

        /// <summary>How the device is connected (1: through the remote-access relay)</summary>
        uint ConnectionType { get; }

        /// <summary>Cancels a pending connection</summary>
        CancellationToken CancelConnection { get; set; }
    }
}
