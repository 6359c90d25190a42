using System;

namespace WDManifest
{
    /// <summary>
    /// There are to be no methods here as per the sqlite encapsulation
    /// </summary>
    public interface IMetricsInfo
    {
        /// <summary>
        /// The MetricsInfo table ID. 
        /// </summary>
        Int64 ID { get; set; }

        /// <summary>
        /// event context
        /// </summary>
        String Ec { get; set; }

        /// <summary>
        /// event action
        /// </summary>
        String Ea { get; set; }

        /// <summary>
        /// event label
        /// </summary>
        string El { get; set; }

        /// <summary>
        /// MetricsInfo event.count
        /// </summary>
        int Count { get; set; }
    }
}
