namespace VelroTor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Net;
    using System.Reflection;
    using System.ServiceModel;

    using WDTransport.Factories;

    using Exceptions;
    public static class Common
    {
        /// <summary>
        /// Checks if path is blacklisted in the blacklist registry
        /// </summary>
        /// <param name="path">file path to check</param>
        /// <param name="blacklist">blacklist</param>
        /// <returns>returns true if file should be blacklisted</returns>
        public static bool IsBlackListed(string path, IBlacklist blacklist = null)
        {
            bool isBlacklisted = false;
            try
            {
                // With no blacklist passed, the factory check decides. Any failure goes to
                // HandleException, which rethrows it as a fault unless it is an ignored web error;
                // in that case the method reports false.
                if (blacklist == null)
                {
                    isBlacklisted = BlacklistFactory.IsBlacklisted(path);
                }

                if (blacklist != null)
                {
                    isBlacklisted = blacklist.IsBlacklisted(path);
                }
            }
            catch (Exception ex)
            {
                string src = "VelroTor.Common." + MethodBase.GetCurrentMethod();

                Common.HandleException(src, ex);
            }

            return isBlacklisted;
        }

        /// <summary>
        /// Throw exception.
        /// </summary>
        /// <param name="source">Exception source</param>
        /// <param name="ex">Exception</param>
        public static void ThrowException(string source, Exception ex)
        {
            // The fault reason is the outer message only; VelroTorFault records every message in
            // the inner-exception chain.
            throw new FaultException<VelroTorFault>(new VelroTorFault(ex, source), ex.Message);
        }

        /// <summary>
        /// Handle base exception.
        /// </summary>
        /// <param name="source">Exception source</param>
        /// <param name="ex">Exception</param>
        /// <param name="ignoreCodes">mismatch exception to ignore</param>
        public static void HandleException(
                                        string source,
                                        Exception ex,
                                        HttpStatusCode[] ignoreCodes = null)
        {
            // Looks for the first WebException in the exception and then in each inner exception.
            // With none found, the exception is rethrown as a fault, since ThrowException always
            // throws.
            WebException webEx = ex as WebException;

            if (webEx == null)
            {
                Exception innerEx = ex.InnerException;

                while (innerEx != null)
                {
                    webEx = innerEx as WebException;

                    if (webEx != null)
                    {
                        break;
                    }

                    innerEx = innerEx.InnerException;
                }

                if (webEx == null)
                {
                    ThrowException(source, ex);
                }
            }

            // Throw if it is not a protocol error.
            if (webEx.Status != WebExceptionStatus.ProtocolError)
            {
                // Throw exception.
                ThrowException(source, ex);
            }

            // Read error code.
            HttpStatusCode code = HttpStatusCode.OK;
            HttpWebResponse resp = (HttpWebResponse)webEx.Response;
            // With no response the code stays OK. OK is not treated as an error below, so the
            // method returns without throwing.
            if (resp != null)
            {
                code = resp.StatusCode;
            }

            // Check if expected code.
            bool ignore = false;
            // ignoreCodes lists statuses the caller expects. For example, NotFound in {
            // HttpStatusCode.NotFound } makes a 404 return normally.
            if (ignoreCodes != null)
            {
                foreach (HttpStatusCode iCode in ignoreCodes)
                {
                    if (iCode == code)
                    {
                        // Ignore error code.
                        ignore = true;
                        break;
                    }
                }
            }

            // Returning normally lets the caller carry on; every other path ends in
            // FaultException<VelroTorFault>.
            if (!ignore && code != HttpStatusCode.OK)
            {
                // Throw exception.
                ThrowException(source, ex);
            }
        }
    }
}
