// Stand-in for GrapeCity.Spreadsheet.IWorkbook (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Declares the workbook members that callers reach: sheets, styles, theme, calculation,
    /// protection, saving to a file or stream, and the SheetActivate event. Nothing here has a
    /// body, so it fixes only signatures and says nothing about behaviour.
    /// </summary>
    public interface IWorkbook
    {
        global::GrapeCity.Spreadsheet.WorkbookSet WorkbookSet { get; }
        global::GrapeCity.Core.Theme Theme { get; set; }
        global::GrapeCity.Spreadsheet.Worksheet ActiveSheet { get; }
        global::GrapeCity.Spreadsheet.IFeatures Features { get; }
        bool Date1904 { get; }
        bool ProtectStructure { get; }
        global::GrapeCity.Spreadsheet.IWorksheets Worksheets { get; }
        global::GrapeCity.Spreadsheet.Charts.IChart ActiveChart { get; }
        global::GrapeCity.Spreadsheet.ISheets Sheets { get; }
        global::GrapeCity.Spreadsheet.IDefaultPivotTableStyle DefaultPivotTableStyle { get; }
        global::GrapeCity.Spreadsheet.IDefaultTableStyle DefaultTableStyle { get; set; }
        global::GrapeCity.Spreadsheet.Styles Styles { get; }
        global::GrapeCity.Spreadsheet.ITableStyles TableStyles { get; }
        bool ShowHorizontalScroll { get; set; }
        bool ShowVerticalScroll { get; set; }
        bool ShowSheetTabs { get; set; }
        global::GrapeCity.Spreadsheet.IColorPalette Colors { get; set; }
        void ApplyTheme(global::GrapeCity.Core.Theme theme);
        void Calculate();
        string Name { get; set; }
        global::GrapeCity.Spreadsheet.INames Names { get; set; }
        void Protect(global::GrapeCity.Spreadsheet.GcWorkbookLocks locks, string password);
        bool SaveAs(global::System.IO.Stream stream, global::GrapeCity.Spreadsheet.FileFormat fileFormat, string password, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext);
        bool Unprotect();
        bool Unprotect(string password);
        void SaveAs(string fileName, global::GrapeCity.Spreadsheet.FileFormat fileFormat, string password, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext);
        event global::System.EventHandler<global::GrapeCity.Spreadsheet.SheetActivateEventArgs> SheetActivate;
    }
}
