namespace WDTransport.Functions
{
    /// <summary>
    /// Reports the progress of a copy between two streams.
    /// </summary>
    /// <typeparam name="TCopied">The type of the count of bytes copied so far</typeparam>
    /// <typeparam name="TTotal">The type of the count of bytes in all</typeparam>
    /// <param name="copied">The bytes copied so far</param>
    /// <param name="total">The bytes in all</param>
    public delegate void CopyProgressDelegate<TCopied, TTotal>(TCopied copied, TTotal total);
}
