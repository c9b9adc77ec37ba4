// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.FeatureGate (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class FeatureGate
    {
        public static bool IsImeRegisterWordDlgVisible() => default!;
        public static bool IsImeAvailable() => default!;
        public static bool IsEnabled() => default!;
        public static bool m_buj() => default!;
        public static bool m_bun() => default!;
    }
}
