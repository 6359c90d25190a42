namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// An interface for Storage Info
    /// </summary>
    public interface IStorageInfo
    {
        /// <summary>
        /// Both are unsigned; nothing here requires FreeCapacity not to exceed TotalCapacity.
        /// </summary>
        ulong TotalCapacity { get; }
        ulong FreeCapacity { get; }
    }
}
