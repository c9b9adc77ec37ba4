// Stand-in for GrapeCity.Spreadsheet.Workbook (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Holds workbook settings only as auto-properties; methods return default or do nothing, so
    /// SaveAs, Close, Calculate and ApplyTheme have no effect here, and explicit IWorkbook members
    /// return null or false and discard assigned values.
    /// </summary>
    public class Workbook : global::GrapeCity.Spreadsheet.WorkbookBase, global::GrapeCity.Spreadsheet.IWorkbook, global::GrapeCity.Spreadsheet.IExtensibleObject<global::GrapeCity.Spreadsheet.Workbook>
    {
        public global::GrapeCity.Spreadsheet.INames Names { get; set; }
        public global::GrapeCity.Spreadsheet.WorkbookSet WorkbookSet { get; set; }
        public global::GrapeCity.Spreadsheet.Styles Styles { get; set; }
        public global::GrapeCity.Spreadsheet.ISheets Sheets { get; set; }
        public bool IsValidSheetName(string newName) => default!;
        public int FirstSheet { get; set; }
        public string Name { get; set; }
        public void Close(bool arg0, object arg1, bool arg2) { }
        public global::GrapeCity.Spreadsheet.Worksheet ActiveSheet { get; set; }
        public bool ShowSheetTabs { get; set; }
        public bool ShowHorizontalScroll { get; set; }
        public double SheetTabRatio { get; set; }
        public bool ShowVerticalScroll { get; set; }
        public global::GrapeCity.Spreadsheet.CompatibleFeatures CompatibleFeatures { get; set; }
        public global::GrapeCity.Core.Theme Theme { get; set; }
        public bool Date1904 { get; set; }
        public Workbook(global::GrapeCity.Spreadsheet.WorkbookSet workbookSet, bool arg1) { }
        protected virtual void OnWorksheetCreated(global::GrapeCity.Spreadsheet.Worksheet createdWorksheet, bool @init, bool createEmptyChart) { }
        protected virtual void OnWorksheetMoved(global::GrapeCity.Spreadsheet.Worksheet movedWorksheet, int newPosition) { }
        public void Calculate() { }
        public int ActiveSheetIndex { get; set; }
        public global::GrapeCity.Spreadsheet.ICopyingRanges CopyingRanges { get; set; }
        public global::GrapeCity.CalcEngine.FormulaEngine FormulaEngine { get; set; }
        public global::GrapeCity.Spreadsheet.UpdateLinks UpdateLinks { get; set; }
        public bool SaveLinkValues { get; set; }
        public global::GrapeCity.Spreadsheet.IWorkbookFeatures Features { get; set; }
        public global::GrapeCity.Spreadsheet.DocumentProperties BuiltinDocumentProperties { get; set; }
        public bool ProtectStructure { get; set; }
        public static bool IsValidName(string name, global::GrapeCity.Spreadsheet.IWorksheet sheet, global::GrapeCity.Spreadsheet.ReferenceStyle referenceStyle) => default!;
        protected virtual void ShowCopyingUI(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.CutCopyMode cutCopyMode) { }
        public global::GrapeCity.Spreadsheet.GcWorkbookLocks Locks { get; set; }
        public global::GrapeCity.Spreadsheet.ProtectionMode Protection { get; set; }
        public string Path { get; set; }
        public void SaveAs(global::System.IO.MemoryStream data, global::GrapeCity.Spreadsheet.FileFormat openXMLWorkbook, object arg2, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext) { }
        public global::GrapeCity.Spreadsheet.FormatOptions FormatOptions { get; set; }
        public void ApplyTheme(global::GrapeCity.Core.Theme theme) { }
        protected virtual bool LoadSlicerCachesAfterImport(global::GrapeCity.Spreadsheet.Slicers.SlicerCache slicerCache) => default!;
        public global::GrapeCity.Spreadsheet.IWorkbookDefaultTableStyle DefaultTableStyle { get; set; }
        public global::GrapeCity.Spreadsheet.IPivotCaches PivotCaches { get; set; }
        /// <summary>
        /// Through IWorkbook, Features gives null even when the public Features property has been
        /// set.
        /// </summary>
        global::GrapeCity.Spreadsheet.IFeatures global::GrapeCity.Spreadsheet.IWorkbook.Features { get => default!; }
        global::GrapeCity.Spreadsheet.IWorksheets global::GrapeCity.Spreadsheet.IWorkbook.Worksheets { get => default!; }
        global::GrapeCity.Spreadsheet.Charts.IChart global::GrapeCity.Spreadsheet.IWorkbook.ActiveChart { get => default!; }
        global::GrapeCity.Spreadsheet.IDefaultPivotTableStyle global::GrapeCity.Spreadsheet.IWorkbook.DefaultPivotTableStyle { get => default!; }
        global::GrapeCity.Spreadsheet.IDefaultTableStyle global::GrapeCity.Spreadsheet.IWorkbook.DefaultTableStyle { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ITableStyles TableStyles { get => default!; }
        global::GrapeCity.Spreadsheet.IColorPalette global::GrapeCity.Spreadsheet.IWorkbook.Colors { get => default!; set { } }
        global::GrapeCity.Spreadsheet.IExtensions global::GrapeCity.Spreadsheet.IExtensibleObject<global::GrapeCity.Spreadsheet.Workbook>.Extensions { get => default!; }
        public global::GrapeCity.Spreadsheet.SlicerCaches SlicerCaches { get; set; }
        void global::GrapeCity.Spreadsheet.IWorkbook.Protect(global::GrapeCity.Spreadsheet.GcWorkbookLocks locks, string password) { }
        /// <summary>
        /// No bytes are written to the stream, and the result is false.
        /// </summary>
        bool global::GrapeCity.Spreadsheet.IWorkbook.SaveAs(global::System.IO.Stream stream, global::GrapeCity.Spreadsheet.FileFormat fileFormat, string password, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext) => default!;
        bool global::GrapeCity.Spreadsheet.IWorkbook.Unprotect() => default!;
        void global::GrapeCity.Spreadsheet.IWorkbook.SaveAs(string fileName, global::GrapeCity.Spreadsheet.FileFormat fileFormat, string password, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext) { }
        bool global::GrapeCity.Spreadsheet.IWorkbook.Unprotect(string password) => default!;
        /// <summary>
        /// Nothing in this stub raises SheetActivate, so handlers added to it are never called.
        /// </summary>
        public event global::System.EventHandler<global::GrapeCity.Spreadsheet.SheetActivateEventArgs> SheetActivate;
    }
}
