/*
 * Host categories used as dictionary keys for per-host counts and bytes.
 */
namespace WDManifest
{
    public enum HostTypes
    {
        Local,
        RemotePortForwarding,
        RemoteRelay,
        Unknown,
        LAN,
        WAN,
        PublicInternet
    }
}
