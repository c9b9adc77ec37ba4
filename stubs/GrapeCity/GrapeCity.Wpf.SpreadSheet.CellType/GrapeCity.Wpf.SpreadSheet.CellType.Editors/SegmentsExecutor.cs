// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentsExecutor (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SegmentsExecutor
    {
        public void EditProcess(global::System.Action<global::OperationTarget, global::GrapeCity.Windows.Text.OperationContext> arg0, bool arg1, bool arg2, bool arg3) { }
        public global::GrapeCity.Windows.Text.OperationContext m_ajx(global::OperationCallback arg0, bool arg1, bool arg2, bool arg3 = default) => default!;
        public void Execute(global::OperationCallback arg0, bool arg1, bool arg2 = default, bool arg3 = default) { }
        public void PerformAction(global::System.Action<object, object> arg0, bool arg1, bool arg2, bool arg3) { }
        public static object TypedSegments { get; set; }
        public bool CreateContext() => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISegmentsExecutorDocument Document { get; set; }
        public void m_akf() { }
        public void m_akg() { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISegmentsExecutorM_akc m_akc(bool arg0, bool arg1, bool arg2) => default!;
        public void m_hal(global::System.Action<global::OperationTarget, global::GrapeCity.Windows.Text.OperationContext> arg0, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISegmentsExecutorM_akc context) { }
    }
}
