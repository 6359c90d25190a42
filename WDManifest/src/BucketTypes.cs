/*
 * Five size categories that key the per-bucket file counts.
 */
namespace WDManifest
{
    public enum BucketTypes
    {
        LT1MB,
        LT50MB,
        LT100MB,
        LT1GB,
        GT1GB
    }
}
