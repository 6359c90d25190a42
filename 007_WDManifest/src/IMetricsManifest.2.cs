using System.Collections.Generic;
using System;

namespace WDManifest
{
    /// <summary>
    /// Extends IDisposable, so callers own the instance and should dispose it when done.
    /// </summary>
    public interface IMetricsManifest : IManifest, IDisposable
   { 
        IMetricsInfo GetMetricsInfo();
        void SaveMetricsEvent(string ec, string ea, string el);
        /// <summary>
        /// The count is addressed by the category, action and label triple, the same three values
        /// SaveMetricsEvent takes.
        /// </summary>
        void SetMetricsInfoCount(string ec, string ea, string el, int count);
        int GetMetricsInfoCount(string ec, string ea, string el);
        /// <summary>
        /// Removes one record by its numeric id rather than by the triple.
        /// </summary>
        void DeleteMetricsInfo(long id);
        void ClearAllMetrics();
        IEnumerable<IMetricsInfo> GetAllMetrics(); 
   } 
} 
