/*
 * A serializable pair of an exception's HRESULT and message, recorded one per exception in a
 * chain.
 */
namespace VelroTor.Exceptions
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class ExceptionInformation
    {

        public ExceptionInformation()
        {
        }

        public ExceptionInformation(Exception ex)
        {
            // The HRESULT is read through Marshal.GetHRForException, so exceptions without a COM
            // origin still yield a code.
            this.HResult = Marshal.GetHRForException(ex);
            this.Message = ex.Message;
        }

        [DataMember]
        public int HResult { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
