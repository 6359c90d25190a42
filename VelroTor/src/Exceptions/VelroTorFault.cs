/*
 * Builds the fault detail from an exception and its whole inner-exception chain. The error code
 * and stack trace come from the outermost exception. The message list and Message text run
 * outermost first, down to the innermost.
 */
namespace VelroTor.Exceptions
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Text;
    using WDUtilities;

    /// <summary>
    /// Detail carried by FaultException&lt;VelroTorFault&gt;. KnownType lets the serializer handle
    /// the ExceptionInformation items.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ExceptionInformation))]
    public class VelroTorFault
    {
        /// <summary>
        /// Starts with an empty list so a deserialized or hand-built fault never exposes a null
        /// ExceptionInformation.
        /// </summary>
        public VelroTorFault()
        {
            ExceptionInformation = new List<ExceptionInformation>();
        }
        
        public VelroTorFault(Exception ex, string source = null)
        {
            this.Error = ErrorString.GetErrorCode(ex);
            this.StackTrace = ex.StackTrace;
            StringBuilder sb = new StringBuilder();
            this.ExceptionInformation = new List<ExceptionInformation>();
            this.ExceptionInformation.Add(new ExceptionInformation(ex));
            sb.AppendLine(ex.Message);
            // Walks the chain so Message holds one line per exception, for example "outer" then
            // "inner", each followed by a newline.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                this.ExceptionInformation.Add(new ExceptionInformation(ex));
                sb.AppendLine(ex.Message);
            }
            this.Message = sb.ToString();
            this.Source = source;
        }

        [DataMember]
        public ErrorString.ErrorCode Error { get; set; }

        [DataMember]
        public string Source { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string StackTrace { get; set; }

        [DataMember]
        public List<ExceptionInformation> ExceptionInformation { get; set; }
    }
}
