// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.WpfUIManager (class), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI
{
    public class WpfUIManager
    {
        public void SaveAs(global::System.IO.MemoryStream data, global::GrapeCity.Spreadsheet.Workbook workbook, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext) { }
        public void OnSelectionChanged(global::GrapeCity.Spreadsheet.Worksheet worksheet) { }
        public void OnWorkbookChanged() { }
        public void OnEditModeOn() { }
        public void OnEditModeOff() { }
        public void OnEditSheetNameOn() { }
        public void OnEditSheetNameOff() { }
        public void OnModelessShow() { }
        public void OnModelessClose() { }
        public global::GrapeCity.Wpf.SpreadSheet.UI.IDynamicArrayRange GetDynamicArrayRange(global::GrapeCity.Spreadsheet.Worksheet sh, int row, int column, bool arg3) => default!;
        public void InvalidateCell(global::GrapeCity.Spreadsheet.Worksheet worksheet, int activeRow1, int activeColumn1, int activeRow12, int activeColumn12) { }
    }
}
