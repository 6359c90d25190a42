using System.Collections.Generic;

namespace WDAppPlugin
{
    /// <summary>
    /// Named values a plug-in gives its host.
    /// </summary>
    public interface IPropertyBag
    {
        #region Properties
        /// <summary>
        /// The plug-in's properties by name.
        /// </summary>
        Dictionary<string, string> PropertyBag { get; }
        #endregion
    }
}
