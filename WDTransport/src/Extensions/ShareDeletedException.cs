namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The share was deleted.
    /// </summary>
    public class ShareDeletedException : Exception
    {
    }
}
