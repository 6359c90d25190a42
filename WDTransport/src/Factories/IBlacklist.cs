namespace WDTransport.Factories
{
    /// <summary>
    /// Paths that must not be synced.
    /// </summary>
    public interface IBlacklist
    {
        bool IsBlacklisted(string path);
    }
}
