/*
 * Wraps a DateTimeFieldsEditor in a fields input container and passes this container type to the
 * editor's command-handler registration on every construction.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows;

#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class DateInputContainer : FieldsInputContainer
{
  public DateInputContainer(DateTimeFieldsEditor dateEditor) : base(dateEditor)
  {
    DateTimeFieldsEditor.RegisterCommandHandlers(typeof (DateInputContainer));
  }
}
