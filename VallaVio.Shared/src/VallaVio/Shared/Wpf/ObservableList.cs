/*
 * Wraps a List<T> so that each change made through this class raises INotifyCollectionChanged
 * events, plus a PropertyChanged for Count (through the PropertyChanger base) when the number of
 * items changes. Reads go straight to the inner list. Every mutator edits the inner list first and
 * then calls one of the OnCollectionChanged overloads, and each overload drops the event when
 * nobody listens or while updateCount is above zero. BeginUpdate and EndUpdate bracket bulk work
 * such as RemoveAll, turning per-item events into a single Reset. When IsMarshalling is set,
 * events are queued onto the application dispatcher instead of being raised on the calling thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace VallaVio.Shared.Wpf
{
    public class ObservableList<T> : PropertyChanger, IList<T>, IList, IReadOnlyList<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Nesting depth of BeginUpdate calls; while it is above zero every collection event is
        /// dropped, and the EndUpdate that brings it back to zero raises the Reset.
        /// </summary>
        private int updateCount;
        /// <summary>
        /// When true, OnCollectionChanged posts events to Application.Current.Dispatcher
        /// asynchronously instead of invoking handlers directly.
        /// </summary>
        private bool isMarshalling;

        /// <summary>
        /// Wraps the given list itself rather than a copy, so the caller and this wrapper share
        /// storage; edits made directly to that list raise no events.
        /// </summary>
        public ObservableList(List<T> innerList)
        {
            this.innerList = innerList;
        }

        public ObservableList(): this(new List<T>())
        {
        }

        /// <summary>
        /// Copies the source into a new list, so later changes to source are not seen here.
        /// </summary>
        public ObservableList(IEnumerable<T> source) : this(new List<T>(source))
        {
        }

        #region List methods

        // non-change methods, implemented for Count, because List class do not implement corresponding interfaces
        public IEnumerator<T> GetEnumerator()
        {
            // Returns the List<T> enumerator, so any change made through this wrapper during a
            // foreach makes the next MoveNext throw.
            return innerList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public int IndexOf(T item, int index)
        {
            return innerList.IndexOf(item, index);
        }

        public int IndexOf(T item, int index, int count)
        {
            return innerList.IndexOf(item, index, count);
        }

        public bool Contains(T item)
        {
            return innerList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            innerList.CopyTo(array, arrayIndex);
        }

        public void CopyTo(int index, T[] array, int arrayIndex, int count)
        {
            innerList.CopyTo(index, array, arrayIndex, count);
        }

        public void CopyTo(T[] array)
        {
            innerList.CopyTo(array);
        }

        public int FindIndex(Predicate<T> match)
        {
            return innerList.FindIndex(match);
        }

        public int Count
        {
            get { return innerList.Count; }
        }

        bool ICollection<T>.IsReadOnly => false;

        // -- Change methods --
        public int IndexOf(T item)
        {
            return innerList.IndexOf(item);
        }

        public void Add(T item)
        {
            innerList.Add(item);

            OnPropertyChanged(nameof(Count));
            // The new item is last, so its index after the add is Count - 1.
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, innerList.Count - 1);
        }

        /// <summary>
        /// Inserts item before the first existing element e for which comparison(e, item) is
        /// negative, or appends it if there is none; with (a, b) =&gt; a.CompareTo(b) on [5, 3, 1],
        /// adding 4 stops at 3 (3 vs 4 is negative) and gives [5, 4, 3, 1], so such a comparison
        /// keeps the list in descending order.
        /// </summary>
        public void AddSorted(T item, Comparison<T> comparison)
        {
            if (innerList.Count == 0)
            {
                Add(item);
                return;
            }

            for (int i = 0; i < innerList.Count; i++)
                if (comparison(innerList[i], item) < 0)
                {
                    Insert(i, item);
                    return;
                }

            Add(item);
        }

        /// <summary>
        /// Works significally faster than separate Adds
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            // With no collection listeners the copy of the items is skipped; Count still changes.
            if (CollectionChanged == null)
            {
                innerList.AddRange(items);
                OnPropertyChanged(nameof(Count));
                return;
            }

            // Start index of the appended block, captured before the add so listeners know where
            // the new items begin; for example, appending 2 items to a list of 3 reports index 3.
            int index = innerList.Count;
            // Materializing once means a lazy sequence is enumerated a single time, and the same
            // items are both stored and reported in the event.
            List<T> asList = new List<T>(items);

            innerList.AddRange(asList);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Add, asList, index);
        }

        public void Sort()
        {
            innerList.Sort();

            // Sorting and reversing move many items at once, so listeners get a Reset rather than
            // per-item moves; Count is unchanged and no PropertyChanged is raised.
            OnCollectionReset();
        }

        public void Sort(IComparer<T> comparer)
        {
            innerList.Sort(comparer);

            OnCollectionReset();
        }

        public void Sort(Comparison<T> comparison)
        {
            innerList.Sort(comparison);

            OnCollectionReset();
        }

        public void Reverse()
        {
            innerList.Reverse();

            OnCollectionReset();
        }

        public void Clear()
        {
            innerList.Clear();

            OnPropertyChanged(nameof(Count));
            OnCollectionReset();
        }

        public void Insert(int index, T item)
        {
            innerList.Insert(index, item);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal because the Remove event must carry it.
            T oldItem = innerList[index];
            innerList.RemoveAt(index);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, oldItem, index);
        }

        public bool Remove(T item)
        {
            // Only the first match by default equality is removed.
            int index = innerList.IndexOf(item);
            if (index == -1) return false;

            innerList.RemoveAt(index);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);

            return true;
        }

        public T this[int index]
        {
            get { return innerList[index]; }
            set
            {
                T oldItem = innerList[index];
                // Setting an equal value (by object.Equals) raises nothing; a real replacement
                // raises Replace but no Count change.
                if (Equals(oldItem, value)) return;

                innerList[index] = value;

                OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, value, index);
            }
        }

        /// <summary>
        /// Removes matching items in place in one pass from the front: i only advances when the
        /// item stays, because RemoveAt shifts the next item into slot i. Per-item events are
        /// suppressed and EndUpdate raises one Reset even when nothing matched; Count is reported
        /// only when at least one item was removed.
        /// </summary>
        public int RemoveAll(Func<T, bool> predicate)
        {
            BeginUpdate();

            int i = 0, itemsRemoved = 0;
            while (i < innerList.Count)
            {
                if (predicate(innerList[i]))
                {
                    innerList.RemoveAt(i);
                    itemsRemoved++;
                }
                else
                    i++;
            }

            EndUpdate();
            if (itemsRemoved > 0)
                OnPropertyChanged(nameof(Count));
            return itemsRemoved;
        }
        #endregion

        /// <summary>
        /// Queues Add on the application dispatcher and returns at once, so the item is not yet in
        /// the list when this returns; Application.Current must exist.
        /// </summary>
        public void PostAdd(T item)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action<T>(Add), item);
        }

        public void PostInsert(int index, T item)
        {
            // The index is applied when the queued call runs, against the list as it is at that
            // moment.
            Application.Current.Dispatcher.BeginInvoke(new Action<int, T>(Insert), index, item);
        }

        #region IList

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)innerList).CopyTo(array, index);
        }

        object ICollection.SyncRoot => null;
        bool ICollection.IsSynchronized => false;

        /// <summary>
        /// Non-generic path for code that only sees IList; the inner List&lt;T&gt; type-checks
        /// value and returns the index it was added at, which is the index raised in the event.
        /// </summary>
        int IList.Add(object value)
        {
            int index = ((IList)innerList).Add(value);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Add, value, index);

            return index;
        }

        bool IList.Contains(object value)
        {
            return ((IList)innerList).Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IList)innerList).IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
            ((IList)innerList).Insert(index, value);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Add, value, index);
        }

        void IList.Remove(object value)
        {
            int index = ((IList)innerList).IndexOf(value);
            if (index == -1) return;

            innerList.RemoveAt(index);

            OnPropertyChanged(nameof(Count));
            OnCollectionChanged(NotifyCollectionChangedAction.Remove, value, index);
        }

        object IList.this[int index]
        {
            get
            {
                return innerList[index];
            }

            set
            {
                object oldItem = ((IList)innerList)[index];
                if (Equals(oldItem, value)) return;

                ((IList)innerList)[index] = value;

                OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, value, index);
            }
        }

        bool IList.IsReadOnly => true;

        bool IList.IsFixedSize => false;

        int ICollection.Count => innerList.Count;
        #endregion
        #region Event invocations

        /// <summary>
        /// These overloads build event args only when a handler is attached and no update is open;
        /// that check is what lets OnCollectionChanged(args) invoke the delegate without testing it
        /// for null.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index)
        {
            if (CollectionChanged == null || updateCount > 0) return;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index));
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, object item, int index, int oldIndex)
        {
            if (CollectionChanged == null || updateCount > 0) return;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, item, index, oldIndex));
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            if (CollectionChanged == null || updateCount > 0) return;
            // NotifyCollectionChangedEventArgs takes the new item before the old one for Replace,
            // hence the swapped order here.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

        protected void OnCollectionChanged(NotifyCollectionChangedAction action, IList items, int index)
        {
            if (CollectionChanged == null || updateCount > 0) return;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, items, index));
        }

        protected void OnCollectionReset()
        {
            if (CollectionChanged == null || updateCount > 0) return;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        #endregion
        #region INotifyCollectionChanged implementation

        /// <summary>
        /// Runs handlers on the calling thread unless IsMarshalling is set, in which case they run
        /// later on the dispatcher thread; callers must already have checked CollectionChanged for
        /// null.
        /// </summary>
        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (isMarshalling)
                Application.Current.Dispatcher.BeginInvoke(CollectionChanged, this, args);
            else
                CollectionChanged(this, args);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        #endregion

        /// <summary>
        /// Each call must be balanced by EndUpdate; nested pairs are allowed.
        /// </summary>
        public void BeginUpdate()
        {
            updateCount++;
        }

        /// <summary>
        /// Events were dropped rather than queued during the update, so listeners learn of those
        /// changes only through this Reset.
        /// </summary>
        public void EndUpdate()
        {
            updateCount--;
            OnCollectionReset();
        }

        public bool IsMarshalling
        {
            get
            {
                return isMarshalling;
            }

            set
            {
                isMarshalling = value;
            }
        }

        /// <summary>
        /// Direct access to the backing list; changes made through it raise no events, so listeners
        /// have to be told separately, for example by a BeginUpdate/EndUpdate pair that raises a
        /// Reset.
        /// </summary>
        public List<T> InnerList
        {
            get
            {
                return innerList;
            }
        }

        /// <summary>
        /// Never replaced after construction; every member works on this same list.
        /// </summary>
        private readonly List<T> innerList;
    }
}
