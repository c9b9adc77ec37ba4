// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ControlSegmentFilter (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ControlSegmentFilter : global::GrapeCity.Windows.Text.ISegmentFilter
    {
        bool global::GrapeCity.Windows.Text.ISegmentFilter.Matches(global::GrapeCity.Windows.Text.ISegment segment) => default!;
        bool global::GrapeCity.Windows.Text.ISegmentFilter.m_tl(global::GrapeCity.Windows.Text.ISegment segment) => default!;
        bool global::GrapeCity.Windows.Text.ISegmentFilter.Accepts(global::GrapeCity.Windows.Text.ISegment arg0) => default!;
    }
}
