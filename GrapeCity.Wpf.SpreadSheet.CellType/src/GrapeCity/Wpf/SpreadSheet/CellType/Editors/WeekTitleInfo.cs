/*
 * Holds the weekday shown in one calendar header cell and exposes its short name from
 * CalendarDefaults; changing the weekday raises PropertyChanged for both DayOfWeek and Text, since
 * Text is derived from it.
 */
using System;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// 上側のヘッダー セルの情報を提供します。
	/// </summary>
	public class WeekTitleInfo : INotifyPropertyChanged {
		/// <summary>
		/// <see cref="WeekTitleInfo"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="index">表示する曜日のインデックス。 </param>
		internal WeekTitleInfo(System.DayOfWeek index) {
			_index = index;
		}

		/// <summary>表示する曜日</summary>
		public System.DayOfWeek DayOfWeek {
			get { return _index; }
			internal set {
				// Assigning the same weekday raises nothing.
				if (_index != value) {
					_index = value;
					OnPropertyChanged(DayOfWeekPropertyName);
					OnPropertyChanged(TextPropertyName);
				}
			}
		}
		private System.DayOfWeek _index;

		/// <summary>現在の曜日の略称</summary>
		public string Text {
			// Computed on every read, not stored.
			get { return CalendarDefaults.Instance.GetDayOfWeekShortName(_index); }
		}

		private event PropertyChangedEventHandler PropertyChangedCore;
		private const string DayOfWeekPropertyName = "DayOfWeek";
		private const string TextPropertyName = "Text";

		private void OnPropertyChanged(PropertyChangedEventArgs e) {
			if (PropertyChangedCore != null) {
				PropertyChangedCore(this, e);
			}
		}

		private void OnPropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Implemented explicitly, so handlers can attach only through the INotifyPropertyChanged
		/// interface.
		/// </summary>
		event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged {
			add { PropertyChangedCore += value; }
			remove { PropertyChangedCore -= value; }
		}
	}
}
