// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IItemsGenerator (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IItemsGenerator
    {
        global::System.IDisposable BeginSession(double startingIndex, global::System.Windows.Controls.Primitives.GeneratorDirection forward);
        object GetNextContainer();
        double GetIndex(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItemBase lastItem);
    }
}
