// Stand-in for GrapeCity.Spreadsheet.Commands.CellStyleCommand (class) of the spreadsheet engine: declarations written from the callers in the report designer (ReportDesigner); not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class CellStyleCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public CellStyleCommand(global::GrapeCity.Spreadsheet.IWorkbook workbook, string styleName, global::GrapeCity.Spreadsheet.StyleFormat styleFormat, string newName, global::GrapeCity.Spreadsheet.Commands.CellStyleCommand.IncludeStyle includes) { }

        [global::System.Flags]
        public enum IncludeStyle
        {
            NumberFormat = 1,
            Alignment = 2,
            Font = 4,
            Border = 8,
            Pattern = 16,
            Protection = 32,
        }
        public static global::GrapeCity.Spreadsheet.Commands.Command Apply(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference[] selection, string styleName) => default!;
    }
}
