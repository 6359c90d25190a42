using System;

namespace ObsaVio.DevicePlugin
{
    /// <summary>
    /// A NAS device: where it is reached and, through the remote-access portal, with which device
    /// user token.
    /// </summary>
    public interface INASDeviceModel : IDeviceModel
    {
        #region Properties
        /// <summary>
        /// Gets or sets the device's address: an IP address on the local network, a DNS name when
        /// it is reached through the remote-access portal.
        /// </summary>
        Uri URL { get; set; }

        /// <summary>
        /// Gets the device's model name as the device reports it (its device type id).
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// Gets or sets the remote-access device user id.
        /// </summary>
        string WD2goTokenID { get; set; }

        /// <summary>
        /// Gets or sets the remote-access device user's auth code.
        /// </summary>
        string WD2goTokenAuthCode { get; set; }
        #endregion  // Properties
    }
}
