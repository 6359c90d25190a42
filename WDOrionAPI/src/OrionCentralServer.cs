using System;
using System.Net;
using WDOrionAPI.Common;
using WDOrionAPI.OrionSDK;
using WDOrionAPI.Serializable;

namespace WDOrionAPI
{
    /// <summary>
    /// Client of the remote-access portal: account sign-in, device activation and the lookup of a
    /// device user's device. Refused credentials raise a WebException with status 401.
    /// </summary>
    public class OrionCentralServer : OrionClient
    {
        private string _user;
        private string _secret;

        /// <summary> url is the portal's address (a bare host is taken as https); brand names the portal's look. </summary>
        public OrionCentralServer(string url, string brand) : base(url, 100000)
        {
            Brand = brand;
        }

        public string Brand { get; private set; }

        protected override string CredentialUser { get { return _user; } }
        protected override string CredentialSecret { get { return _secret; } }

        /// <summary> Checks a remote-access account's email and password. </summary>
        public void AuthenticateWD2goAccount(string email, string password)
        {
            Call<AccountRequest>("POST", BuildUri(OrionPaths.Account), new AccountRequest { Email = email, Password = password, Brand = Brand });
        }

        /// <summary> Exchanges a device activation code for the device user it stands for. </summary>
        public DeviceUserActivation ActivateDevice(string dac)
        {
            return Call<DeviceUserActivation>("POST", BuildUri(OrionPaths.Activate), new AccountRequest { Dac = dac, Brand = Brand });
        }

        /// <summary> The device user with its device's addresses, for its id and auth code. </summary>
        public DeviceUser DeviceUser(string deviceUserId, string deviceUserAuthCode)
        {
            _user = deviceUserId;
            _secret = deviceUserAuthCode;
            return Call<DeviceUser>("GET", BuildUri(OrionPaths.PortalDeviceUser));
        }
    }
}
