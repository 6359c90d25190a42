namespace WDManifest
{
    /// <summary>
    /// Kinds of sync conflict. none means no conflict.
    /// </summary>
    public enum ConflictTypes
    {
        none,
        duplicate,
        changed,
        deleted
    }
}
