// Stand-in for GrapeCity.Spreadsheet.Commands.TableStyleCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class TableStyleCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public TableStyleCommand(global::GrapeCity.Spreadsheet.Workbook workbook, string name, global::System.Collections.Generic.Dictionary<global::GrapeCity.Spreadsheet.TableStyleElementType, global::System.Tuple<global::GrapeCity.Spreadsheet.StyleFormat, int>> styles, bool isNew, bool setAsDefault, string newName) { }
        public static global::GrapeCity.Spreadsheet.Commands.Command Apply(global::GrapeCity.Spreadsheet.Table[] tables, string tableStyleName) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command Replace(global::GrapeCity.Spreadsheet.Table[] tables, string tableStyleName) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.Command SetAsDefault(global::GrapeCity.Spreadsheet.Workbook workbook, string name, bool isTableStyle) => default!;
    }
}
