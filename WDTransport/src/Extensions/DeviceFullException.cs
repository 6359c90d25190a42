namespace WDTransport.Extensions
{
    using System;

    /// <summary>
    /// The device is full (HRESULT 0x82000003).
    /// </summary>
    public class DeviceFullException : Exception
    {
        /// <summary>
        /// A null inner exception gives the default text.
        /// </summary>
        public DeviceFullException(Exception innerException)
            : this(innerException != null ? innerException.Message : null, innerException)
        {
        }

        public DeviceFullException(string message, Exception innerException)
            : base(message ?? "The device is full.", innerException)
        {
            // Set after the base constructor, replacing the HResult that Exception gives.
            HResult = unchecked((int)0x82000003);
        }
    }
}
