namespace WDManifest
{
    /// <summary>
    /// Size ranges for counting transferred files. The names give the upper bounds.
    /// </summary>
    public enum BucketTypes
    {
        lessThan1MB,
        lessThan50MB,
        lessThan100MB,
        lessThan1GB,
        greatThan1GB
    }
}
