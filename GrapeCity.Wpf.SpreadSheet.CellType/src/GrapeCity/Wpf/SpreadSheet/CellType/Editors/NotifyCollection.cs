using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// Provides a collection that supports the notification of change.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public partial class NotifyCollection<T> : Collection<T>, INotifyEventSource
	{
		/// <summary>
		/// Counts nested notifications; it is active while at least one CollectionChanged raise is
		/// under way.
		/// </summary>
		private class ReentrancyGuard : IDisposable
		{
			private int _counter;

			public void Dispose()
			{
				this._counter--;
			}

			/// <summary>
			/// Enters the state of raising a change notification.
			/// </summary>
			public void Enter()
			{
				this._counter++;
			}

			/// <summary>
			/// Gets a value indicating whether a change notification is being raised.
			/// </summary>
			public bool IsActive
			{
				get
				{
					return this._counter > 0;
				}
			}
		}

		public int m_fnp<TItem>(global::System.Func<TItem, bool> arg0) => default!;
		public int m_fno<TItem>(int arg0, global::System.Predicate<global::GrapeCity.Windows.Text.ISegment> isFocusableSegment) => default!;
	}
	public partial class NotifyCollection<T> : Collection<T>, INotifyEventSource
	{
		private bool _locked;
		private FieldsChangingHandler _startPropertyChanged;
		private NotifyCollectionChangedEventHandler _collectionChanged;
		private ReentrancyGuard _sync = new ReentrancyGuard();

		/// <summary>
		/// Initialize a new instance of the <see cref="NotifyCollection"/> class.
		/// </summary>
		public NotifyCollection()
			: base()
		{ }
		/// <summary>
		/// Initialize a new instance of the <see cref="NotifyCollection"/> class with pre-set capacity that holds elements copied from specified enumerable collection.
		/// </summary>
		/// <param name="value"> Enumerable collection of T to fill the new collection with</param>
		/// <exception cref="ArgumentNullException">Argument is null.</exception>
		public NotifyCollection(IEnumerable<T> value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			this.AddInternal(value);
		}
		/// <summary>
		/// Appends elements from supplied collection to the collection.
		/// </summary>
		/// <param name="values">The collection which elements would be to added.</param>
		private void AddInternal(IEnumerable<T> values)
		{
			IList<T> items = this.Items;
			if (values != null && items != null)
			{
				using (IEnumerator<T> enumerator = values.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						items.Add(enumerator.Current);
					}
				}
			}
		}

		/// <summary>
		/// Enters the state of raising a change notification.
		/// </summary>
		/// <returns>An instance of ReentrancyGuard that leaves the state when disposed.</returns>
		internal IDisposable BeginReentrancy()
		{
			// The guard object is shared, so every scope that enters must be disposed exactly once
			// or IsActive stays true.
			this._sync.Enter();
			return this._sync;
		}

		/// <summary>
		/// Confirms the state of CollectionChanged.
		/// </summary>
		internal void ThrowIfReentrant()
		{
			// A change made during a notification is refused only when more than one handler is
			// attached; a single handler may still change the collection.
			if (this._sync.IsActive && _collectionChanged != null)
			{
				if (_collectionChanged.GetInvocationList().Length > 1)
				{
					throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
				}
			}
		}

		internal bool IsLocked
		{
			get
			{
				return this._locked;
			}
		}

		internal void Lock()
		{
			this._locked = true;
		}

		internal void Unlock()
		{
			this._locked = false;
		}
		/// <summary>
		/// This method is called when the Clear method is executed.
		/// </summary>
		/// <param name="items">An array of cleared items.</param>
		internal virtual void OnClearItems(T[] items)
		{

		}

		/// <summary>
		/// Removes all elements from the <see cref="NotifyCollection"/>.
		/// </summary>
		protected override void ClearItems()
		{
			// Every mutator checks the lock first and then reentrancy, before any notification is
			// raised.
			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();

			// The items are copied before clearing, so the pre-change event and OnClearItems still
			// see what was removed.
			T[] items = new T[this.Items.Count];

			this.Items.CopyTo(items, 0);

			// The pre-change notification is raised before the change, so its handlers still see
			// the old contents.
			this.RaiseItemChanged(CollectionAction.Reset, items);

			base.ClearItems();
			this.OnClearItems(items);
			this.OnCollectionChanged();
		}

		/// <summary>
		/// Inserts an element into the <see cref="NotifyCollection"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The object to insert.</param>
		/// <exception cref="InvalidOperationException">Validation is in progress.</exception>
		protected override void InsertItem(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();

			this.RaiseItemChanged(CollectionAction.Add, item);

			base.InsertItem(index, item);
			// When a CollectionChanged handler throws, the item just inserted is removed again so
			// the collection does not keep a change it refused.
			try
			{
				this.OnCollectionChanged(NotifyCollectionChangedAction.Add, item, index);
			}
			catch
			{
				this.Items.RemoveAt(index);

				throw;
			}
		}

		/// <summary>
		/// Inserts the item of the collection to the specified position.
		/// </summary>
		/// <param name="index">State of being inserted to result script.</param>
		/// <param name="value">Item to be inserted.</param>
		/// <exception cref="InvalidOperationException">Validation is in progress.</exception>
		protected virtual void InsertItems(int index, IEnumerable<T> value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (!(value is IList))
			{
				value = new List<T>(value);
			}

			// Every item is checked for null before any is added, so a null anywhere adds nothing.
			foreach (var item in value)
			{
				if (item == null)
				{
					throw new ArgumentException(SR.GetString("ArgumentException.CanNotAddNullItem"), "value");
				}
			}

			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();
			this.RaiseItemChanged(CollectionAction.Add, value);

			int addedCount = 0;
			// The items are appended with Items.Add at the end, so this is only correct when index
			// equals Count, as AddRange passes it.
			foreach (var item in value)
			{
				addedCount++;
				Items.Add(item);
			}

			try
			{
				this.OnCollectionChanged(NotifyCollectionChangedAction.Add, (value as IList) ?? new List<T>(value), index);
			}
			catch
			{
				// Rollback removes the appended items from the last back to the first: with index
				// 3 and 2 items it removes 4, then 3.
				for (int i = index + addedCount - 1; i >= index; i--)
				{
					Items.RemoveAt(i);
				}

				throw;
			}
		}
		/// <summary>
		/// Move the item of the collection to the specified position.
		/// </summary>
		/// <param name="oldIndex">The source position before movement.</param>
		/// <param name="newIndex">The destination position after movement.</param>
		internal void Move(int oldIndex, int newIndex)
		{
			this.ShiftItem(oldIndex, newIndex);
		}
		internal virtual void ShiftItem(int oldIndex, int newIndex)
		{
			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();

			T item = this[oldIndex];

			this.RaiseItemChanged(CollectionAction.Reset, item);

			// The move uses the base methods, so RemoveItem and InsertItem raise no Remove or Add
			// notification of their own.
			base.RemoveItem(oldIndex);
			base.InsertItem(newIndex, item);

			this.OnCollectionChanged(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex);
		}

		private void OnCollectionChanged()
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Removes the element at the specified index of the <see cref="NotifyCollection"/>.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		protected override void RemoveItem(int index)
		{
			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();

			T item = this[index];

			this.RaiseItemChanged(CollectionAction.Remove, item);
			base.RemoveItem(index);

			this.OnCollectionChanged(NotifyCollectionChangedAction.Remove, item, index);
		}

		/// <summary>
		/// Replaces the element at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to replace.</param>
		/// <param name="item">The new value for the element at the specified index.</param>
		/// <exception cref="InvalidOperationException">Validation is in progress.</exception>
		protected override void SetItem(int index, T item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			if (this.IsLocked)
			{
				throw new InvalidOperationException(SR.GetString("CollectionEx.OnValidate"));
			}

			this.ThrowIfReentrant();

			T oldItem = this[index];
			this.RaiseItemChanged(CollectionAction.Reset, new object[] { oldItem, item });

			base.SetItem(index, item);
			this.OnCollectionChanged(NotifyCollectionChangedAction.Replace, oldItem, item, index);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of <see cref="NotifyCollection"/>.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="InvalidOperationException">Validation is in progress.</exception>
		/// <exception cref="ArgumentNullException">The argument is null.</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public virtual void AddRange(T[] value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (value.Length == 0)
			{
				return;
			}

			int index = Items.Count;
			InsertItems(index, value);
		}

		/// <summary>
		/// Adds the elements of the specified collection to the end of <see cref="NotifyCollection"/>.
		/// </summary>
		/// <param name="value"></param>
		/// <exception cref="InvalidOperationException">Validation is in progress.</exception>
		/// <exception cref="ArgumentNullException">The argument is null.</exception>
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public virtual void AddRange(IEnumerable<T> value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			bool isValue = true;

			// This only reports an empty sequence through InsertItems, since isValue is always
			// true; an empty sequence still passes on.
			while (value.GetEnumerator().MoveNext())
			{
				isValue = true;
				break;
			}

			if (!isValue)
			{
				return;
			}

			int index = Items.Count;
			InsertItems(index, value);
		}

		/// <summary>
		/// Occurs when the collection changes.
		/// This method call to this method when the collection is changed.
		/// </summary>
		/// <param name="e">An instance of NotifyCollectionChangedEventArgs.</param>
		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (_collectionChanged != null)
			{
				// The guard is entered only when there is a handler, so ThrowIfReentrant sees
				// activity only while handlers run.
				using (this.BeginReentrancy())
				{
					this._collectionChanged(this, e);
				}
			}
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, IList value, int index)
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, value, index));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, object changedItem, int index)
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, changedItem, index));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex)
		{
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, changedItem, index, oldIndex));
		}

		private void OnCollectionChanged(NotifyCollectionChangedAction action, object oldItem, object newItem, int index)
        {
            // The event arguments constructor takes the new item before the old one, so the
            // arguments are swapped on purpose here.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(action, newItem, oldItem, index));
        }

		/// <summary>
		/// Raises the notification that precedes a change of the collection.
		/// </summary>
		/// <param name="e">An instance of ItemChangedEventArgs.</param>
		internal virtual void RaiseItemChanged(ItemChangedEventArgs e)
		{
			if (this._startPropertyChanged != null)
			{
				this._startPropertyChanged(this, e);
			}
		}

		private void RaiseItemChanged(CollectionAction action, object item)
		{
			this.RaiseItemChanged(new ItemChangedEventArgs(action, item));
		}
	}
}
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// Provides a collection that supports the notification of change.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class NotifyCollection<T> : INotifyEventSource, INotifyCollectionChanged
    {
        #region event
        /// <summary>
        /// Occurs before the collection is changed.
        /// </summary>
        internal event FieldsChangingHandler ItemChanged
        {
            add
            {
                _startPropertyChanged += value;
            }
            remove
            {
                _startPropertyChanged -= value;
            }
        }
        event FieldsChangingHandler INotifyEventSource.StartCollectionChanged
        {
            add
            {
                _startPropertyChanged += value;
            }
            remove
            {
                _startPropertyChanged -= value;
            }
        }
        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler original;
                NotifyCollectionChangedEventHandler onEventChanged = _collectionChanged;
                // Compare-and-swap retries until no other thread changed the delegate between
                // reading and writing it.
                do
                {
                    original = onEventChanged;
                    NotifyCollectionChangedEventHandler combined = (NotifyCollectionChangedEventHandler)Delegate.Combine(original, value);
                    onEventChanged = Interlocked.CompareExchange(ref _collectionChanged, combined, original);
                }
                while (onEventChanged != original);
            }
            remove
            {
                NotifyCollectionChangedEventHandler original;
                NotifyCollectionChangedEventHandler onEventChanged = _collectionChanged;
                do
                {
                    original = onEventChanged;
                    NotifyCollectionChangedEventHandler removed = (NotifyCollectionChangedEventHandler)Delegate.Remove(original, value);
                    onEventChanged = Interlocked.CompareExchange(ref _collectionChanged, removed, original);
                }
                while (onEventChanged != original);
            }
        }
        #endregion
    }
}
