namespace VelroTor.SyncInfo.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// The sync devices, keyed by device ID; an unknown ID gives null.
    /// </summary>
    [ConfigurationCollection(typeof(DeviceElement), AddItemName = "device")]
    public class DeviceElementCollection : ConfigurationElementCollection, IEnumerable<DeviceElement>
    {
        #region properties
        /// <summary>
        /// Hides the base indexers; lookups go by device ID, not position.
        /// </summary>
        public new DeviceElement this[String deviceID]
        {
            get { return (DeviceElement)BaseGet(deviceID); }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Adds a device, replacing one with the same ID.
        /// </summary>
        public void Add(DeviceElement element)
        {
            BaseAdd(element, false);
        }

        public void Remove(String deviceID)
        {
            BaseRemove(deviceID);
        }

        public new IEnumerator<DeviceElement> GetEnumerator()
        {
            // The cast reaches the base enumerator; calling GetEnumerator here would recurse into
            // this method.
            foreach (DeviceElement element in (System.Collections.IEnumerable)this)
            {
                yield return element;
            }
        }
        #endregion

        #region protected methods
        protected override ConfigurationElement CreateNewElement()
        {
            return new DeviceElement();
        }

        /// <summary>
        /// The key for lookup, replace and Remove.
        /// </summary>
        protected override Object GetElementKey(ConfigurationElement element)
        {
            return ((DeviceElement)element).DeviceID;
        }

        protected override String ElementName
        {
            get { return "device"; }
        }

        /// <summary>
        /// BasicMap lists devices as plain &lt;device&gt; elements with no add/remove/clear
        /// directives; the name must match AddItemName.
        /// </summary>
        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
        #endregion
    }
}
