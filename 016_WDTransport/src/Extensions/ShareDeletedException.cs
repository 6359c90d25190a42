namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The share was deleted (HRESULT 0x90001001).
    /// </summary>
    public class ShareDeletedException : Exception
    {
        public ShareDeletedException()
            : this(null, null)
        {
        }

        public ShareDeletedException(string message)
            : this(message, null)
        {
        }

        public ShareDeletedException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public ShareDeletedException(string message, Exception innerException)
            : base(message ?? "The share was deleted.", innerException)
        {
            HResult = unchecked((int)0x90001001);
        }
    }
}
