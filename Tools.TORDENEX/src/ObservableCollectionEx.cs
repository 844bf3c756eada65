/*
 * An ObservableCollection that can hold back change events while a flag is set and then raise them
 * as one Reset. It also adds ranges through the inner Items list, binary searches a snapshot of
 * its items, and finds the sorted position of a ConfigTreeViewItem name. Clone fills a new
 * collection quietly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Tools.TORDENEX
{
    public class ObservableCollectionEx<T> : ObservableCollection<T>, ICloneable
    {
        private bool _notificationSupressed = false;
        private bool _supressNotification = false;
        /// <summary>
        /// While true, collection-change events are dropped and only remembered; turning the flag
        /// off raises a single Reset if any were dropped.
        /// </summary>
        public bool SupressNotification
        {
            get
            {
                return _supressNotification;
            }
            set
            {
                _supressNotification = value;

                if (!_supressNotification && _notificationSupressed)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    _notificationSupressed = false;
                }
            }
        }


        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (SupressNotification)
            {
                _notificationSupressed = true;
                return;
            }
            base.OnCollectionChanged(e);
        }

        public int BinarySearch(T item)
        {
            return BinarySearch(0, this.Count, item, null);
        }

        public int BinarySearch(int index, int count, T item, IComparer<T> comparer)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException();

            // Searches a fresh array copy of Items, so the items must already be sorted by the
            // comparer (the default one when null). A missing item returns the negative complement
            // of its insertion point.
            return Array.BinarySearch(Items.ToArray(), index, count, item, comparer);
        }

        public void AddRangeQuiet(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");


            foreach (var item in collection) { 
                // Adding to Items skips the per-item events of Add, so one Reset follows, even for
                // empty input.
                Items.Add(item);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");


            foreach (var item in collection)
            {
                Items.Add(item);
                // A Reset is raised after every item, and none at all when the input is empty.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public object Clone()
        {
            var clone = new ObservableCollectionEx<T>();
            clone.AddRangeQuiet(Items);
            return clone;
        }

        public int FindIndexOfConfigTreeViewItem(string name)
        {
            List<string> names = new List<string>();

            foreach (T item in Items)
            {
                if(item is ConfigTreeViewItem configTreeViewItem)
                {
                    names.Add(configTreeViewItem.Name);
                }
            }

            // Names come from ConfigTreeViewItem items only and must be in sorted order. For names
            // a, c and target b the search gives -2, which becomes insertion index 1.
            int index = names.BinarySearch(name);

            if (index < 0)
            {
                return ~index;
            }

            // An exact name match returns the match position.
            return index;
        }

        public SemaphoreSlim semaphore = new SemaphoreSlim(1,1);
    } 
}
