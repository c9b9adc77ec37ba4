using System.Collections.ObjectModel;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
  /// <summary>
  /// エディターの <see cref="ControlValidatorSet"/> の <see cref="ControlValidator"/> オブジェクトを管理するコレクションを表します。
  /// </summary>
  /// <seealso cref="ControlValidatorSet"/>
  /// <seealso cref="ControlValidator"/>
  public sealed class ControlValidatorCollection : ObservableCollection<ControlValidator> {
    /// <summary>
    /// <see cref="ControlValidatorCollection"/> のインスタンスを初期化します。
    /// </summary>
    public ControlValidatorCollection() { }
  }
}
