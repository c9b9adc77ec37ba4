// Stand-in for GrapeCity.Windows.Text.CompositeRule (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Text
{
    public class CompositeRule : global::GrapeCity.Windows.Text.ISegmentFilter
    {
        public CompositeRule(global::GrapeCity.Windows.Text.TypeMatchRule arg0, object arg1, bool arg2) { }
        bool global::GrapeCity.Windows.Text.ISegmentFilter.Matches(global::GrapeCity.Windows.Text.ISegment segment) => default!;
        bool global::GrapeCity.Windows.Text.ISegmentFilter.m_tl(global::GrapeCity.Windows.Text.ISegment segment) => default!;
        bool global::GrapeCity.Windows.Text.ISegmentFilter.Accepts(global::GrapeCity.Windows.Text.ISegment arg0) => default!;
    }
}
