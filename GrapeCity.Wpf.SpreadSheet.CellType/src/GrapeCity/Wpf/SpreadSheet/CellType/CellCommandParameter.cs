/*
 * Immutable snapshot of a button cell's worksheet, row, column and custom parameter, handed to a
 * ButtonCellType's Command. Only this assembly can create it, through the internal constructor.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
  public class CellCommandParameter
  {
    private readonly int _row;
    private readonly int _column;
    private readonly IWorksheet _worksheet;
    private readonly object _customCommandParameter;

    public int Row => _row;

    public int Column => _column;

    public IWorksheet Worksheet => _worksheet;

    public object CustomCommandParameter => _customCommandParameter;

    internal CellCommandParameter(IWorksheet worksheet, int row, int column, object createCustomCommandParameter)
    {
      _worksheet = worksheet;
      _row = row;
      _column = column;
      _customCommandParameter = createCustomCommandParameter;
    }
  }
}
