namespace WDOrionAPI.OrionSDK
{
    /// <summary>
    /// The routes of the plain JSON-over-HTTP protocol that this library speaks with a device and
    /// with the remote-access portal. Requests carry their credentials as HTTP Basic
    /// authorization (device user id and auth code, or user name and password); a refused
    /// credential answers 401, a missing item 404. Paths on the device are '/'-separated and begin
    /// with the share name.
    /// </summary>
    public static class OrionPaths
    {
        #region Device
        public const string Login = "api/login";
        public const string System = "api/system";
        public const string Storage = "api/storage";
        public const string Users = "api/users";
        public const string UserInfo = "api/users/info";
        public const string Shares = "api/shares";
        public const string DeviceUser = "api/deviceuser";
        public const string DeviceUsers = "api/deviceusers";
        public const string DeviceUserDac = "api/deviceuser/dac";
        public const string DeviceUserWeb = "api/deviceuser/web";
        public const string DirListing = "api/dir";
        public const string DirInfo = "api/dirinfo";
        public const string FileInfo = "api/fileinfo";
        public const string Item = "api/item";
        public const string Move = "api/move";
        public const string Range = "api/range";
        public const string Modified = "api/modified";
        public const string DownloadUrl = "api/downloadurl";
        public const string Download = "api/download";
        public const string PublicLinkShare = "api/publiclinkshare";
        public const string Links = "api/links";
        #endregion

        #region Portal
        public const string Account = "portal/account";
        public const string PortalDeviceUser = "portal/deviceuser";
        public const string Activate = "portal/activate";
        public const string ShareEvent = "api/1.0/rest/share_event";
        public const string Email = "api/1.0/rest/email";
        #endregion
    }
}
