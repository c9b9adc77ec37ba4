// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.MeasureHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class MeasureHelper
    {
        public static bool AreClose(double value1, double value2) => default!;
        public static bool m_brj(double y, double height) => default!;
        public static bool m_brk(double y, double height) => default!;
    }
}
