// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ActionExecutor (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ActionExecutor
    {
        public void BeginUpdate() { }
        public global::GrapeCity.Windows.Text.OperationContext ApplyChanges(global::OperationCallback arg0, bool arg1, bool arg2, bool arg3 = default) => default!;
        public void EndUpdate() { }
        public global::GrapeCity.Windows.Text.OperationContext CreateOperationContext(bool arg0, bool arg1, bool arg2) => default!;
        public void ExecuteOperation(global::OperationCallback arg0, global::GrapeCity.Windows.Text.OperationContext context) { }
    }
}
