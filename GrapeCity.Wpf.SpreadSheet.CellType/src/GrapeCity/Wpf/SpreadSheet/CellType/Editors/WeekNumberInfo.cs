namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// 左側のヘッダー セルの情報を提供します。
	/// </summary>
	public class WeekNumberInfo {
		/// <summary>
		/// <see cref="WeekNumberInfo"/> のインスタンスを初期化します。
		/// </summary>
		/// <param name="number">週番号。 </param>
		internal WeekNumberInfo(int number) {
			_number = number;
		}

		/// <summary>週番号。 </summary>
		public int Number {
			get { return _number; }
		}
		private int _number;

		/// <summary>数値をその同等の文字列に変換します。</summary>
		public string Text {
			// Formatted with the current culture, so the digits shown follow the user's locale
			// rather than the invariant one.
			get { return _number.ToString(System.Globalization.CultureInfo.CurrentCulture); }
		}
	}
}
