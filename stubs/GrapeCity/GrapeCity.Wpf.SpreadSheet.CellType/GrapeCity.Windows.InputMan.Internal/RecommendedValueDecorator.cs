// Stand-in for GrapeCity.Windows.InputMan.Internal.RecommendedValueDecorator (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.InputMan.Internal
{
    public class RecommendedValueDecorator : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IDecorator
    {
        public RecommendedValueDecorator(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcTextBox formattedTextBox) { }
        public void SetValue(global::System.Windows.DependencyProperty rowProperty, int row) { }
        bool global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IDecorator.AboveContent { get => default!; }
    }
}
