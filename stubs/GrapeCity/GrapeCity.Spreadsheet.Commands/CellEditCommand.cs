// Stand-in for GrapeCity.Spreadsheet.Commands.CellEditCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class CellEditCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public CellEditCommand(global::GrapeCity.Spreadsheet.Worksheet arg0, int arg1, int arg2, int arg3, int arg4, object arg5, bool arg6, int arg7, object arg8, string arg9) { }
        public CellEditCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, int row2, int column2, string formula, bool arg6, int numberFormatId, bool arrayFormula) { }
        public CellEditCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, int row2, int column2, global::GrapeCity.CalcEngine.IValue value, bool arg6) { }
        public static object TryCorrectValueByColumnType(global::GrapeCity.Spreadsheet.Worksheet sheet, global::GrapeCity.CalcEngine.CellValue cv, object dataColumnType, string originalTex, int numberFormatId) => default!;
    }
}
