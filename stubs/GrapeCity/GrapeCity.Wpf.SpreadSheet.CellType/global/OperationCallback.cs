// Stand-in for OperationCallback (delegate), a type of the maker's input-control library that no part of 015 holds (compiled into 015's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public delegate void OperationCallback(global::OperationTarget target, global::GrapeCity.Windows.Text.OperationContext context);
