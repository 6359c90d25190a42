/*
 * Logging for the sync code. LogDebug's exception and method are optional, so a caller can log a
 * bare message.
 */
using System;
using System.Reflection;

using WDTransport.Functions;

namespace VelroTor.SyncOps.Sync
{
    public interface ISyncLog
    {
        void LogMessage(String message, MethodBase method);
        void LogException(String message, Exception ex, MethodBase method);
        void LogDebug(String message, Exception ex = null, MethodBase method = null);
    }

}
