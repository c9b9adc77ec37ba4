// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.Editors.IP_gau (interface), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    public interface IP_gau
    {
        global::GrapeCity.Windows.Text.OperationContext m_ajx(global::OperationCallback spinStep, bool arg1, bool arg2, bool arg3 = default);
        global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_akc m_akc(bool arg0, bool arg1, bool arg2);
        void m_akf();
        void m_akg();
        void m_hal(global::OperationCallback ccp, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IM_akc op);
    }
}
