// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.ClipboardHelper (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public class ClipboardHelper
    {
        public static void SetData(string cutedText, bool arg1, uint arg2, int arg3) { }
        public static void m_bqw(string data, bool arg1, uint arg2, int arg3) { }
        public static void SetText(string selectionText, bool arg1, uint arg2, int arg3) { }
    }
}
