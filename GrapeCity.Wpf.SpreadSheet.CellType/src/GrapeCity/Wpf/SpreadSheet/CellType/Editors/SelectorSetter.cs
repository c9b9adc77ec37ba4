namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// コントロールのプロパティに設定する値を格納したコレクション クラスです。
	/// </summary>
	/// <remarks>
	/// 一つの <see cref="Property"/> に対して一つの <see cref="Value"/> を格納します。
	/// Xaml で設定します。
	/// </remarks>
	public class SelectorSetter{

		/// <summary>
		/// 値を設定するプロパティの名前。
		/// </summary>
		public string Property {
			get { return _property; }
			set { _property = value; }
		}
		private string _property;

		/// <summary>
		/// 設定する値です。
		/// </summary>
		public string Value {
			get { return _value; }
			set { _value = value; }
		}

		private string _value;
	}
}
