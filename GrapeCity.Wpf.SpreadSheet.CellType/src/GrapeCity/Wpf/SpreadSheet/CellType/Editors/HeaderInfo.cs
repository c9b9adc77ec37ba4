using System;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// カレンダーのヘッダー情報を提供します。
	/// </summary>
	public class HeaderInfo {
		/// <summary>
		/// <see cref="HeaderInfo"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="startDate">ヘッダーの対象期間の開始日。</param>
		/// <param name="endDate">ヘッダーの対象期間の終了日。</param>
		/// <param name="mode">ヘッダーの対象カレンダー モード。</param>
		internal HeaderInfo(DateTime startDate, DateTime endDate, CalendarMode mode) {
			// The header's period and mode are set once here and have no setters, so a header
			// cannot be retargeted after construction.
			_startDate = startDate;
			_endDate = endDate;
			_mode = mode;
		}

		/// <summary>
		/// <see cref="HeaderInfo"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="startDate">ヘッダーの対象期間の開始日。</param>
		/// <param name="endDate">ヘッダーの対象期間の終了日。</param>
		/// <param name="mode">ヘッダーの対象カレンダー モード。</param>
		/// <param name="text">ヘッダー テキスト。</param>
		internal HeaderInfo(DateTime startDate, DateTime endDate, CalendarMode mode, string text)
			: this(startDate, endDate, mode) {
			// Text is only assigned by this overload; headers built with the three-argument
			// constructor leave Text null.
			this._text = text;
		}

		/// <summary>ヘッダーの対象期間の開始日。</summary>
		public DateTime StartDate {
			get { return _startDate; }
		}
		private DateTime _startDate;

		/// <summary>ヘッダーの対象期間の終了日。</summary>
		public DateTime EndDate {
			get { return _endDate; }
		}
		private DateTime _endDate;

		/// <summary>ヘッダーの対象カレンダー モード。</summary>
		internal CalendarMode Mode {
			get { return _mode; }
		}
		private readonly CalendarMode _mode;

		/// <summary>ヘッダー テキスト。</summary>
		public string Text {
			get { return _text; }
		}
		private string _text;
	}
}
