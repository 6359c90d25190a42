using Xunit;

// The parts' tests start services, stand-ins and SQLite files of their own; they run one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelroTor.Tests
{
    /// <summary>
    /// The update server stand-in's setting for the plug-ins' product (their UpdateSWID, UpdateSWID64 on a 64-bit OS).
    /// </summary>
    internal static class UpdateServerSetting
    {
        internal static readonly string Key = "UpdateServer.LatestVersion." + (System.Environment.Is64BitOperatingSystem ? "VelroTor64" : "VelroTor");
    }
}
