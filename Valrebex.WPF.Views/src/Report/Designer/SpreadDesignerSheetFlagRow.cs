using System.Collections.Generic;
using System.Linq;
using GrapeCity.Spreadsheet;
using Spreado.Design;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// One sheet's row in the report and export flag grids: the flags are read from the sheet's
/// names when the row is made and written back only by <see cref="Apply"/>.
/// </summary>
internal sealed class SpreadDesignerSheetFlagRow
{
    private readonly IWorksheet _worksheet;
    private readonly string[] _flagNames;
    private readonly bool[] _values;

    internal SpreadDesignerSheetFlagRow(string sheetName, IReadOnlyList<string> flagNames, IWorksheet worksheet)
    {
        SheetName = sheetName;
        _worksheet = worksheet;
        _flagNames = flagNames.ToArray();
        _values = _flagNames.Select(flag => NamedRanges.GetWorksheetBool(worksheet, flag)).ToArray();
    }

    internal string SheetName { get; }

    internal bool this[int index]
    {
        get => _values[index];
        set => _values[index] = value;
    }

    internal void Apply()
    {
        for (var i = 0; i < _flagNames.Length; i++)
        {
            NamedRanges.SetWorksheetBool(_worksheet, _flagNames[i], _values[i]);
        }
    }
}
