/*
 * Wraps a MaskFieldsEditor in a fields input container and passes this container type to the
 * editor's command-binding registration on every construction.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class MaskInputContainer : FieldsInputContainer
{
  public MaskInputContainer(MaskFieldsEditor maskEditor) : base(maskEditor)
  {
    MaskFieldsEditor.RegisterCommandBindings(typeof (MaskInputContainer));
  }
}
