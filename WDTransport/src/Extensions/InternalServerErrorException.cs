namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The device had an internal error (HRESULT 0x82000008).
    /// </summary>
    public class InternalServerErrorException : Exception
    {
        /// <summary>
        /// A null inner exception gives the default text.
        /// </summary>
        public InternalServerErrorException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public InternalServerErrorException(string message, Exception innerException)
            : base(message ?? "The device had an internal error.", innerException)
        {
            // Set after the base constructor, replacing the HResult that Exception gives.
            HResult = unchecked((int)0x82000008);
        }
    }
}
