namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The device cannot be connected to (HRESULT 0x82000004).
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException()
            : this(null, null)
        {
        }

        /// <summary>
        /// The inner exception's message becomes this one's. With no inner exception, the default
        /// text is used.
        /// </summary>
        public ConnectionException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public ConnectionException(string message, Exception innerException)
            : base(message ?? "The device cannot be connected to.", innerException)
        {
            // Callers can tell the cases apart by HResult, so this value must not change.
            HResult = unchecked((int)0x82000004);
        }
    }
}
