// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.SpinnableField (interface): a field that spins its value; the number
// decimal field implements Spin, the date and integer fields the other entry point.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface SpinnableField
    {
        int SpinIncrement { get; }
        void Spin(int increment, bool wrap) { }
        void m_hdv(int increment, bool wrap) { }
    }
}
