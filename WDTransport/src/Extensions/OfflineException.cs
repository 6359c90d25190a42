namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The network is offline (HRESULT 0x82000006).
    /// </summary>
    public class OfflineException : Exception
    {
        public OfflineException()
            : this(null, null)
        {
        }

        public OfflineException(string message, Exception innerException)
            : base(message ?? "The network is offline.", innerException)
        {
            // Set after the base constructor, replacing the HResult that Exception gives.
            HResult = unchecked((int)0x82000006);
        }
    }
}
