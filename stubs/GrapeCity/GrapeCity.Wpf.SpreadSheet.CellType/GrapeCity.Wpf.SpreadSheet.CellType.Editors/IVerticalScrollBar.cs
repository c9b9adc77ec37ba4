// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IVerticalScrollBar (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IVerticalScrollBar
    {
        global::System.Windows.Visibility Visibility { get; }
        double Width { get; }
    }
}
