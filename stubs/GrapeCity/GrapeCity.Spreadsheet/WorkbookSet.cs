// Stand-in for GrapeCity.Spreadsheet.WorkbookSet (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Members have empty bodies or return defaults, and the constructor drops its culture, so
    /// Culture stays null; unlike the engine, nothing is registered, batched or shown.
    /// </summary>
    public class WorkbookSet : global::GrapeCity.Spreadsheet.IWorkbookSet
    {
        public WorkbookSet(global::GrapeCity.Spreadsheet.Factory @default, global::System.Globalization.CultureInfo culture) { }
        public global::System.Globalization.CultureInfo Culture { get; set; }
        public global::GrapeCity.Spreadsheet.CalculationEngine CalculationEngine { get; set; }
        public global::GrapeCity.Spreadsheet.IUIManager UIManager { get; set; }
        public global::GrapeCity.Spreadsheet.IWorkbooks Workbooks { get; set; }
        public void RegisterUIManager(object uimanager) { }
        protected virtual bool DefaultCompatibleCalcFeatures { get; set; }
        protected virtual void OnWorkbookRemoved(global::GrapeCity.Spreadsheet.Workbook removedWorkbook, bool disposeAssociators) { }
        protected virtual global::GrapeCity.Spreadsheet.CommandManager CreateCommandManager() => default!;
        protected virtual bool IsSupported(global::GrapeCity.Spreadsheet.SupportedFeatures feature) => default!;
        public global::GrapeCity.Spreadsheet.UndoRedoManager CommandManager { get; set; }
        public void BeginUpdate() { }
        public void EndUpdate() { }
        public global::GrapeCity.Spreadsheet.ColorManager ColorManager { get; set; }
        public global::GrapeCity.Spreadsheet.Workbook CopyingWorkbook { get; set; }
        public void StartClipboardUI(global::GrapeCity.Spreadsheet.WorksheetReference[] arg0, bool cutting) { }
        public void StopClipboardUI() { }
        public global::GrapeCity.Spreadsheet.ILanguagePackage LanguagePackage { get; set; }
    }
}
