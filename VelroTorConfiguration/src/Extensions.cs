/*
 * Turns an exception into a localized message for the user in the current culture, using the
 * service fault's error code when the exception carries one.
 */
using System;
using VelroTorConfiguration.VelroTorService;
using WDUtilities;
using System.Windows.Threading;
using System.ServiceModel;
using VelroTorDataContracts;

namespace VelroTorConfiguration
{
    public static class Extensions 
    {
        public static string ToMessage(this Exception ex)
        {
            // If the exception is null, or building the message throws, the result stays an empty
            // string and no exception escapes.
            string userMessage = string.Empty;
            try
            {
                if (null != ex)
                {
                    ErrorString.ErrorCode errorCode = ErrorString.ErrorCode.DNTC_UNDEFINED;
                    FaultException<VelroTorFault> fe = ex as FaultException<VelroTorFault>;
                    if (null != fe)
                    {
                        errorCode = fe.Detail.Error;
                    }
                    userMessage = ErrorString.FromException(ex, errorCode, WDLocale.LocaleMgr.Instance.CultureName);
                }
            }
            catch
            {
            } 
            return userMessage;
        }
    }
}
