using System;
using System.Collections.Generic;

namespace WDManifest
{
    /// <summary>
    /// Local counters for usage events that wait to be sent. Ec, Ea and El together identify an
    /// event.
    /// Extends IDisposable, so callers own the instance and should dispose it when done.
    /// </summary>
    public interface IMetricsManifest : IManifest, IDisposable
    {
        /// <summary>
        /// Insert a "save" metrics event.   If event already exists, the count is incremented by 1.
        /// Otherwise a new event row is inserted.
        /// </summary>
        /// <param name="ec">event context</param>
        /// <param name="ea">event action</param>
        /// <param name="el">event label</param>
        void SaveMetricsEvent(string ec, string ea, string el);

        /// <summary>
        /// Set the metrics event with a count match of ec, ea, el
        /// The count is addressed by the category, action and label triple, the same three values
        /// SaveMetricsEvent takes.
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="ea"></param>
        /// <param name="el"></param>
        /// <param name="count"></param>
        void SetMetricsInfoCount(string ec, string ea, string el, int count);

        /// <summary>
        /// Get the metrics count
        /// </summary>
        /// <param name="ec"></param>
        /// <param name="ea"></param>
        /// <param name="el"></param>
        /// <returns></returns>
        int GetMetricsInfoCount(string ec, string ea, string el);

        /// <summary>
        /// Deletes every stored event without regard to whether it was sent.
        /// </summary>
        void ClearAllMetrics();

        /// <summary>
        /// Return all the metrics events
        /// </summary>
        /// <returns></returns>
        IEnumerable<IMetricsInfo> GetAllMetrics();
 
        /// <summary>
        /// Insert MetricsInfo into the database
        /// </summary>
        /// <param name="ec">event context</param>
        /// <param name="ea">event action</param>
        /// <param name="el">event label</param>
        void InsertMetricsInfo(String ec, string ea, string el);

        /// <summary>
        /// Only Ec, Ea and El are stored; a new row always starts with a count of 1.
        /// </summary>
        void InsertMetricsInfo(IMetricsInfo info);

        /// <summary>
        /// Fetch the first pending / stored MetricsInfo or null if one is not already stored.
        /// </summary>
        /// <returns>Stored MetricsInfo, or null if none were stored to the database.</returns>
        IMetricsInfo GetMetricsInfo();

        /// <summary>
        /// Delete the processed and transmitted MetricsInfo.
        /// Removes one record by its numeric id rather than by the triple.
        /// </summary>
        /// <param name="id">MetricsInfo ID</param>
        void DeleteMetricsInfo(Int64 id);
    }
}
