namespace VelroTor.SyncInfo.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;

    /// <summary>
    /// The sync pairs of a device, keyed by their local display folder.
    /// </summary>
    [ConfigurationCollection(typeof(SyncPairElement), AddItemName = "syncPair")]
    public class SyncPairElementCollection : ConfigurationElementCollection, IEnumerable<SyncPairElement>
    {
        #region public methods
        public void Add(SyncPairElement element)
        {
            // Passing false means a pair whose SourceDisplayFolder is already in the collection
            // does not throw.
            BaseAdd(element, false);
        }

        public void Clear()
        {
            BaseClear();
        }

        public new IEnumerator<SyncPairElement> GetEnumerator()
        {
            // The cast calls the base, non-generic enumerator; calling GetEnumerator here would
            // reach this method again and recurse.
            foreach (SyncPairElement element in (System.Collections.IEnumerable)this)
            {
                yield return element;
            }
        }
        #endregion

        #region protected methods
        protected override ConfigurationElement CreateNewElement()
        {
            return new SyncPairElement();
        }

        protected override Object GetElementKey(ConfigurationElement element)
        {
            // Pairs are keyed by SourceDisplayFolder, so two pairs of one device cannot share a
            // local display folder.
            return ((SyncPairElement)element).SourceDisplayFolder;
        }

        protected override String ElementName
        {
            get { return "syncPair"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // With BasicMap, items are written as the ElementName "syncPair" elements rather than
            // as add, remove and clear entries.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
        #endregion
    }
}
