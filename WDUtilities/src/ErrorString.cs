using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using WDLocale;

namespace WDUtilities
{
    /// <summary>
    /// Error codes that travel with faults and notifications
    /// </summary>
    public static class ErrorString
    {
        #region types
        /// <summary>
        /// The codes. On the wire each goes by the name its clients know, e.g. ConnectionError.
        /// </summary>
        [DataContract]
        public enum ErrorCode
        {
            /// <summary> A client's code for an error that came with none (not sent). </summary>
            ERROR_UNKNOWN = -2,
            [EnumMember(Value = "Unknown")]
            ERROR_LANROREN_CATCHALLERROR = -1,
            /// <summary> No code given: FromException finds it from the exception. </summary>
            [EnumMember(Value = "Undefined")]
            DNTC_UNDEFINED = 0,
            [EnumMember(Value = "ConnectionError")]
            ERROR_LANROREN_NAS_SYNC_ERROR = 1,
            [EnumMember(Value = "DiskFull")]
            ERROR_LANROREN_INSUFFICIENT_DEVICE_SPACE = 8,
            [EnumMember(Value = "DeviceNotFound")]
            ERROR_LANROREN_DEVICE_NOT_FOUND = 20,
            [EnumMember(Value = "LockViolation")]
            ERROR_LANROREN_FILE_LOCKED = 33,
        }
        #endregion

        #region constants
        private const int HR_SHARING_VIOLATION = unchecked((int)0x80070020);
        private const int HR_LOCK_VIOLATION = unchecked((int)0x80070021);
        private const int HR_HANDLE_DISK_FULL = unchecked((int)0x80070027);
        private const int HR_DISK_FULL = unchecked((int)0x80070070);
        #endregion

        #region public methods
        /// <summary>
        /// Gives the code of the first exception in the chain that has one: a device that can't be
        /// resolved, a connection that fails, a full disk or a locked file; else the catch-all.
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <returns>The error code</returns>
        public static ErrorCode GetErrorCode(Exception ex)
        {
            for (Exception e = ex; e != null; e = e.InnerException)
            {
                WebException webEx = e as WebException;
                if (webEx != null)
                {
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.NameResolutionFailure:
                            return ErrorCode.ERROR_LANROREN_DEVICE_NOT_FOUND;
                        case WebExceptionStatus.ConnectFailure:
                        case WebExceptionStatus.ConnectionClosed:
                        case WebExceptionStatus.ReceiveFailure:
                        case WebExceptionStatus.SendFailure:
                        case WebExceptionStatus.Timeout:
                            return ErrorCode.ERROR_LANROREN_NAS_SYNC_ERROR;
                        case WebExceptionStatus.ProtocolError:
                            HttpWebResponse resp = webEx.Response as HttpWebResponse;
                            if (resp != null && (int)resp.StatusCode == 507)
                                return ErrorCode.ERROR_LANROREN_INSUFFICIENT_DEVICE_SPACE;
                            break;
                    }
                }
                if (e is SocketException)
                {
                    return ErrorCode.ERROR_LANROREN_NAS_SYNC_ERROR;
                }
                if (e is IOException)
                {
                    switch (e.HResult)
                    {
                        case HR_DISK_FULL:
                        case HR_HANDLE_DISK_FULL:
                            return ErrorCode.ERROR_LANROREN_INSUFFICIENT_DEVICE_SPACE;
                        case HR_SHARING_VIOLATION:
                        case HR_LOCK_VIOLATION:
                            return ErrorCode.ERROR_LANROREN_FILE_LOCKED;
                    }
                }
            }
            return ErrorCode.ERROR_LANROREN_CATCHALLERROR;
        }

        /// <summary>
        /// The message to show the user for an error: the text of its code in the VelroTor string
        /// table of the culture, else the exception's own message. DNTC_UNDEFINED takes the code
        /// from the exception.
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <param name="errorCode">The error's code, e.g. a VelroTorFault's</param>
        /// <param name="cultureName">The user's culture, e.g. "en-US"</param>
        /// <returns>The message</returns>
        public static string FromException(Exception ex, ErrorCode errorCode, string cultureName)
        {
            if (ErrorCode.DNTC_UNDEFINED == errorCode)
            {
                errorCode = GetErrorCode(ex);
            }
            string key = errorCode.ToString();
            string message = LocaleMgr.Instance.LookupString(key, cultureName, "VelroTor");
            return (key == message) ? ex.Message : message;
        }
        #endregion
    }
}
