// Stand-in for GrapeCity.Windows.Text.ISegmentFilter (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Windows.Text
{
    public interface ISegmentFilter
    {
        bool Matches(global::GrapeCity.Windows.Text.ISegment segment);
        bool m_tl(global::GrapeCity.Windows.Text.ISegment segment);
        bool Accepts(global::GrapeCity.Windows.Text.ISegment arg0);
    }
}
