namespace WDTransport.Extensions
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Turns the errors of the file systems and of the network into the transport's exceptions.
    /// </summary>
    public static class TransportExceptionExtensions
    {
        /// <summary>
        /// The transport exception that <paramref name="ex"/> stands for: a missing file or folder
        /// gives <see cref="NotFoundException"/>, a full disk <see cref="DeviceFullException"/>, and
        /// a web error the exception of its status. Any other exception, a transport exception
        /// included, is returned as it is; the first inner exception of an
        /// <see cref="AggregateException"/> is looked at in its place.
        /// </summary>
        public static Exception ToTransportException(this Exception ex)
        {
            AggregateException aggregate = ex as AggregateException;
            if (aggregate != null && aggregate.InnerExceptions.Count > 0)
            {
                return aggregate.InnerExceptions[0].ToTransportException();
            }
            if (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                return new NotFoundException(ex);
            }
            if (ex is IOException && (ex.HResult == unchecked((int)0x80070070) || ex.HResult == unchecked((int)0x80070027)))
            {
                // ERROR_DISK_FULL, ERROR_HANDLE_DISK_FULL
                return new DeviceFullException(ex);
            }
            WebException web = ex as WebException;
            if (web != null)
            {
                HttpWebResponse response = web.Response as HttpWebResponse;
                if (response != null)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                        case HttpStatusCode.Forbidden:
                            return new InvalidUserException(ex);
                        case HttpStatusCode.NotFound:
                            return new NotFoundException(ex);
                        case HttpStatusCode.InternalServerError:
                            return new InternalServerErrorException(ex);
                        case (HttpStatusCode)507:
                            return new DeviceFullException(ex);
                    }
                }
                switch (web.Status)
                {
                    case WebExceptionStatus.Timeout:
                        return new TimeoutException(ex);
                    case WebExceptionStatus.ConnectFailure:
                    case WebExceptionStatus.NameResolutionFailure:
                    case WebExceptionStatus.ConnectionClosed:
                        return new ConnectionException(ex);
                }
            }
            return ex;
        }
    }
}
