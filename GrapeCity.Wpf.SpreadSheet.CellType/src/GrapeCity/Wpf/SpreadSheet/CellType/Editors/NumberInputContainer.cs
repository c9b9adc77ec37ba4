/*
 * Wraps a NumberFieldsEditor in a fields input container, registers the editor's commands for this
 * type, and right-aligns the fields after each template is applied.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class NumberInputContainer : FieldsInputContainer
{
  public NumberInputContainer(NumberFieldsEditor numberEditor) : base(numberEditor)
  {
    NumberFieldsEditor.RegisterCommands(typeof (NumberInputContainer), true);
  }

  public override void OnApplyTemplate()
  {
    base.OnApplyTemplate();
    // These assignments come after the base call, so they replace any alignment it set.
    this.FieldsHorizontalAlignment = HorizontalAlignment.Right;
    this.FieldsVerticalAlignment = VerticalAlignment.Top;
  }
}
