using System;
using System.Collections.ObjectModel;
using System.Text;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
	/// <summary>
	/// コントロールのプロパティに設定する値を格納したコレクション クラスです。
	/// </summary>
	/// <remarks>
	/// Xaml で設定します。
	/// </remarks>
	public class SelectorSetterCollection : Collection<SelectorSetter> {
		/// <summary>指定したインデックスの位置に要素を挿入します。</summary>
		/// <param name="index">要素が挿入されるインデックス。 </param>
		/// <param name="item">挿入される要素。 </param>
		/// <exception cref="ArgumentException">item(<see cref="SelectorSetter.Property"/>プロパティ)が<see langword="null"/> か空。</exception>
		protected override void InsertItem(int index, SelectorSetter item) {
			// A setter without a property name could never be applied, so it is rejected when
			// added; a null item throws on the Property access.
			if (string.IsNullOrEmpty(item.Property)) {
				throw new ArgumentException(SR.GetString("SelectorSetterCollection.ItemPropertyInvalid", new object[] { "Property", "item" }));
			}
			base.InsertItem(index, item);
		}
	}
}
