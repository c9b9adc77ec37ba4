// Stand-in for INull (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public interface INull
{
    string Text { get; set; }
    global::System.Windows.Media.Brush ForeColor { get; set; }
}
