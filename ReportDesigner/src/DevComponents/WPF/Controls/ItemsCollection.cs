/*
 * Presents a source collection, connected only on first use, as a CollectionView and IList for a
 * host control. On first use it connects to the enumerable from an IEnumerableProvider, or to an
 * internal ObservableCollection<object> when there is no provider. It then fetches that
 * collection's default view from CollectionViewSource and forwards view members such as Count,
 * IndexOf and currency moves to it. Change notifications from that view, or from the source itself
 * when no view exists, are re-raised as this object's CollectionChanged, except while Move is
 * running. An externally supplied SortDescriptionCollection is mirrored into the inner view's
 * SortDescriptions, and the IList members edit the underlying list directly.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DevComponents.WPF.Controls
{
    public class ItemsCollection : CollectionView, IList
    {
        /// <summary>
        /// True only inside Move, so the Remove and Insert it performs reach listeners as one Move
        /// event instead of a removal followed by an addition.
        /// </summary>
        private bool _SuspendCollectionChanged;

        /// <summary>
        /// Occurs when the items change (the collection view keeps the event protected).
        /// </summary>
        public new event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Handlers are stored on the base event, so the OnCollectionChanged calls made
            // throughout this class raise them.
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
        private IItemsControl _Host;

        /// <summary>
        /// Default view of _Collection obtained from CollectionViewSource; null until a collection
        /// is connected, and null again after DisconnectCollection.
        /// </summary>
        private CollectionView _CollectionView;
        /// <summary>
        /// Underlying source; null means nothing is connected yet, and most members then call
        /// EnsureCollectionView to connect one.
        /// </summary>
        private IEnumerable _Collection;
        /// <summary>
        /// Supplies the enumerable that EnsureCollectionView connects to; it is consulted only
        /// while _Collection is null.
        /// </summary>
        private IEnumerableProvider _EnumerableProvider;

        /// <summary>
        /// Sort order set from outside; its contents are copied into the inner view's
        /// SortDescriptions whenever that view can sort.
        /// </summary>
        private SortDescriptionCollection _EffectiveSortDescriptions;

        /// <summary>
        /// The base view gets an empty sequence because the data members are overridden to read
        /// from _CollectionView instead; no collection is connected until first access.
        /// </summary>
        public ItemsCollection(IItemsControl host)
            : base(Enumerable.Empty<object>())
        {
            _Host = host;
        }

        #region collection

        /// <summary>
        /// Answered by the provider when one is set, otherwise by the connected source, and false
        /// when none is connected. It does not call EnsureCollectionView, so querying it never
        /// creates the internal collection.
        /// </summary>
        public bool HasItems
        {
            get
            {
                if (_EnumerableProvider != null)
                    return _EnumerableProvider.HasItems;

                return _Collection != null && _Collection.HasItems();
            }
        }

        /// <summary>
        /// IndexOf locates the item through the view. The item is then removed from and reinserted
        /// into the underlying list with forwarding suspended. An item that is not found throws,
        /// and an unchanged index returns without any edit or event.
        /// </summary>
        public void Move(object item, int newIndex)
        {
            int oldIndex = IndexOf(item);
            if (oldIndex < 0)
                throw new InvalidOperationException("Cannot move item, item is not a member of the collection");

            if (oldIndex == newIndex)
                return;

            _SuspendCollectionChanged = true;
            try
            {
                Remove(item);
                Insert(newIndex, item);
            }
            finally
            {
                _SuspendCollectionChanged = false;
            }

            // The Move event reports newIndex as the new position and oldIndex as the original
            // one, for example moving the item at 1 to 3 reports old 1 and new 3. If Remove or
            // Insert throws, the suppression flag is cleared before the exception propagates.
            OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        /// <summary>
        /// Set to true only when EnsureCollectionView falls back to its own ObservableCollection;
        /// no code in this class sets it back to false.
        /// </summary>
        internal bool UsingInternalCollection
        {
            get;
            private set;
        }

        /// <summary>
        /// Connects a collection first if needed, so when there is no provider this reports true
        /// for the internal ObservableCollection.
        /// </summary>
        internal bool IsList
        {
            get
            {
                if (_Collection == null)
                    EnsureCollectionView();

                return _Collection is IList;
            }
        }

        /// <summary>
        /// Uses reference comparison, so an unchanged provider raises nothing. An already connected
        /// collection is not replaced here, because EnsureCollectionView asks the provider only
        /// while _Collection is null, but listeners still receive a Reset.
        /// </summary>
        internal void SetEnumerationProvider(IEnumerableProvider provider)
        {
            if (provider == _EnumerableProvider)
                return;

            _EnumerableProvider = provider;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Assigns the source collection
        /// </summary>
        /// <param name="newCollection">Collection to be used as the source</param>
        internal void SetSourceCollection(IEnumerable newCollection)
        {
            // Uses reference comparison, so assigning the same instance raises no Reset. Passing
            // null disconnects the current source and leaves _Collection null, so the next member
            // access connects through the provider or the internal collection.
            if (newCollection != _Collection)
            {
                ConnectCollection(newCollection);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Checked by reference first, so setting the same collection again does nothing.
        /// </summary>
        internal void SetEffectiveSortDescriptions(SortDescriptionCollection sort)
        {
            if (_EffectiveSortDescriptions == sort)
                return;

            // When clearing, stop listening to the old collection and empty the inner view's sort
            // so the view no longer sorts.
            if (sort == null && _EffectiveSortDescriptions != null)
            {
                ((INotifyCollectionChanged)_EffectiveSortDescriptions).CollectionChanged -= HandleSortDescriptionsChanged;
                if (_CollectionView != null && _CollectionView.SortDescriptions.Count > 0)
                    _CollectionView.SortDescriptions.Clear();
            }

            _EffectiveSortDescriptions = sort;

            if (_EffectiveSortDescriptions == null)
                return;

            ((INotifyCollectionChanged)_EffectiveSortDescriptions).CollectionChanged += HandleSortDescriptionsChanged;

            // Without a sortable view the new order is only stored; ConnectCollection copies it in
            // when a view is connected later.
            if (_CollectionView == null || !_CollectionView.CanSort)
                return;

            ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged -= HandleCollectionViewSortDescriptionsChanged;
            // The view's own sort-change handler is detached around the copy because each Clear or
            // Add would otherwise trigger a Refresh; a single Refresh follows instead.
            CloneSortDescriptions(_EffectiveSortDescriptions, _CollectionView.SortDescriptions);
            ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged += HandleCollectionViewSortDescriptionsChanged;
            Refresh();
        }

        /// <summary>
        /// Checks the raw list without connecting anything or applying the view's filter; returns
        /// false when no source is connected or the source is not an IList.
        /// </summary>
        internal bool UnderlyingCollectionContains(object item)
        {
            IList listCollection = _Collection as IList;
            return listCollection != null && listCollection.Contains(item);
        }
        #endregion

        #region CollectionView Support
        /// <summary>
        /// Like the other view members below, this connects a collection on first use and then
        /// forwards to its default view, so results reflect that collection rather than the empty
        /// sequence given to the base constructor.
        /// </summary>
        public override bool CanFilter
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.CanFilter;
            }
        }

        public override bool CanSort
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.CanSort;
            }
        }

        /// <summary>
        /// Returns the inner view's collection, so sort changes made through it act on the view
        /// directly and trigger HandleCollectionViewSortDescriptionsChanged rather than going
        /// through _EffectiveSortDescriptions.
        /// </summary>
        public override SortDescriptionCollection SortDescriptions
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();

                return _CollectionView.SortDescriptions;
            }
        }

        /// <summary>
        /// Does nothing before a view is connected. A view flagged as stale is refreshed, and
        /// HandleCollectionChanged forwards its own Reset; otherwise a Reset is raised here so
        /// listeners still re-read the items.
        /// </summary>
        protected override void RefreshOverride()
        {
            if (_CollectionView == null)
                return;

            if (_CollectionView.NeedsRefresh)
                _CollectionView.Refresh();
            else
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override int IndexOf(object item)
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.IndexOf(item);
        }

        public override int Count
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.Count;
            }
        }

        public override object CurrentItem
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.CurrentItem;
            }
        }

        public override int CurrentPosition
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.CurrentPosition;
            }
        }

        public override CultureInfo Culture
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.Culture;
            }
            set
            {
                if (_CollectionView == null)
                    EnsureCollectionView();

                _CollectionView.Culture = value;
            }
        }

        /// <summary>
        /// Enumerates the inner view, so items come out in its sorted and filtered order.
        /// </summary>
        protected override System.Collections.IEnumerator GetEnumerator()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return ((IEnumerable)_CollectionView).GetEnumerator();
        }

        public override object GetItemAt(int index)
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.GetItemAt(index);
        }

        public override bool IsCurrentAfterLast
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.IsCurrentAfterLast;
            }
        }

        public override bool IsCurrentBeforeFirst
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.IsCurrentBeforeFirst;
            }
        }

        /// <summary>
        /// Based on HasItems, so it does not force a connection, and it reads the provider or the
        /// source rather than the view.
        /// </summary>
        public override bool IsEmpty
        {
            get
            {
                return !HasItems;
            }
        }

        public override bool MoveCurrentTo(object item)
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentTo(item);
        }

        public override bool MoveCurrentToFirst()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentToFirst();
        }

        public override bool MoveCurrentToLast()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentToLast();
        }

        public override bool MoveCurrentToNext()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentToNext();
        }

        public override bool MoveCurrentToPosition(int position)
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentToPosition(position);
        }

        public override bool MoveCurrentToPrevious()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.MoveCurrentToPrevious();
        }

        public override bool NeedsRefresh
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.NeedsRefresh;
            }
        }

        public override bool PassesFilter(object item)
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.PassesFilter(item);
        }

        public override IDisposable DeferRefresh()
        {
            if (_CollectionView == null)
                EnsureCollectionView();
            return _CollectionView.DeferRefresh();
        }

        public override IComparer Comparer
        {
            get
            {
                if (_CollectionView == null)
                    EnsureCollectionView();
                return _CollectionView.Comparer;
            }
        }

        #endregion

        #region IList Methods
        /// <summary>
        /// Returns the underlying collection, not the inner view, and connects one first if needed.
        /// </summary>
        public override IEnumerable SourceCollection
        {
            get
            {
                if (_Collection == null)
                    EnsureCollectionView();
                return _Collection;
            }
        }

        /// <summary>
        /// Like the other IList members, this edits the underlying list, not the view; any change
        /// notice the view raises for the edit is forwarded by HandleCollectionChanged. A source
        /// that is not an IList throws InvalidOperationException.
        /// </summary>
        public int Add(object value)
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list == null)
                throw new InvalidOperationException("Collection is not an IList.");
            return list.Add(value);
        }

        public void Clear()
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list != null)
                list.Clear();
            else
                throw new InvalidOperationException("Collection is not an IList.");

        }

        public void Insert(int index, object value)
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list == null)
                throw new InvalidOperationException("Collection is not an IList.");
            list.Insert(index, value);
        }

        /// <summary>
        /// Reports true instead of throwing when the source is not an IList, so callers treat such
        /// a source as unmodifiable.
        /// </summary>
        public bool IsFixedSize
        {
            get 
            {
                EnsureCollectionView();
                IList list = _Collection as IList;
                return list == null || list.IsFixedSize;
            }
        }

        public bool IsReadOnly
        {
            get 
            {
                EnsureCollectionView();
                IList list = _Collection as IList;
                return list == null || list.IsReadOnly;
            }
        }

        public void Remove(object value)
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list == null)
                throw new InvalidOperationException("Collection is not an IList.");
            list.Remove(value);
        }

        public void RemoveAt(int index)
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list == null)
                throw new InvalidOperationException("Collection is not an IList.");
            list.RemoveAt(index);
        }

        /// <summary>
        /// Getting reads through the view, so the index counts the view's sorted and filtered
        /// positions; setting writes the underlying list at that index.
        /// </summary>
        public object this[int index]
        {
            get { return GetItemAt(index); }
            set 
            {
                EnsureCollectionView();
                IList list = _Collection as IList;
                if (list == null)
                    throw new InvalidOperationException("Collection is not an IList.");
                list[index] = value;
            }
        }

        /// <summary>
        /// Copies in the underlying list's order, not the view's.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            EnsureCollectionView();
            IList list = _Collection as IList;
            if (list == null)
                throw new InvalidOperationException("Collection is not an IList.");
            list.CopyTo(array, index);
        }

        /// <summary>
        /// Unlike IsFixedSize and IsReadOnly, this and SyncRoot throw when the source is not an
        /// IList.
        /// </summary>
        public bool IsSynchronized
        {
            get 
            {
                EnsureCollectionView();
                IList list = _Collection as IList;
                if (list == null)
                    throw new InvalidOperationException("Collection is not an IList.");
                return list.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get 
            {
                EnsureCollectionView();
                IList list = _Collection as IList;
                if (list == null)
                    throw new InvalidOperationException("Collection is not an IList.");
                return list.SyncRoot;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing once a collection is connected. The provider takes precedence over the
        /// internal fallback; if the provider returns null, _Collection stays null and the next
        /// call asks the provider again.
        /// </summary>
        private void EnsureCollectionView()
        {
            if (_Collection != null)
                return;

            IEnumerableProvider provider = _EnumerableProvider;
            if (provider != null)
            {
                ConnectCollection(provider.GetEnumerable());
                return;
            }

            UsingInternalCollection = true;
            // If we don't have a collection then switch to using ObservableCollection
            ConnectCollection(new System.Collections.ObjectModel.ObservableCollection<object>());
        }

        /// <summary>
        /// Disconnects the previous source first so no handlers stay attached to it. With a view,
        /// changes are heard from the view and the effective sort is copied in. Without one,
        /// changes are heard from the source directly when it implements INotifyCollectionChanged.
        /// </summary>
        private void ConnectCollection(IEnumerable collection)
        {
            if (_Collection != null)
                DisconnectCollection();

            _Collection = collection;
            if (_Collection == null)
                return;

            // GetDefaultView returns the default view that other bindings to the same collection
            // also receive, so sort descriptions copied into it are visible to them too.
            _CollectionView = (CollectionView)CollectionViewSource.GetDefaultView(_Collection);
            if (_CollectionView != null)
            {
                ((INotifyCollectionChanged)_CollectionView).CollectionChanged += HandleCollectionChanged;

                // Handle SortDescriptions
                if (!_CollectionView.CanSort)
                    return;

                // The view-sort handler is detached before copying so the copy triggers no
                // Refresh, and no Refresh runs after it here either.
                if (_EffectiveSortDescriptions != null)
                {
                    ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged -= HandleCollectionViewSortDescriptionsChanged;
                    CloneSortDescriptions(_EffectiveSortDescriptions, _CollectionView.SortDescriptions);
                }
                ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged += HandleCollectionViewSortDescriptionsChanged;
            }
            else
            {
                INotifyCollectionChanged ncc = _Collection as INotifyCollectionChanged;
                if (ncc != null)
                    ncc.CollectionChanged +=HandleCollectionChanged;
            }
        }

        /// <summary>
        /// Drops inner events while Move is editing the list; every other change is re-raised
        /// unchanged as this object's CollectionChanged.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_SuspendCollectionChanged)
                return;

            OnCollectionChanged(e);
        }

        /// <summary>
        /// Applies the incremental change from _EffectiveSortDescriptions to the view's collection,
        /// with the view's handler detached so only the single Refresh below runs.
        /// </summary>
        private void HandleSortDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // All changes to sorting should be mirrored in the underlying CollectionViews
            if (_CollectionView == null || !_CollectionView.CanSort)
                return;

            ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged -= HandleCollectionViewSortDescriptionsChanged;
            SyncSortDescriptions(_EffectiveSortDescriptions, _CollectionView.SortDescriptions, e);
            ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged += HandleCollectionViewSortDescriptionsChanged;
            Refresh();
        }

        private void HandleCollectionViewSortDescriptionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Refresh the collection view when its sorting changes to cause the sorted collection to update
            Refresh();
        }

        private void DisconnectCollection()
        {
            if (_CollectionView != null)
            {
                ((INotifyCollectionChanged)_CollectionView.SortDescriptions).CollectionChanged -= 
                        HandleCollectionViewSortDescriptionsChanged;
                ((INotifyCollectionChanged)_CollectionView).CollectionChanged -= HandleCollectionChanged;
                _CollectionView = null;
            }

            if (_Collection == null)
                return;

            // This removes the handler that was attached directly to the source. The handler that
            // ConnectCollection attached to the view is removed above.
            INotifyCollectionChanged incc = _Collection as INotifyCollectionChanged;
            if (incc != null)
                incc.CollectionChanged -= HandleCollectionChanged;
            _Collection = null;
        }

        /// <summary>
        /// Translates one change event on master into clone. Add inserts the new items starting at
        /// NewStartingIndex, so two descriptions added at 1 go to 1 and 2. The index advances even
        /// when an insert throws, and such failures are swallowed. Remove deletes by value, and
        /// Reset, Move and Replace fall back to a full copy.
        /// </summary>
        private void SyncSortDescriptions(SortDescriptionCollection master, 
                     SortDescriptionCollection clone, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:     // EffectiveSortDesc -> SD
                    int addIndex = e.NewStartingIndex;
                    foreach (SortDescription currSd in e.NewItems)
                    {
                        try
                        {
                            clone.Insert(addIndex++, currSd);
                        }
                        catch
                        {
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:  // EffectiveSortDesc -> SD
                    foreach (SortDescription currSd in e.OldItems)
                        clone.Remove(currSd);
                    break;

                case NotifyCollectionChangedAction.Reset:
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Replace:
                    CloneSortDescriptions(master, clone);
                    break;
            }
        }

        /// <summary>
        /// Compares element by element and returns early when the two already match, so an
        /// unchanged clone raises no change events. For example, master [Name ascending, Date
        /// descending] against clone [Name ascending] differs in count, so clone is cleared and
        /// both entries are added.
        /// </summary>
        private void CloneSortDescriptions(SortDescriptionCollection master, SortDescriptionCollection clone)
        {
            bool identical = (master.Count == clone.Count);

            if (identical)
            {
                for (int i = 0; i < master.Count; i++)
                {
                    if (!master[i].Equals(clone[i]))
                    {
                        identical = false;
                        break;
                    }
                }
            }

            if (identical)
                return;

            if (clone.Count > 0)
                clone.Clear();

            foreach (SortDescription currSd in master)
            {
                try
                {
                    clone.Add(currSd);
                }
                catch (InvalidOperationException)
                {
                    // Duplicate sort description added - ignore
                }
            }
        }
    }
}
