namespace VelroTorDataContracts.DeviceInfo
{
    /// <summary>
    /// The kind of a directory listing
    /// </summary>
    public enum DirType
    {
        /// <summary>
        /// Values are explicit, so the numbers stay stable if members are reordered.
        /// </summary>
        Changed = 0,
        Deleted = 1,
        Main = 2,
    }
}
