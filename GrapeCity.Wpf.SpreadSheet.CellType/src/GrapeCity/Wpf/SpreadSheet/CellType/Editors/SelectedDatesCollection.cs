/*
 * Presents a calendar's selected dates as a collection of day values backed by a
 * NotifyingDateRangeList, raising collection and property change notifications itself. Inserts and
 * sets strip the time part and skip dates already present, so each day appears once. AddRange
 * walks one day at a time from start toward end and, in single-range mode, stops at the first date
 * the owning calendar reports as not enabled. ReplaceDates swaps the whole backing list at once
 * and then reports per-date Remove and Add events found by comparing the old and new sets.
 */
using System;
using System.Windows;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// 選択された日付のコレクションを表します。
	/// </summary>
	public sealed class SelectedDatesCollection : Collection<DateTime>, INotifyCollectionChanged, INotifyPropertyChanged {
		private const string CountPropertyName = "Count";
		private const string IndexerName = "Item[]";

		private PropertyChangedEventHandler _propertyChanged;
		private GcDropDownCalendar _owner;

		/// <summary>
		/// The list passed to the base becomes Items, which DateList casts back to
		/// NotifyingDateRangeList.
		/// </summary>
		internal SelectedDatesCollection(GcDropDownCalendar owner, NotifyingDateRangeList list)
			: base(list) {
				_owner = owner;
		}

		private NotifyCollectionChangedEventHandler _collectionChanged;

		/// <summary>
		/// 指定した開始日と終了日の間のすべての日付を追加します。
		/// </summary>
		/// <param name="start">追加範囲の先頭の年、月、日</param>
		/// <param name="end">追加範囲の最終の年、月、日</param>
		public void AddRange(DateTime start, DateTime end) {
			start = start.Date;
			end = end.Date;
			// Reversed range: the walk runs backward from start down to end, so dates are added in
			// descending order; for example, start Jan 5 and end Jan 3 add 5, 4, then 3.
			if (end < start) {
				if (DateList.ContainsRange(end, start) == true) {
					return;
				} else {
					for (var day = start; ; day -= DateRangeCollection.OneDay) {
						if (!Items.Contains(day)) {
							// In SingleRange mode the walk stops at the first disabled day and
							// keeps the days already added, so the range is cut there rather than
							// skipping over the gap.
							if (_owner.SelectionMode == CalendarSelectionMode.SingleRange && !_owner.IsEnabledDate(day)) {
								return;
							}
							this.Add(day);
						}
						// The break test comes after the add, so end itself is included.
						if (day <= end) break;
					}
				}
			} else {
				if (DateList.ContainsRange(start, end) == true) {
					return;
				}
				for (var day = start; ; day += DateRangeCollection.OneDay) {
					if (!Items.Contains(day)) {
						if (_owner.SelectionMode == CalendarSelectionMode.SingleRange && !_owner.IsEnabledDate(day)) {
							return;
						}
						this.Add(day);
					}
					if (day >= end) break;
				}
			}
		}

		protected override void InsertItem(int index, DateTime item) {
			item = item.Date; 
			if (!Items.Contains(item)) {
				base.InsertItem(index, item);
				OnPropertyChanged(CountPropertyName);
				OnPropertyChanged(IndexerName);
				// The Add event reports the position IndexOf finds in DateList, not the index that
				// was requested.
				index = this.DateList.IndexOf(item);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
			}
		}

		protected override void RemoveItem(int index) {
			var rv = Items[index];
			if (Items.Contains(rv)) {
				base.RemoveItem(index);
				OnPropertyChanged(CountPropertyName);
				OnPropertyChanged(IndexerName);
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, rv, index));
			}
		}

		protected override void ClearItems() {
			base.ClearItems();
			OnPropertyChanged(CountPropertyName);
			OnPropertyChanged(IndexerName);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// Replacement goes through Remove and then Insert, so listeners see a Remove followed by
		/// an Add instead of a Replace action.
		/// </summary>
		protected override void SetItem(int index, DateTime item) {
			item = item.Date;
			var rv = Items[index];
			Remove(rv);
			Insert(index, item);
		}

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (_collectionChanged != null)
				_collectionChanged(this, e);
		}

		private void OnPropertyChanged(PropertyChangedEventArgs e) {
			if (_propertyChanged != null)
				_propertyChanged(this, e);
		}

		private void OnPropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}


		internal void ReplaceDates(DateRangeCollection dates){
			DateRangeCollection beforeDates = DateList.Clone();
			DateRangeCollection afterDates = dates;

			DateList.Clear();
			DateList.AddCollection(afterDates);

			// i counts the dates kept so far, so each Remove index is the date's position once the
			// earlier removals have been applied.
			int i = 0;
			//Removeイベント
			foreach (DateTime day in beforeDates) {
				if (!afterDates.Contains(day)) {
					OnPropertyChanged(CountPropertyName);
					OnPropertyChanged(IndexerName);
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, day, i));
				} else {
					i++;
				}
			}
			//Addイベント
			i = 0;
			// Add indexes are positions in the new list, counting every date whether or not it was
			// added.
			foreach (DateTime day in afterDates) {
				if(!beforeDates.Contains(day)){
					OnPropertyChanged(CountPropertyName);
					OnPropertyChanged(IndexerName);
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, day, i));
				}
				i++;
			}
		}

		internal NotifyingDateRangeList DateList {
			get {
				return Items as NotifyingDateRangeList;
			}
		}

		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
			add { _propertyChanged += value; }
			remove { _propertyChanged -= value; }
		}

		/// <summary>
		/// コレクションの変更時に発生します。
		/// </summary>
		/// <returns>
		/// System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged イベント。
		/// </returns>
		public event NotifyCollectionChangedEventHandler CollectionChanged {
			add { _collectionChanged += value; }
			remove { _collectionChanged -= value; }
		}
	}
}
