// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SegmentBoundaryPolicy (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class SegmentBoundaryPolicy : global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISegmentBoundaryPolicy
    {
        public SegmentBoundaryPolicy(global::GrapeCity.Windows.Text.TypeMatchRule arg0, bool arg1, bool arg2) { }
        bool global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.ISegmentBoundaryPolicy.CanSelect(global::GrapeCity.Windows.Text.ISegment arg0, global::GrapeCity.Windows.Text.ISegment arg1) => default!;
    }
}
