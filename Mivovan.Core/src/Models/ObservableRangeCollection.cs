/*
 * Observable collection that changes many items at once with a single notification. The range
 * methods write straight into the underlying Items list, which raises no per-item events. They
 * then raise one Reset so listeners reload the whole list. AddRange also sets a flag that
 * OnCollectionChanged checks to drop notifications while it runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Mivovan.Core.Models
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While true, OnCollectionChanged discards every event passed to it.
        /// </summary>
        private bool suppressEvents = false;

        public ObservableRangeCollection()
            : base()
        { }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        public void AddRange(IEnumerable<T> collection)
        {
            suppressEvents = true;
            if (collection == null)
                throw new ArgumentNullException("collection");
            // Writing to Items bypasses InsertItem, so no Add event is raised per element.
            foreach (var item in collection)
                Items.Add(item);
            suppressEvents = false;
            // A single Reset is raised so that every listener reloads the added items.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            // Removes only the first match of each item; items that are not present are ignored.
            foreach (var item in collection)
                Items.Remove(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Discards every existing item and leaves only the given one.
        /// </summary>
        public void Replace(T item)
        {
            ReplaceRange(new T[] { item });
        }

        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");
            // Clears and then refills; Reset is raised even when the new contents equal the old.
            Items.Clear();
            foreach (var item in collection)
                Items.Add(item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!suppressEvents)
                base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Forwards subscriptions to the base event unchanged.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
    }
}
