using System;

namespace WDAppPlugin
{
    /// <summary>
    /// A plug-in's log, made by LogFactory.CreateLogger.
    /// </summary>
    public interface ILog
    {
        #region Methods
        /// <summary>
        /// Writes an information line.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="location">Where it happened</param>
        /// <param name="ex">An exception to add, or null</param>
        /// <param name="level">The detail level; every level is written</param>
        void Log(string message, string location, Exception ex, int level);

        /// <summary>
        /// Writes an error line.
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="location">Where it happened</param>
        /// <param name="ex">An exception to add, or null</param>
        /// <param name="level">The detail level; every level is written</param>
        void LogError(string message, string location, Exception ex, int level);
        #endregion
    }
}
