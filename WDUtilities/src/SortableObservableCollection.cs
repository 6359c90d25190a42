using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WDUtilities
{
    /// <summary>
    /// An observable collection that is kept in order by its callers: a binary search and an
    /// insert at the item's place in the order of a comparer.
    /// </summary>
    /// <typeparam name="T">The item type</typeparam>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        #region public methods
        /// <summary>
        /// Searches the sorted collection for an item, as List.BinarySearch does: its index when
        /// found, else the bitwise complement of the index it would be inserted at.
        /// </summary>
        /// <param name="item">The item</param>
        /// <param name="comparer">The order of the collection</param>
        /// <returns>The index, or its complement</returns>
        public int BinarySearch(T item, IComparer<T> comparer)
        {
            int low = 0;
            int high = Count - 1;
            while (low <= high)
            {
                int middle = low + ((high - low) / 2);
                int order = comparer.Compare(this[middle], item);
                if (0 == order)
                {
                    return middle;
                }
                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return ~low;
        }

        /// <summary>
        /// Inserts an item at its place in the order of the comparer; an item equal to others goes
        /// after them.
        /// </summary>
        /// <param name="item">The item</param>
        /// <param name="comparer">The order of the collection</param>
        public void InsertSorted(T item, IComparer<T> comparer)
        {
            int index = Count;
            while (0 < index && 0 < comparer.Compare(this[index - 1], item))
            {
                index--;
            }
            Insert(index, item);
        }
        #endregion
    }
}
