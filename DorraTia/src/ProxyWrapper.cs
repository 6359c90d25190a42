namespace DorraTia
{
    /// <summary>
    /// Status message handler, used by the proxy wrapper to report on status progress.
    /// </summary>
    /// <param name="message">the message to return</param>
    public delegate void StatusMessageHandler<T1>(string message);
}
