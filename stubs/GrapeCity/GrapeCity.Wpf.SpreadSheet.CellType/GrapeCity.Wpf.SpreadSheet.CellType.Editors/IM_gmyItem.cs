// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_gmyItem (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IM_gmyItem
    {
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.SubItem FindSubItemForItem(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ListItem item, bool arg1);
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IWidth Width { get; }
        byte EffectiveMinWidth { get; }
        double EffectiveMaxWidth { get; }
        void SetDisplayWidth(double valToSet);
        void UpdateRenderedWidth(double ourWidth);
        double RenderedWidth { get; }
        double ActualWidth { get; }
    }
}
