// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.TextHeaderFooterParser (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public class TextHeaderFooterParser : global::GrapeCity.Spreadsheet.HeaderFooterParser
    {
        public TextHeaderFooterParser(global::GrapeCity.Spreadsheet.IWorkbook workbook, string expresion, bool arg2) { }
        public string LeftCode { get; set; }
        public string CenterCode { get; set; }
        public string RightCode { get; set; }
        public static void AppendColorFormatCode(ref global::GrapeCity.Spreadsheet.Color temp, ref global::System.Text.StringBuilder sb) { }
    }
}
