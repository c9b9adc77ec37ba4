// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.WindowNative (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class WindowNative
    {
        public static bool IsWindow(nint hwnd) => default!;
        public static bool IsWindowVisible(nint hwnd) => default!;
        public static nint FindWindow(string arg0, string empty) => default!;
    }
}
