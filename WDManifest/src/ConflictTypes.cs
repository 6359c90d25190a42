namespace WDManifest
{
    /// <summary>
    /// Kinds of sync conflict. None means no conflict.
    /// </summary>
    public enum ConflictTypes
    {
        None,
        Copy,
        Rename,
        deleted
    }
}
