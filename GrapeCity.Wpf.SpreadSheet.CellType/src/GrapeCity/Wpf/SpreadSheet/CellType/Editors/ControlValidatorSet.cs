/*
 * Holds an editor's validators in a collection that is created on first read and is the XAML
 * content property, along with an internal expandable flag. The flag is a dependency property
 * whose change callback copies each new value into a plain field, and IsExpandableCached returns
 * that field rather than calling GetValue. CreateDefault builds a set holding a single
 * RangeValidator.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors {
  /// <summary>
  /// エディターの <see cref="ControlValidator"/> オブジェクトを管理するセットを表します。
  /// </summary>
  /// <seealso cref="ControlValidatorCollection"/>
  [System.ComponentModel.TypeConverterAttribute(typeof(ControlValidatorSetTypeConverter))]
  [System.Windows.Markup.ContentProperty("ControlValidators")]
  public sealed class ControlValidatorSet : DependencyObject {
    private ControlValidatorCollection _controlValidators;

    /// <summary>
    /// <see cref="ControlValidatorSet"/> のインスタンスを初期化します。
    /// </summary>
    public ControlValidatorSet() { }

    /// <summary>
    /// エディターの <see cref="ControlValidator"/> オブジェクトを管理するコレクションを取得します。
    /// </summary>
    public ControlValidatorCollection ControlValidators {
      // Created on first read, so a set never returns null and XAML content can be added straight
      // into it.
      get {
        if (_controlValidators == null) {
          _controlValidators = new ControlValidatorCollection();
        }
        return _controlValidators;
      }
    }

    /// <summary>
    /// 展開可能かどうかを表す依存関係プロパティを識別します。
    /// </summary>
    internal static readonly DependencyProperty IsExpandableProperty =
        DependencyProperty.Register("IsExpandable", typeof(bool), typeof(ControlValidatorSet),
            new PropertyMetadata(true, IsExpandableChanged)
        );

    internal bool expandableOverride;

    /// <summary>
    /// 展開可能かどうかを取得または設定します。
    /// </summary>
    internal bool IsExpandable {
      get { return (bool)GetValue(IsExpandableProperty); }
      set { this.SetValue(IsExpandableProperty, value); }
    }

    private static void IsExpandableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
      var csc = d as ControlValidatorSet;
      if (csc != null) {
        csc._expandable = (bool)e.NewValue;
      }
    }



    /// <summary>
    /// Starts true to match the dependency property's default, because the change callback only
    /// runs when the value actually changes.
    /// </summary>
    private bool _expandable = true;
    internal bool IsExpandableCached {
      get {
        return _expandable;
      }
    }
    internal static ControlValidatorSet CreateDefault() {
      ControlValidatorSet cvs = new ControlValidatorSet();
      cvs.ControlValidators.Add(new RangeValidator());
      return cvs;
    }
  }
}
