namespace WDTransport.Functions
{
    /// <summary>
    /// Reports the progress of a copy into an item.
    /// </summary>
    /// <typeparam name="TItem">The type of the item being copied</typeparam>
    /// <typeparam name="TCopied">The type of the count of bytes copied so far</typeparam>
    /// <typeparam name="TTotal">The type of the count of bytes in all</typeparam>
    /// <param name="item">The item being copied</param>
    /// <param name="copied">The bytes copied so far</param>
    /// <param name="total">The bytes in all</param>
    public delegate void FileCopyProgressDelegate<TItem, TCopied, TTotal>(TItem item, TCopied copied, TTotal total);
}
