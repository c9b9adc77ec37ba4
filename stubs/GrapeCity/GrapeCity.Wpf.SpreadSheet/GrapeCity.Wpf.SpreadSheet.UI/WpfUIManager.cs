// Stand-in for GrapeCity.Wpf.SpreadSheet.UI.WpfUIManager (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.UI
{
    /// <summary>
    /// In this stub every method body is empty, GetDynamicArrayRange gives null and neither event
    /// is ever raised. Calls to these members, and overrides that call base, therefore get no
    /// effect from them here.
    /// </summary>
    public class WpfUIManager : global::GrapeCity.Spreadsheet.IUIManager
    {
        public void SaveAs(global::System.IO.MemoryStream data, global::GrapeCity.Spreadsheet.Workbook workbook, global::GrapeCity.Spreadsheet.IO.OpenXml.ExportContext exportContext) { }
        protected internal virtual void OnSelectionChanged(global::GrapeCity.Spreadsheet.IWorksheet worksheet) { }
        protected internal virtual void OnWorkbookChanged() { }
        public virtual void OnEditModeOn() { }
        public virtual void OnEditModeOff() { }
        public virtual void OnEditSheetNameOn() { }
        public virtual void OnEditSheetNameOff() { }
        public virtual void OnModelessShow() { }
        public virtual void OnModelessClose() { }
        public global::GrapeCity.Wpf.SpreadSheet.UI.IDynamicArrayRange GetDynamicArrayRange(global::GrapeCity.Spreadsheet.Worksheet sh, int row, int column, bool arg3) => default!;
        public void InvalidateCell(global::GrapeCity.Spreadsheet.Worksheet worksheet, int activeRow1, int activeColumn1, int activeRow12, int activeColumn12) { }
        // the notifications the report designer's UI manager (ReportDesigner) overrides, and the IUIManager members
        protected virtual void Awake() { }
        protected virtual void OnDataChanged(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int column, int row2, int column2, global::GrapeCity.Spreadsheet.UI.ActionCategory invalidateCategory = default) { }
        protected virtual void Invalidate(global::GrapeCity.Spreadsheet.IWorksheet changedWorksheet, int row, int column, int row2, int column2, global::GrapeCity.Spreadsheet.UI.ActionCategory category = default, object context = null) { }
        protected virtual void OnColumnVisibilityChanged(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int column, int column2) { }
        protected virtual void OnRowVisibilityChanged(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int row2, bool fireEvent) { }
        protected internal virtual void OnUIlessChanged() { }
        public virtual void SheetActivateChanged() { }
        public virtual void NotifyDataChanged() { }
        public event global::System.Action<object, global::GrapeCity.Spreadsheet.UI.StateEventArgs> StateChanged;
        public event global::System.EventHandler<global::GrapeCity.Spreadsheet.Drawing.ShapeEventArgs> ShapeChanged;
    }
}
