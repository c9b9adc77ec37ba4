// Stand-in for EditAction2 (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class EditAction2
{
    public void Execute(global::OperationTarget document, global::GrapeCity.Windows.Text.OperationContext context) { }
    public EditAction2() { }
}
