namespace WDTransport.Orion
{
    using WDTransport.Factories;

    /// <summary>
    /// The capacity of the device's volume, as it was when read.
    /// </summary>
    public class OrionStorageInfo : IStorageInfo
    {
        public OrionStorageInfo(ulong total, ulong used)
        {
            TotalCapacity = total;
            FreeCapacity = used < total ? total - used : 0;
        }

        public ulong TotalCapacity { get; private set; }
        public ulong FreeCapacity { get; private set; }
    }
}
