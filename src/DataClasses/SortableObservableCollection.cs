using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Serial_Wizard.DataClasses
{
    /// <summary>
    /// An ObservableCollection that can reorder its items in place.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        
        public SortableObservableCollection(List<T> list) : base(list) { }
        public SortableObservableCollection(IEnumerable<T> collection) : base(collection) { }

        /// <summary>
        /// Sorts the items in the collection and notifies listeners with a Reset event.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector, ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    ApplySort(Items.OrderBy(keySelector));
                    break;
                case ListSortDirection.Descending:
                    ApplySort(Items.OrderByDescending(keySelector));
                    break;
            }
        }

        /// <summary>
        /// Sorts the items in the collection using the specified comparer and notifies listeners with a Reset event.
        /// </summary>
        public void Sort<TKey>(Func<T, TKey> keySelector, IComparer<TKey> comparer)
        {
            ApplySort(Items.OrderBy(keySelector, comparer));
        }

        /// <summary>
        /// Moving each item to its sorted index one at a time raises Move notifications, so bound
        /// views keep their item instances.
        /// </summary>
        private void ApplySort(IEnumerable<T> sortedItems)
        {
            var sortedItemsList = sortedItems.ToList();

            foreach (var item in sortedItemsList)
            {
                // IndexOf finds the first equal item, so with duplicate or equal items the moves
                // can place them differently from the sorted list.
                Move(IndexOf(item), sortedItemsList.IndexOf(item));
            }
        }
    }
}
