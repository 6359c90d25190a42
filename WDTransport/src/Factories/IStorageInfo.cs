namespace WDTransport.Factories
{
    /// <summary>
    /// The capacity of a session's storage, in bytes.
    /// </summary>
    public interface IStorageInfo
    {
        ulong TotalCapacity { get; }
        ulong FreeCapacity { get; }
    }
}
