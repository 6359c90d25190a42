using System;

namespace WDManifest
{

    /// <summary>
    /// Info about Metrics event naming
    /// </summary>
    public class MetricsInfo : IMetricsInfo
    {
        /// <summary>
        /// The MetricsInfo table id 
        /// </summary>
        public Int64 ID { get; set; }

        /// <summary>
        /// event context
        /// </summary>
        public String Ec { get; set; }

        /// <summary>
        /// event action
        /// </summary>
        public String Ea { get; set; }

        /// <summary>
        /// event label
        /// </summary>
        public string El { get; set; }

        /// <summary>
        /// Number of times the event was seen. It defaults to 1 for a new event.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">MetricsInfo table id</param>
        /// <param name="ec">event context</param>
        /// <param name="ea">event action</param>
        /// <param name="el">event label</param>
        /// <param name="count">event count</param>
        public MetricsInfo(Int64 id, String ec, String ea, string el, int count = 1)
        {
            // An ID of -1 is used for events that have not been stored yet; the database assigns
            // the real ID on insert.
            ID = id;
            Ec = ec;
            Ea = ea;
            El = el;
            Count = count;
        }
    }
}
